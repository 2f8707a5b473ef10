using System;
using System.Collections.Generic;

/// <summary>
/// Values set in the inspector, dealt in a shuffled order without repeats; once all are dealt they are shuffled again.
/// </summary>
[Serializable]
public class ShuffledFloatSet
{
    public List<float> values = new List<float>();

    [NonSerialized] private List<float> _remaining = new List<float>();

    public bool ValidSet()
    {
        return values != null && values.Count > 0;
    }

    public float GetNextValue()
    {
        if (_remaining == null || _remaining.Count == 0) {
            _remaining = new List<float>(values).Shuffle();
        }
        return _remaining.PopLast();
    }

    public ShuffledFloatSet copy(ShuffledFloatSet other)
    {
        values = new List<float>(other.values);
        _remaining = new List<float>();
        return this;
    }
}
