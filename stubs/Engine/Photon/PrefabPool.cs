// Stand-in for Photon PUN 2 (Photon.Pun): the prefab pool behind PhotonNetwork.Instantiate and Destroy; the
// default one loads prefabs from Resources by name.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public interface IPunPrefabPool
    {
        /// <summary>Returns an inactive instance; PhotonNetwork sets up its views and activates it.</summary>
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    public class DefaultPool : IPunPrefabPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        // Resources.Load(string, Type) belongs to the Resources stand-in (stubs/Engine/Unity/ResourcesLoad.cs), which is
        // written apart from this one; it is looked up by name so this pool builds with or without it.
        static readonly MethodInfo resourcesLoad = typeof(Resources).GetMethod("Load", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string), typeof(Type) }, null);

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            GameObject res;
            if (!ResourceCache.TryGetValue(prefabId, out res) || res == null)
            {
                res = resourcesLoad == null ? null : resourcesLoad.Invoke(null, new object[] { prefabId, typeof(GameObject) }) as GameObject;
                if (res == null)
                {
                    Debug.LogError("DefaultPool failed to load \"" + prefabId + "\". Make sure it's in a \"Resources\" folder. Or use a custom IPunPrefabPool.");
                    return null;
                }
                ResourceCache[prefabId] = res;
            }
            bool wasActive = res.activeSelf;
            if (wasActive) res.SetActive(false);
            GameObject instance = Object.Instantiate(res, position, rotation);
            if (wasActive) res.SetActive(true);
            return instance;
        }

        public void Destroy(GameObject gameObject) { Object.Destroy(gameObject); }
    }
}
