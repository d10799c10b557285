using UnityEngine;

namespace ZENDAVO.ULogin
{
    /// <summary>
    /// Base of the login system's behaviours: gives them the login settings.
    /// </summary>
    public class bl_LoginProBase : MonoBehaviour
    {
        public static bl_LoginProDataBase ULoginSettings => bl_LoginProDataBase.Instance;
    }
}
