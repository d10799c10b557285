/// <summary>
/// The account field that a form's session hash is tied to (see bl_DataBaseUtils.CreateWWWForm).
/// </summary>
public enum FormHashParm
{
    ID,
    Name,
}
