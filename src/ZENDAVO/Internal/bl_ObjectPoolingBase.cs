using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's object pool: named prefabs whose instances are reused once they are inactive again.
/// </summary>
public class bl_ObjectPoolingBase : MonoBehaviour
{
    [System.Serializable]
    public class PooledObject
    {
        public string Name;
        public GameObject Prefab;
    }

    public List<PooledObject> pooledObjects = new List<PooledObject>();
    private readonly Dictionary<string, List<GameObject>> instances = new Dictionary<string, List<GameObject>>();

    private static bl_ObjectPoolingBase _instance;
    public static bl_ObjectPoolingBase Instance
    {
        get
        {
            if (_instance == null) { _instance = FindObjectOfType<bl_ObjectPoolingBase>(); }
            return _instance;
        }
    }

    /// <summary>An inactive instance of the named prefab (a new one when all are in use), placed and activated;
    /// null for an unknown name.</summary>
    public GameObject Instantiate(string poolKey, Vector3 position, Quaternion rotation)
    {
        PooledObject pooled = pooledObjects.Find(x => x.Name == poolKey);
        if (pooled == null || pooled.Prefab == null)
        {
            Debug.LogWarning("No pooled object named " + poolKey);
            return null;
        }
        List<GameObject> list;
        if (!instances.TryGetValue(poolKey, out list)) instances[poolKey] = list = new List<GameObject>();
        list.RemoveAll(x => x == null);
        GameObject go = list.Find(x => !x.activeSelf);
        if (go == null)
        {
            go = Instantiate(pooled.Prefab, transform);
            go.SetActive(false);
            list.Add(go);
        }
        go.transform.position = position;
        go.transform.rotation = rotation;
        go.SetActive(true);
        return go;
    }
}
