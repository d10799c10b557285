using System;

namespace ZENDAVO.ULogin
{
    /// <summary>
    /// The login screen's controller.
    /// </summary>
    public class bl_LoginPro : bl_LoginProBase
    {
        /// <summary>
        /// Raised by a third-party sign-in button with the service it stands for.
        /// </summary>
        public static Action<AuthenticationType> onRequestAuth;
    }
}
