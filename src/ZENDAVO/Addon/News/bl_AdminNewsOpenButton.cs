/*
 * Opens the news panel through the admin window manager when the admin button is clicked.
 */
using ZENDAVO.ULogin;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.News
{
    public class bl_AdminNewsOpenButton : MonoBehaviour
    {
        public void AdminPanelClick()
        {
            bl_AdminWindowManager.Instance.OpenWindow("news");
        }
    }
}
