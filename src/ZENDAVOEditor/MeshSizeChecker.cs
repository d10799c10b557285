using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace ZENDAVOEditor
{
    public class MeshSizeChecker : MonoBehaviour
    {
        public Bounds bounds;
        public void Check()
        {
            SkinnedMeshRenderer[] smr = GetComponentsInChildren<SkinnedMeshRenderer>();
            if (smr == null || smr.Length <= 0)
                return;
            bounds = new Bounds(transform.position, Vector3.zero);
            for (int i = 0; i < smr.Length; i++)
            {
                bounds.Encapsulate(smr[i].bounds);
            }
        }

        public float Height => bounds.size.y;

#if UNITY_EDITOR
        private void OnDrawGizmos()
        {
            
        }
#endif
    }
}
