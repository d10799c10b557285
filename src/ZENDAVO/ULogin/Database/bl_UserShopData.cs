using System;
using System.Collections.Generic;

/// <summary>
/// The shop data of the signed-in user, as the sign-in answer brings it.
/// </summary>
[Serializable]
public class bl_UserShopData
{
    public List<bl_ShopPurchase> ShopPurchases = new List<bl_ShopPurchase>();
}
