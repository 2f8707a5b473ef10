using UnityEngine;

/// <summary>
/// The service behind the DIY mode, in which the base writes tags for the player's own pieces.
/// </summary>
public class DIYModeService : MonoBehaviour
{
}
