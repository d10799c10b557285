namespace ZENDAVO.ULogin
{
    /// <summary>
    /// The window shown once a sign-in has succeeded (the welcome window).
    /// </summary>
    public class bl_SuccedLoginWindow : bl_LoginProBase
    {
    }
}
