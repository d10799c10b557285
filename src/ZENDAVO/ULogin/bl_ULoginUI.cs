namespace ZENDAVO.ULogin
{
    /// <summary>
    /// The login screen's UI component as scenes hold it.
    /// </summary>
    public class bl_ULoginUI : bl_ULoginUIBase
    {
    }
}
