/*
 * Holds news display settings in an asset loaded by name from a Resources folder on first access
 * and then cached; Instance is null when no such asset exists.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameNewsSettings", menuName = "ZENDAVO/News/Settings")]
public class bl_GameNewsSettings : ScriptableObject
{
    private static bl_GameNewsSettings m_Data = null;
    public static bl_GameNewsSettings Instance
    {
        get
        {
            if (m_Data == null)
            {
                m_Data = Resources.Load("GameNewsSettings", typeof(bl_GameNewsSettings)) as bl_GameNewsSettings;
            }
            return m_Data;
        }
    }

    [BelranixToogle(0f)]
    public bool orderAsc = true;
    public float showTime = 5;
    public int maxNews = 5;
}
