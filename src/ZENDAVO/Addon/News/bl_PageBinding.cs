using UnityEngine;
using UnityEngine.EventSystems;

namespace ZENDAVO.Addon.News
{
    /// <summary>
    /// One page dot of the news banner; clicking it shows its post.
    /// </summary>
    public class bl_PageBinding : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private GameObject selectedMark = null;

        public void Select()
        {
            selectedMark.SetActive(true);
        }

        public void Unselect()
        {
            selectedMark.SetActive(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            GetComponentInParent<bl_NewsPagination>()?.TransitionToPagination(this);
        }
    }
}
