/*
 * Describes one layer of a generative soundtrack as an asset: what it responds to (a beast and its
 * parents, an element, a chord or a piece), which clips it may play, and how they are timed,
 * pitched and weighted in gain. Runtime scheduling state sits on the same object but is hidden
 * from the inspector. Copy carries settings and the sticky clip into a fresh instance, and
 * HasChanged compares against such a snapshot to tell when trigger-relevant fields have changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BeastSoundtrackDefinition", menuName = "Create BeastSoundtrackDefinition")]
public class BeastSoundtrackDefinition : ScriptableObject, System.IEquatable<BeastSoundtrackDefinition>
{
    public enum SoundtrackDefType
    {
        Beast,
        ElementDrum,
        SoundEffect,
        Chord,
        SkyPiece
    }

    public enum ChordType
    {
        I,
        ii,
        iii,
        IV,
        vi
    }

    /// <summary>
    /// Bit flags, so effects combine; AIRANDSEA is AIR and SEA set together.
    /// </summary>
    [System.Flags]
    public enum ElementEffects
    {
        NONE = 0,
        AIR = 1,
        LAND = 2,
        SEA = 4,
        AIRANDSEA = 1 | 4
    }

    public SoundtrackDefType defType = SoundtrackDefType.Beast;
    public BeastDefinition targetBeast;
    public BeastDefinition parentOne;
    public BeastDefinition parentTwo;
    public bool fabulous = false;

    public BeastModel.Element targetElement;

    public bool useBeastCount;
    public IntRange beastCount;
    public IntRange elementScore;

    public ChordType chordType;
    public bool arpeggio = false;
    public IntRange arpFabBeastCount;

    public IntRange stackedPieceCount;

    public PieceManager.Piece piece;

    public float triggerOffset = 0f;
    public float multipleBeastOffset = 0f;

    public float airMigrationOffset = 0f;
    public float landMigrationOffset = 0f;
    public float seaMigrationOffset = 0f;

    public List<AudioClip> clips = new List<AudioClip>();
    public int barDivision = 16;

    public bool beatRepeat = false;

    public float retriggerWait = 32f; //8 bars

    public float semitoneOffset = 0;

    public bool mute = false;

    [HideInInspector]
    public float fractionalTrigger = 0f;
    [HideInInspector]
    public int nextTrigger;
    [HideInInspector]
    public ElementEffects currentEffects = ElementEffects.NONE;
    [HideInInspector]
    public AudioSource source;

    public bool enableStickyClips = false;
    AudioClip stickyClip;

    #region Custom Triggers
    public delegate void OnAudioTrigger(BeastSoundtrackDefinition def, float timeUntilNextTrigger);

    [HideInInspector]
    public event OnAudioTrigger onAudioTrigger;

    /// <summary>
    /// Raises onAudioTrigger with this definition; does nothing when no handler is attached.
    /// </summary>
    public void OnTrigger(float timeUntilNextTrigger)
    {
        if(onAudioTrigger != null)
        {
            onAudioTrigger(this, timeUntilNextTrigger);
        }
    }
    #endregion


    /// <summary>
    /// Picks a random entry of clips on every read unless sticky clips are enabled and one is
    /// already held, in which case it returns that clip until ClearStickyClip. Expects clips to be
    /// non-empty: with no entries the random index is 0 and the lookup throws.
    /// </summary>
    public AudioClip clip
    {
        get {
            if (stickyClip == null || !enableStickyClips)
            {
                stickyClip = clips[UnityEngine.Random.Range(0, clips.Count)];
            }

            return stickyClip; }
    }
    
    public void ClearStickyClip()
    {
        stickyClip = null;
    }

    public ShuffledFloatSet retriggerWaitSet = new ShuffledFloatSet();

    /// <summary>
    /// Draws the next value from the shuffled set when it holds a valid set, otherwise falls back
    /// to the fixed retriggerWait.
    /// </summary>
    public float calculatedRetriggerWait
    {
        get { 
            if(retriggerWaitSet.ValidSet())
            {
                return retriggerWaitSet.GetNextValue();
            }
            else
            {
                return retriggerWait;
            }
        }
    }

    /// <summary>
    /// Rolled gain; stays 0 until GetNewGain runs, directly or through the gainLow/gainHigh
    /// setters. Writing _gainLow or _gainHigh directly does not re-roll it.
    /// </summary>
    private float _gain;

    public float _gainLow;
    public float _gainHigh;

    /// <summary>
    /// Forced to 0 while muted, so the rolled value survives for when the layer is unmuted.
    /// </summary>
    public float gainFinal
    {
        get { return _gain * (mute ? 0 : 1); }
    }

    public float gainLow
    {
        get { return _gainLow; }
        set
        {
            _gainLow = value;
            GetNewGain();
        }
    }

    public float gainHigh
    {
        get { return _gainHigh; }
        set
        {
            _gainHigh = value;
            GetNewGain();
        }
    }

    /// <summary>
    /// Rolls a gain uniformly between the bounds and returns it with mute applied, e.g. bounds 0.5
    /// and 0.8 give a value in that range, or 0 when muted.
    /// </summary>
    public float GetNewGain()
    {
        _gain = UnityEngine.Random.Range(_gainLow, _gainHigh);
        return gainFinal;
    }

    /// <summary>
    /// clips is assigned by reference, so both definitions share one list, while retriggerWaitSet
    /// gets its own instance filled from the other. Fields not listed, including chordType,
    /// arpeggio, currentEffects and mute, keep their own values.
    /// </summary>
    public void Copy(BeastSoundtrackDefinition previousDef)
    {
        targetBeast = previousDef.targetBeast;
        parentOne = previousDef.parentOne;
        parentTwo = previousDef.parentTwo;

        fabulous = previousDef.fabulous;
        clips = previousDef.clips;
        triggerOffset = previousDef.triggerOffset;
        barDivision = previousDef.barDivision;
        retriggerWait = previousDef.retriggerWait;
        _gainLow = previousDef._gainLow;
        _gainHigh = previousDef._gainHigh;
        semitoneOffset = previousDef.semitoneOffset;
        airMigrationOffset = previousDef.airMigrationOffset;
        landMigrationOffset = previousDef.landMigrationOffset;
        seaMigrationOffset = previousDef.seaMigrationOffset;

        nextTrigger = previousDef.nextTrigger;

        retriggerWaitSet = new ShuffledFloatSet();
        retriggerWaitSet.copy(previousDef.retriggerWaitSet);

		// We don't want to lose our sticky clip between refreshes, else the sounds dropping out and changing 
		// would be a much bigger problem than the sounds changing each cycle now that we are refreshing the beast
		// soundtrack definitions each cycle.
        stickyClip = previousDef.stickyClip;

        defType = previousDef.defType;
        arpFabBeastCount = previousDef.arpFabBeastCount;
        stackedPieceCount = previousDef.stackedPieceCount;
    }

    /// <summary>
    /// Compares only the fields that decide the layer's trigger setup; clips, gain and runtime
    /// timing are ignored.
    /// </summary>
    public bool Equals(BeastSoundtrackDefinition other)
    {
        return targetBeast == other.targetBeast &&
               parentOne == other.parentOne &&
               parentTwo == other.parentTwo &&
               fabulous == other.fabulous &&
               barDivision == other.barDivision &&
               currentEffects == other.currentEffects &&
               chordType == other.chordType &&
               arpeggio == other.arpeggio &&
               arpFabBeastCount == other.arpFabBeastCount &&
               stackedPieceCount == other.stackedPieceCount &&
               triggerOffset == other.triggerOffset;
    }

    private BeastSoundtrackDefinition lastDef;

    /// <summary>
    /// Returns true on the first call and whenever Equals finds a difference from the snapshot,
    /// then retakes the snapshot, so a repeated call with no edits in between returns false.
    /// </summary>
    public bool HasChanged()
    {
        bool result = lastDef == null || !this.Equals(lastDef);

        if(result)
        {
            lastDef = ScriptableObject.CreateInstance<BeastSoundtrackDefinition>();
            lastDef.Copy(this);
            // Set after Copy because Copy leaves these fields alone yet Equals compares them;
            // without this the snapshot would keep defaults and report a change on every call.
            lastDef.chordType = chordType;
            lastDef.arpeggio = arpeggio;
            lastDef.currentEffects = currentEffects;
        }

        return result;
    }
}
