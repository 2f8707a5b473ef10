using System;

/// <summary>
/// An inclusive range of whole numbers set in the inspector. Two ranges are equal when their bounds are.
/// </summary>
[Serializable]
public struct IntRange
{
    public int lowValue;
    public int highValue;

    public static bool operator ==(IntRange a, IntRange b)
    {
        return a.lowValue == b.lowValue && a.highValue == b.highValue;
    }

    public static bool operator !=(IntRange a, IntRange b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is IntRange && this == (IntRange)obj;
    }

    public override int GetHashCode()
    {
        return lowValue * 397 ^ highValue;
    }
}
