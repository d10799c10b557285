using System;

/// <summary>
/// One item the user owns: its ID and the type of shop item it is.
/// </summary>
[Serializable]
public class bl_ShopPurchase
{
    public int ID;
    public int TypeID;
}
