/*
 * Describes the season data: PassData is parsed from the server reply, and PassDataAdmin holds
 * items with an integer EndDate; each serializes itself to JSON in ToString.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;

[System.Serializable]
public class PassData
{
    public int Season;
    public List<BPItemInfo> Items;
    public string EndDate;

    public override string ToString()
    {
        return JsonUtility.ToJson(this);
    }
}

public class PassDataAdmin
{
    public List<BPItemInfo> Items;
    public int EndDate;

    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }
}
