/*
 * Auth raises bl_LoginPro.onRequestAuth with the configured authentication type, if any handler is
 * subscribed.
 */
using UnityEngine;

namespace ZENDAVO.ULogin
{
    public class bl_AuthButton : MonoBehaviour
    {
        public AuthenticationType authenticationType;

        public void Auth()
        {
            bl_LoginPro.onRequestAuth?.Invoke(authenticationType);
        }
    }
}
