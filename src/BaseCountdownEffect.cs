/*
 * Stores a turn count for an effect; DecrementTurns subtracts one per call with no lower bound.
 */
using System;

[Serializable]
public abstract class BaseCountdownEffect
{
    public int _remainingTurns;

    public BaseCountdownEffect(int turns)
    {
        _remainingTurns = turns;
    }

    public int remainingTurns {
        get { return _remainingTurns; }
    }

    public void DecrementTurns()
    {
        _remainingTurns--;
    }
}
