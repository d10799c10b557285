using UnityEngine;
using ZENDAVO.Internal.Structures;

/// <summary>
/// The player's class settings (Resources/ClassManager): the class the local player plays with,
/// which starts as the one saved from the loadout menu.
/// </summary>
public class bl_ClassManager : ScriptableObject
{
    public PlayerClass CurrentPlayerClass { get; set; }

    private void OnEnable()
    {
        CurrentPlayerClass = bl_Extensions.GetSavePlayerClass();
    }

    public static bl_ClassManager Instance
    {
        get { return Resources.Load<bl_ClassManager>("ClassManager"); }
    }
}
