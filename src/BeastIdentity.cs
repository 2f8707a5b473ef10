/*
 * Wraps two flags, omnibeast and cursed, as a serializable value: public fields with read-only
 * properties over them, plus three shared preset instances.
 */
using UnityEngine;

[System.Serializable]
public class BeastIdentity
{
    public bool _omnibeast;
    public bool _cursed;

    public BeastIdentity(bool omnibeast, bool cursed)
    {
        _omnibeast = omnibeast;
        _cursed    = cursed;
    }

    public bool omnibeast { get { return _omnibeast; } }
    public bool cursed    { get { return _cursed;    } }

    /// <summary>
    /// Each preset sets at most one flag; no preset has both set.
    /// </summary>
    public static BeastIdentity Default   = new BeastIdentity(omnibeast: false, cursed: false);
    public static BeastIdentity Omnibeast = new BeastIdentity(omnibeast:  true, cursed: false);
    public static BeastIdentity Cursed    = new BeastIdentity(omnibeast: false, cursed:  true);
}
