/*
 * Fills one unlock entry with the item's preview sprite and a "LEVEL n" label, and shows the block
 * overlay only while the item is still locked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.GameResumePro
{
    public class bl_GMUnlockItem : MonoBehaviour
    {
        public Image iconImg;
        public TextMeshProUGUI unlockLevelText;
        public GameObject blockUI;

        public void Set(bl_GameResumeProUnlocks.UnlockItemInfo info)
        {
            iconImg.sprite = info.Preview;
            unlockLevelText.text = string.Format("LEVEL {0}", info.Level);
            blockUI.SetActive(!info.Unlocked);
        }
    }
}
