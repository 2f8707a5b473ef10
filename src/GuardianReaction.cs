/// <summary>
/// Enumerates five guardian reactions, from Curious through Panicked.
/// </summary>
public enum GuardianReaction
{
    Curious,
    Pleased,
    Aggressive,
    Awed,
    Panicked
}
