// Stand-in for the Unity engine: references from one asset to others. In a Resources JSON file a field that holds
// an asset (a ScriptableObject, Material, Sprite or Texture), or a list or array of them, is written as the
// Resources path of that asset, as Unity keeps a reference to another asset file; "" leaves it empty. This also
// holds inside the asset's [Serializable] classes and lists of them. A Material is `<path>.json` with its shader
// and colour: {"shader": "Standard", "color": {"r": 1, "g": 1, "b": 1, "a": 1}}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        static Material ReadMaterial(string file, string name)
        {
            if (!File.Exists(file + ".json")) return null;
            var data = JObject.Parse(File.ReadAllText(file + ".json"));
            var material = new Material(Shader.Find((string)data["shader"]) ?? Shader.Find("Standard")) { name = name };
            if (data["color"] is JObject c) material.color = new Color((float)c["r"], (float)c["g"], (float)c["b"], (float)c["a"]);
            return material;
        }

        /// <summary>Sets the asset fields that JsonUtility leaves out, from the paths the file names: each serialized field
        /// the file holds is read as a prefab's field is (PrefabLoad.cs), with resource paths for references.</summary>
        static void LinkReferences(JObject data, ScriptableObject target)
        {
            for (var t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (data.TryGetValue(f.Name, out var token) && SerializedField(t, f.Name) == f)
                        f.SetValue(target, Read(token, f.FieldType, f.GetValue(target), LoadReference));
        }

        static Object LoadReference(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var asset = Load(path, type);
            if (asset == null) Debug.LogWarning("The asset at Resources/" + path + " (" + type.Name + ") could not be loaded.");
            return asset;
        }
    }
}
