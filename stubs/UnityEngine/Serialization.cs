// Stand-in for the Unity engine: Unity's serialization rules (which fields are serialized, that
// serialized fields are never null), JsonUtility on those rules, and the deep copy of Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serialization
    {
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;

        /// <summary>Public or [SerializeField] instance fields of a serializable type, as Unity serializes them.</summary>
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(InstanceFields))
                .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    && IsSerializable(f.FieldType));
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            Type element = ElementType(t);
            if (element != null) return ElementType(element) == null && IsSerializable(element);
            return !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
                && (t.Assembly == engine || !t.IsGenericType) && !typeof(IDictionary).IsAssignableFrom(t);
        }

        internal static Type ElementType(Type t)
            => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool IsPlainClass(Type t) => t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && ElementType(t) == null;

        /// <summary>Gives every null serialized string, array, list and serializable class field a value, as Unity does.</summary>
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (target == null || depth > 7) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (f.FieldType == typeof(string)) value = "";
                    else if (f.FieldType.IsArray) value = Array.CreateInstance(f.FieldType.GetElementType(), 0);
                    else if (ElementType(f.FieldType) != null || IsPlainClass(f.FieldType)) value = Activator.CreateInstance(f.FieldType, true);
                    else continue;
                    f.SetValue(target, value);
                }
                if (IsPlainClass(f.FieldType)) FillDefaults(value, depth + 1);
            }
        }
    }

    public static class JsonUtility
    {
        static readonly JsonWriterOptions compact = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var stream = new System.IO.MemoryStream();
            var options = compact;
            options.Indented = prettyPrint;
            using (var writer = new Utf8JsonWriter(stream, options)) WriteObject(writer, obj, 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            if (depth < 8)
                foreach (FieldInfo f in Serialization.Fields(obj.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.FieldType, f.GetValue(obj), depth);
                }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type type, object value, int depth)
        {
            Type element = Serialization.ElementType(type);
            if (type == typeof(string)) w.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) w.WriteBooleanValue((bool)value);
            else if (type.IsEnum) w.WriteNumberValue(Convert.ToInt64(value));
            else if (type == typeof(float)) w.WriteRawValue(((float)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(double)) w.WriteRawValue(((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(char)) w.WriteNumberValue((char)value);
            else if (type.IsPrimitive) w.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (typeof(Object).IsAssignableFrom(type))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", value is Object o && o != null ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (element != null)
            {
                w.WriteStartArray();
                if (value != null)
                    foreach (object item in (IEnumerable)value) WriteValue(w, element, item, depth + 1);
                w.WriteEndArray();
            }
            else WriteObject(w, value ?? Activator.CreateInstance(type, true), depth + 1);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object target = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                Serialization.FillDefaults(objectToOverwrite);
                Overwrite(doc.RootElement, objectToOverwrite);
            }
        }

        static void Overwrite(JsonElement json, object target)
        {
            foreach (FieldInfo f in Serialization.Fields(target.GetType()))
                if (json.TryGetProperty(f.Name, out JsonElement value) && TryRead(value, f.FieldType, f.GetValue(target), out object result))
                    f.SetValue(target, result);
        }

        static bool TryRead(JsonElement json, Type type, object current, out object result)
        {
            result = null;
            Type element = Serialization.ElementType(type);
            try
            {
                if (type == typeof(string))
                    result = json.ValueKind == JsonValueKind.String ? json.GetString() : json.GetRawText();
                else if (type == typeof(bool))
                    result = json.ValueKind == JsonValueKind.True || (json.ValueKind != JsonValueKind.False && json.ValueKind == JsonValueKind.Number && json.GetDouble() != 0);
                else if (type.IsEnum)
                    result = Enum.ToObject(type, json.GetInt64());
                else if (type.IsPrimitive)
                    result = Convert.ChangeType(json.ValueKind == JsonValueKind.String ? json.GetString() : json.GetRawText(), type, CultureInfo.InvariantCulture);
                else if (typeof(Object).IsAssignableFrom(type))
                    return false;
                else if (element != null)
                {
                    if (json.ValueKind != JsonValueKind.Array) return false;
                    var items = new List<object>();
                    foreach (JsonElement item in json.EnumerateArray())
                        if (TryRead(item, element, element.IsValueType || element == typeof(string) ? null : Activator.CreateInstance(element, true), out object v))
                            items.Add(v);
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    if (type.IsArray) result = array;
                    else
                    {
                        var list = (IList)Activator.CreateInstance(type);
                        foreach (object v in array) list.Add(v);
                        result = list;
                    }
                }
                else
                {
                    if (json.ValueKind != JsonValueKind.Object) return false;
                    result = current ?? Activator.CreateInstance(type, true);
                    Serialization.FillDefaults(result);
                    Overwrite(json, result);
                }
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is OverflowException)
            {
                return false;
            }
        }
    }

    /// <summary>The deep copy of Object.Instantiate.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            if (source == null)
            {
                // `MemberwiseClone` makes a shallow copy, so the clone shares its arrays, lists
                // and nested serializable objects with the original. This differs from Unity,
                // whose Instantiate copies serialized data.
                Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                typeof(Object).GetField("instanceId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var wantActive = new Dictionary<GameObject, bool>();
            GameObject root = CopyObjects(source, map, wantActive);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);

            if (parent != null && worldPositionStays && !position.HasValue)
            {
                root.transform.position = source.transform.position;
                root.transform.rotation = source.transform.rotation;
                root.transform.localScale = source.transform.lossyScale;
            }
            root.transform.SetParent(parent, worldPositionStays);
            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }
            foreach (var pair in wantActive)
                if (pair.Key != root) pair.Key.SetActive(pair.Value);
            root.SetActive(wantActive[root]);
            return original is Component ? map[original] : root;
        }

        /// <summary>Copies the hierarchy inactive, so that no message runs before the fields are copied.</summary>
        static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map, Dictionary<GameObject, bool> wantActive)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.SetActive(false);
            wantActive[copy] = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.owner = copy;
                if (c is Behaviour b) ((Behaviour)nc).enabledFlag = b.enabledFlag;
                copy.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in source.transform.children)
                CopyObjects(child.gameObject, map, wantActive).transform.SetParent(copy.transform, false);
            return copy;
        }

        static void CopyFields(Component from, Object to, Dictionary<Object, Object> map)
        {
            bool builtIn = from.GetType().Assembly == typeof(Object).Assembly;
            IEnumerable<FieldInfo> fields = builtIn
                ? BuiltInFields(from.GetType())
                : Serialization.Fields(from.GetType());
            foreach (FieldInfo f in fields) f.SetValue(to, Remap(f.GetValue(from), map, 0));
        }

        /// <summary>A built-in component's fields, the private ones of its base classes too (a MeshRenderer's material).</summary>
        static IEnumerable<FieldInfo> BuiltInFields(Type type)
        {
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                case string _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case UnityEventBase ev:
                    var copy = (UnityEventBase)Activator.CreateInstance(ev.GetType(), true);
                    copy.persistentCalls = ev.persistentCalls.Select(c => new PersistentCall
                    {
                        target = (Object)Remap(c.target, map, depth),
                        methodName = c.methodName,
                        mode = c.mode,
                        argument = Remap(c.argument, map, depth),
                    }).ToList();
                    return copy;
                case Array array:
                    Array newArray = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Remap(array.GetValue(i), map, depth + 1), i);
                    return newArray;
                case IList list when Serialization.ElementType(list.GetType()) != null:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list) newList.Add(Remap(item, map, depth + 1));
                    return newList;
            }
            Type t = value.GetType();
            // A struct is returned as it stands, so Object references in its fields keep pointing
            // into the source hierarchy. This differs from Unity, which remaps references held in
            // serializable structs of a copied component.
            if (t.IsValueType || depth > 7 || !Serialization.IsSerializable(t)) return value;
            object clone = Activator.CreateInstance(t, true);
            foreach (FieldInfo f in Serialization.Fields(t)) f.SetValue(clone, Remap(f.GetValue(value), map, depth + 1));
            return clone;
        }
    }
}
