/*
 * Holds a BeastDefinition together with the two Beast values given as its cross sources; all three
 * are set only by the constructor and are read back through getter-only properties.
 */
using UnityEngine;

public class CrossDefinition
{
    BeastDefinition _beastDefintion;
    Beast _fromCross1;
    Beast _fromCross2;

    /// <summary>
    /// Arguments are stored without checks, so null values pass straight through.
    /// </summary>
    public CrossDefinition(BeastDefinition beastDefintion, Beast fromCross1, Beast fromCross2)
    {
        _beastDefintion = beastDefintion;
        _fromCross1 = fromCross1;
        _fromCross2 = fromCross2;
    }

    public BeastDefinition beastDefintion
    {
        get
        {
            return _beastDefintion;
        }
    }

    public Beast fromCross1
    {
        get
        {
            return _fromCross1;
        }
    }

    public Beast fromCross2
    {
        get
        {
            return _fromCross2;
        }
    }
}
