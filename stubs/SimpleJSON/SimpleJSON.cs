// Stand-in for SimpleJSON whose parsing is handed to Newtonsoft.Json (which, like SimpleJSON, takes
// keys without quotes and single quotes). Only the members the project calls.
// A missing key, an index out of range, and empty or malformed text all give a "missing" node:
// it equals null, has no keys, Count 0, Value "", AsArray an empty array.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => JSONNode.Parse(aJSON);
    }

    public class JSONNode
    {
        internal readonly JToken token; // null for a missing node

        internal JSONNode(JToken t) { token = t; }

        internal static JSONNode Wrap(JToken t) =>
            t is JArray ? new JSONArray(t) : t is JObject ? new JSONObject(t) : new JSONNode(t);

        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return new JSONNode(null);
            try
            {
                using var r = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None };
                JToken t = JToken.ReadFrom(r);
                return r.Read() ? new JSONNode(null) : Wrap(t);
            }
            catch (JsonException) { return new JSONNode(null); }
        }

        public JSONNode this[string aKey] => Wrap((token as JObject)?[aKey]);

        public JSONNode this[int aIndex] =>
            Wrap(token is JArray a && aIndex >= 0 && aIndex < a.Count ? a[aIndex] : null);

        public IEnumerable<string> Keys => token is JObject o ? ((IDictionary<string, JToken>)o).Keys : new string[0];

        public bool HasKey(string aKey) => token is JObject o && o.ContainsKey(aKey);

        public int Count => token is JContainer c ? c.Count : 0;

        /// <summary>Text of a value: a string as it is, a number in invariant culture, true/false, "null"; "" otherwise.</summary>
        public string Value =>
            token == null || token is JContainer ? "" :
            token.Type == JTokenType.String ? (string)token :
            token.Type == JTokenType.Float ? ((double)token).ToString(CultureInfo.InvariantCulture) :
            token.ToString(Formatting.None);

        public int AsInt => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)d : 0;

        public JSONArray AsArray => this as JSONArray ?? new JSONArray(new JArray());

        /// <summary>Compact JSON text; "" for a missing node.</summary>
        public override string ToString() => token == null ? "" : token.ToString(Formatting.None);

        public static explicit operator string(JSONNode d) => d == null ? null : d.Value;

        static bool IsNull(object o) => o is null || o is JSONNode n && (n.token == null || n.token.Type == JTokenType.Null);

        public static bool operator ==(JSONNode a, object b) => IsNull(a) && IsNull(b) || ReferenceEquals(a, b);

        public static bool operator !=(JSONNode a, object b) => !(a == b);

        public override bool Equals(object obj) => this == obj;

        public override int GetHashCode() => base.GetHashCode();
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JToken t) : base(t) { }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            foreach (JToken t in (JArray)token) yield return Wrap(t);
        }
    }

    public class JSONObject : JSONNode
    {
        internal JSONObject(JToken t) : base(t) { }
    }
}
