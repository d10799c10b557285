namespace ZENDAVO.ULogin
{
    /// <summary>
    /// The services a user can sign in with.
    /// </summary>
    public enum AuthenticationType
    {
        ULogin,
        Google,
        Facebook,
    }
}
