namespace ZENDAVO.Internal.Structures
{
    /// <summary>
    /// The player classes, in the order the loadout menu lists them.
    /// </summary>
    public enum PlayerClass
    {
        Assault = 0,
        Engineer = 1,
        Support = 2,
        Recon = 3,
    }
}
