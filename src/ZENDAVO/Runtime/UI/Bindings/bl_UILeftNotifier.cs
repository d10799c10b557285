using System.Collections;
using TMPro;
using UnityEngine;

namespace ZENDAVO.Runtime.UI.Bindings
{
    public class bl_UILeftNotifier : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_Text;

        /// <summary>
        /// Activate the object before calling; Unity cannot start a coroutine on an inactive
        /// object.
        /// </summary>
        public void SetInfo(string t, float time)
        {
            m_Text.text = t;
            // A new notice restarts the timer, so an earlier notice's timer cannot hide it early.
            StopAllCoroutines();
            StartCoroutine(Hide(time));
        }

        IEnumerator Hide(float t)
        {
            yield return new WaitForSeconds(t);
            gameObject.SetActive(false);
        }
    }
}
