using UnityEngine;

/// <summary>
/// Settings of the login system: where the server scripts are and how the client talks to them.
/// The asset is Resources/LoginDataBasePro.
/// </summary>
public class bl_LoginProDataBase : ScriptableObject
{
    /// <summary>Address of the folder with the server scripts, ending in '/'.</summary>
    public string PhpHostPath = string.Empty;
    /// <summary>Shared secret sent as hash by the admin and news calls.</summary>
    public string APIToken = string.Empty;

    /// <summary>Address of the host of the clan mark images (BG/, OUTLINE/, SYMBOL/ below it).</summary>
    public string ClanMarksHostPath = string.Empty;

    /// <summary>Address of the web server holding the game's images (badges, ranked medals under /assets/images/).</summary>
    public string AssetsHostPath = string.Empty;

    public bool RequiredEmailVerification = false;
    public bool FullLogs = false;

    /// <summary>Refused sign-ins in a row after which the login screen locks.</summary>
    public int MaxLoginAttempts = 3;
    /// <summary>Seconds the login screen stays locked after that.</summary>
    public int LockOutSeconds = 90;
    /// <summary>The scene loaded once the user has signed in: the lobby.</summary>
    public string LobbyScene = "MainMenu";

    public enum URLType
    {
        Login,
        Account,
        Clans,
        Shop,
    }

    /// <summary>
    /// The settings asset; Resources.Load hands back the same loaded asset each time.
    /// </summary>
    public static bl_LoginProDataBase Instance => Resources.Load<bl_LoginProDataBase>("LoginDataBasePro");

    public string GetPhpFolder => PhpHostPath.EndsWith("/") ? PhpHostPath : PhpHostPath + "/";

    public string GetUrl(URLType type)
    {
        switch (type)
        {
            case URLType.Login: return GetPhpFolder + "bl_Login.php";
            case URLType.Account: return GetPhpFolder + "bl_Account.php";
            case URLType.Clans: return GetPhpFolder + "bl_Clan.php";
            case URLType.Shop: return GetPhpFolder + "bl_Shop.php";
            default: return string.Empty;
        }
    }

    public static string GetAPIToken()
    {
        return Instance.APIToken;
    }

    public static string GetAPIEndpoint(string file)
    {
        return Instance.GetPhpFolder + file;
    }
}
