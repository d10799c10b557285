using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.LevelManager
{
    /// <summary>
    /// One row of the unlock list: the item, the level that unlocks it and a lock while the player is below it.
    /// </summary>
    public class bl_LevelUnlockRender : MonoBehaviour
    {
        public Image Icon;
        public TextMeshProUGUI NameText;
        public TextMeshProUGUI LevelText;
        public GameObject LockedUI;

        public void SetUp(UnlockInfo info, int currentLevel)
        {
            if (Icon != null) Icon.sprite = info.Preview;
            if (NameText != null) NameText.text = info.Name;
            if (LevelText != null) LevelText.text = string.Format("LEVEL {0}", info.UnlockLevel);
            if (LockedUI != null) LockedUI.SetActive(currentLevel < info.UnlockLevel);
        }
    }
}
