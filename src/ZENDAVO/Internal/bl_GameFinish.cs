using UnityEngine;

/// <summary>
/// The end-of-match screen of a map scene; other parts find it and add their end-of-match panels to it.
/// </summary>
public class bl_GameFinish : MonoBehaviour
{
}
