/// <summary>
/// Enumerates ten miracle behaviours, covering timing, button holding, placement and accelerometer
/// movement.
/// </summary>
public enum MiracleBehaviour
{
    FullTiming,
    PlacementTiming,
    HoldButton,
    PlacedCleanly,
    Free,
    NewlyPlaced,
    PlaceholderToKeepTheEnumConsistent,
    PlaceholderToKeepTheEnumConsistent2,
    HitMoons,
    AccelerometerMovement
}
