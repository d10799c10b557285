// Stand-in for Photon PUN 2 (Photon.Pun): the prefab pool behind PhotonNetwork.Instantiate and Destroy; the
// default one loads prefabs from Resources by name.
using System;
using System.Collections.Generic;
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

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            GameObject res;
            if (!ResourceCache.TryGetValue(prefabId, out res) || res == null)
            {
                res = Resources.Load<GameObject>(prefabId);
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
