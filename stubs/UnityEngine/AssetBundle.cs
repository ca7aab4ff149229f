// Stand-in for the Unity engine: asset bundles are engine content, so a bundle here is what the
// host registers under a bundle file's name; loading a file of that name gives its assets.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> registered = new Dictionary<string, AssetBundle>();
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>For the host: the assets a bundle file of that name holds.</summary>
        public static AssetBundle Register(string fileName, Dictionary<string, Object> assets)
        {
            var bundle = new AssetBundle { name = fileName };
            foreach (var a in assets) bundle.assets[a.Key.ToLowerInvariant()] = a.Value;
            return registered[fileName] = bundle;
        }

        internal static AssetBundle Find(string fileName) => registered.TryGetValue(fileName, out AssetBundle b) ? b : null;

        public string[] GetAllAssetNames() => assets.Keys.ToArray();

        public T LoadAsset<T>(string name) where T : Object
            => assets.TryGetValue(name.ToLowerInvariant(), out Object o) ? o as T ?? (o as GameObject)?.GetComponent<T>() : null;

        public void Unload(bool unloadAllLoadedObjects) => registered.Remove(name);
    }
}
