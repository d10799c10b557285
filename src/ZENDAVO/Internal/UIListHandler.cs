using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZENDAVO.Internal
{
    /// <summary>
    /// A UI list built from a template: each entry is a copy of Prefab under Panel.
    /// The template itself stays hidden and is never removed by Clear.
    /// </summary>
    [Serializable]
    public class UIListHandler
    {
        public GameObject Prefab;
        public Transform Panel;

        private readonly List<GameObject> instances = new List<GameObject>();

        /// <summary>
        /// True while the list holds entries: a list already built is kept until Clear.
        /// </summary>
        public bool IsInitialize
        {
            get { return instances.Count > 0; }
        }

        public void Initialize()
        {
            if (Prefab != null) Prefab.SetActive(false);
        }

        public void Clear()
        {
            foreach (var instance in instances)
            {
                if (instance != null) UnityEngine.Object.Destroy(instance);
            }
            instances.Clear();
        }

        public T InstatiateAndGet<T>() where T : Component
        {
            Initialize();
            var parent = Panel != null ? Panel : Prefab.transform.parent;
            var instance = UnityEngine.Object.Instantiate(Prefab, parent, false);
            instance.SetActive(true);
            instances.Add(instance);
            return instance.GetComponent<T>();
        }
    }
}
