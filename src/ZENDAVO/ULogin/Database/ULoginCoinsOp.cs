/// <summary>
/// How bl_DataBase.UpdateUserCoins changes a coin balance.
/// </summary>
public enum ULoginCoinsOp
{
    Add = 0,
    Subtract = 1,
}
