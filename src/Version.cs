/// <summary>
/// What kind of build this is. The player sets the build setting for a store-demo or alpha run; an ordinary build is
/// neither.
/// </summary>
public static class Version
{
    public static bool storeDemoBuild;
    public static bool alphaBuild;

    public static bool IsStoreDemo()
    {
        return storeDemoBuild;
    }

    public static bool IsAlpha()
    {
        return alphaBuild;
    }
}
