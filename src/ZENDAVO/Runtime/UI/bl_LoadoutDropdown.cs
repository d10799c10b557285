using ZENDAVO.Internal.Structures;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZENDAVO.Runtime.UI
{
    /// <summary>
    /// This controller change selected player class from Loadout menu with the dropdown method
    /// </summary>
    public class bl_LoadoutDropdown : MonoBehaviour
    {
        TMP_Dropdown dropdown;
        void Awake()
        {
            if (dropdown == null)
            {
                dropdown = GetComponent<TMP_Dropdown>();
                // The saved class is cast to int and used as the dropdown index, so the dropdown
                // options must be listed in PlayerClass enum order.
                dropdown.value = (int)bl_Extensions.GetSavePlayerClass();
            }
        }

        /// <summary>
        /// Called from inspector UI event
        /// </summary>
        /// <param name="value"></param>
        public void OnChanged(int value)
        {
            // The reverse mapping applies here. The manager is updated before the event is
            // dispatched, so listeners already see the new class.
            PlayerClass c = (PlayerClass)value;
            bl_Extensions.SavePlayerClass(c);
            bl_ClassManager.Instance.CurrentPlayerClass = c;
            bl_EventHandler.DispatchPlayerClassChange(c);
        }
    }
}
