/*
 * Holds the population of one beast and the state built on it: extinction, fabulous status at 20
 * or more, and the highest population seen. Every public increase or decrease goes through the
 * private Increase and Decrease cores, which skip extinct beasts, apply the change and then run a
 * callback from the caller. Each wrapper therefore decides which event fires. Decrease never takes
 * pop below zero, but it does not declare extinction: callers call CheckExtinction afterwards,
 * which raises onExtinction with the copy saved just before the last population was removed.
 * Fabulous changes and extinctions also send analytics events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;

[Serializable]
public class Beast 
{
    private const int beastFabulousThreshold = 20;

    public enum ExtinctReason
    {
        None,
        Jealousy,
        Fireball
    }

	public delegate void OnExtinction(ExtinctReason reason, Beast beastClonePriorToExtinction);
    public event OnExtinction onExtinction;
    
    public delegate void OnResurrection();
    public event OnResurrection onResurrection;

    public delegate void OnIncreaseDueToElement(CompetitivePlayer maybeCompetitivePlayer, int increase, BeastModel.ElementEffect element, int position, Beast beast, BeastModel.ElementEffect overriddenElement, int overriddenElementEffectValue);
    public event OnIncreaseDueToElement onIncreaseDueToElement;

    public delegate void OnDecreaseDueToElement(CompetitivePlayer maybeCompetitivePlayer, int uncappedDecrease, int cappedDecrease, BeastModel.ElementEffect element, int position, Beast beast, BeastModel.ElementEffect overriddenElement, int overriddenElementEffectValue);
    public event OnDecreaseDueToElement onDecreaseDueToElement;

    public delegate void OnBecomeFab();
    public event OnBecomeFab onBecomeFab;

    public delegate void OnBecomeNonFab();
    public event OnBecomeFab onBecomeNonFab;

    public delegate void OnDamageFromFireball(int newPop);
    public event OnDamageFromFireball onDamageFromFireball;

    public int pop
    {
        get { return _pop; }
        private set 
        {
            if(_pop != value)
            {
                // The value being replaced is folded into _highestPop, so the record covers
                // earlier populations. The current population only counts once it changes again.
                _highestPop = Mathf.Max(pop, _highestPop);
            }

            _pop = value;            
        }
    }

    public bool isFabulous { get { return _fabulous; } }
    /// <summary>
    /// Uses the population recorded after the last cascade rather than the live one, with the same
    /// cutoff of 20.
    /// </summary>
    public bool wasFabulousAfterLastCascade { get { return popAfterLastCascade >= 20; } }

    public string name
    {
        get 
        {
            if(isFabulous) { return fabulousName; }
            return baseName;
        }   
    }

    public string fabulousName { get { return GetIdentityOverriddenNamed(definition.fabulousName); } }
    public string baseName { get { return GetIdentityOverriddenNamed(definition.baseName); } }

    public BeastModel.Element element { get { return _element; } }

    public bool extinct { get { return _extinct; } }

    public BeastIdentity identity { get { return _identity; } }

    public Beast fromCross1;
    public Beast fromCross2;
    public Beast fromMigrate;

    public BeastDefinition definition;
    public int startPop;
    public int popAfterLastCascade;

    public ExtinctReason extinctReason;

    public Beast(BeastDefinition definition, BeastIdentity identity, int startPop) 
    {
        if(definition == null)
        {
            Logging.LogError("making beast, but BeastDefinition definition is null ", Environment.StackTrace);
        }
        this.definition = definition;
        _element = definition.element;
        this.startPop = startPop;
        _identity = identity;
        pop = this.startPop;
        popAfterLastCascade = this.startPop;

        // A beast created with no population starts extinct. One created at 20 or more starts
        // fabulous, without the evolution bonus and without onBecomeFab.
        if(pop == 0)
        {
            _extinct = true;
        }

        if(pop >= beastFabulousThreshold)
        {
            _fabulous = true;
        }
    }

    private Beast _beastClonePriorToExtinction;
    /// <summary>
    /// MemberwiseClone copies fields shallowly, so the definition and the linked beasts are shared
    /// with the original. Every event list is cleared so the copy never notifies the original's
    /// listeners.
    /// </summary>
    public Beast Clone()
    {
        var clone = (Beast)this.MemberwiseClone();
        clone.onExtinction = null;
        clone.onResurrection = null;
        clone.onIncreaseDueToElement = null;
        clone.onDecreaseDueToElement = null;
        clone.onBecomeFab = null;
        clone.onBecomeNonFab = null;
        clone.onDamageFromFireball = null;
        return clone;
    }

    // Returns true if extinct for the first time
    public bool CheckExtinction(bool fromFireball)
    {
        // Only the first call after pop reaches zero returns true. Later calls return false
        // because _extinct is already set.
        if (extinct) { return false; }

        if(pop > 0) { return false; }

        //~ START Analytics
        string eventName = "BeastExtinct";
        var options = new Dictionary<string, object>()
        {
            { "uid", definition.uid },
            { "highestPop", _highestPop },
            { "startPop", startPop },
            { "gameEver", GameManager.instance.persistenceManager.timesPlayed },
            { "turn", GameManager.instance.turn },
            { "timeSinceLastTurn", Time.time - GameManager.instance.turnStartTime },
            { "timeInSession", Time.realtimeSinceStartup },
            { "timeInGame", Time.realtimeSinceStartup - GameManager.instance.gameStartTime },
            { "gameType", GameManager.instance.gameType.ToString() },
        };
        Analytics.CustomEvent(eventName, options);
        //~ END

        _extinct = true;
        // Jealousy is the default reason. A fireball overrides it and first raises
        // onDamageFromFireball, which at this point always receives pop 0.
        extinctReason = ExtinctReason.Jealousy;
        
        if(fromFireball) 
        { 
            extinctReason = ExtinctReason.Fireball; 
            if(onDamageFromFireball != null)
            {
                onDamageFromFireball(pop);
            }
        }

        if(onExtinction != null)
        {
            // Passes the copy that Decrease saved when it removed the last population. It holds
            // whatever an earlier Decrease saved, or null if none did.
            onExtinction(extinctReason, _beastClonePriorToExtinction);
        }

        return true;
    }

    public void Increase(int popChange)
    {
        Increase(popChange, true, () => { });
    }

    public void IncreaseDueToElement(CompetitivePlayer maybeCompetitivePlayer, int popChange, BeastModel.ElementEffect element, int position, BeastModel.ElementEffect overriddenElement, int overriddenElementEffectValue)
    {
        // With checkFab false, an element increase skips the fabulous check, so a beast crossing
        // 20 this way stays non-fabulous until something else calls CheckFab.
        Increase(popChange, false, () => 
        {
            // fire the event after the elementEffectLength is increased, so the right amount is displayed
            if(onIncreaseDueToElement != null) 
            { 
                onIncreaseDueToElement(maybeCompetitivePlayer, popChange, element, position, this, overriddenElement, overriddenElementEffectValue);
            }
        });
    }

    public void IncreaseDueToFancyPrance(int popChange, Action onPopChanged)
    {
        Increase(popChange, true, onPopChanged);
    }

    public void IncreaseDueToOmnibeastBoost(int popChange, Action onPopChanged)
    {
        Increase(popChange, true, onPopChanged);
    }

    public int Decrease(int popChange)
    {
        var cappedPopChange = Decrease(popChange, (cappedPopChangeInner) => { });
        return cappedPopChange;
    }

    public int DecreaseDueToElement(CompetitivePlayer maybeCompetitivePlayer, int popChange, BeastModel.ElementEffect element, int position, BeastModel.ElementEffect overriddenElement, int overriddenElementEffectValue)
    {
        var cappedPopChange = Decrease(popChange, (cappedPopChangeInner) => 
        {
            // fire the event after the cap is applied, so the right amount is displayed but the beast still knows the uncapped amount
            if(onDecreaseDueToElement != null) 
            { 
                // The event receives both the requested decrease and the capped amount actually
                // applied. For example, pop 3 with a decrease of 5 reports 5 and 3.
                onDecreaseDueToElement(maybeCompetitivePlayer, popChange, cappedPopChangeInner, element, position, this, overriddenElement, overriddenElementEffectValue);
            }
        });
        return cappedPopChange;
    }

    public int DecreaseDueToJealousy(int popChange)
    {
        var cappedPopChange = Decrease(popChange, (cappedPopChangeInner) =>
        {
            // The miracle manager is given the capped amount, so it never counts more than the
            // beast actually lost.
            GameManager.instance.miracleManager.BeastDecrement(cappedPopChangeInner);
        });
        return cappedPopChange;
    }

    public void DecreaseDueToFireball(int popChange)
    {
        Decrease(popChange, (cappedPopChangeInner) => 
        {            
            if(onDamageFromFireball != null) 
            { 
                onDamageFromFireball(pop);
            }
        });
    }

    public void DecreaseDueToMobyBrick(int popChange)
    {
        Decrease(popChange);
    }

    public void ChangeRegion(BeastModel.Element element) 
    {
        _element = element;
    }

    public void ChangeDefinition(BeastDefinition definition)
    {
        this.definition = definition;
    }

    public void ResurrectAtPop(int newPop)
    {
        pop = newPop;
        // A new population of 0 leaves the beast extinct, yet onResurrection still fires. The
        // fabulous state is not rechecked here.
        if(pop > 0)
        {
            _extinct = false;
        }
        if(onResurrection != null)
        {
            onResurrection();
        }
    }

    public void DebugSetPop(int pop)
    {
        this.pop = pop;
    }

    public void CheckFab()
    {
        // Events fire only on a transition. For example, pop 18 rising to 21 sets _fabulous and
        // calls BecomeFab, while 21 rising to 25 does nothing.
        if(!_fabulous)
        {
            _fabulous = pop >= beastFabulousThreshold;
            if(isFabulous)
            {
                BecomeFab();
            }
        }
        else
        {
            _fabulous = pop >= beastFabulousThreshold;
            if(!isFabulous)
            {
                BecomeNonFab();
            }
        }
    }

    // Private

    private void Increase(int popChange, bool checkFab, Action onPopChanged)
    {
        // Extinct beasts ignore increases; ResurrectAtPop is what brings them back.
        if(extinct) { return; }
        pop += popChange;
        onPopChanged();
        if(checkFab)
        {
            CheckFab();
        }
    }

    private int Decrease(int popChange, Action<int> onPopChanged)
    {
        if(extinct) { return 0; }

        // The decrease is capped at the current population. For example, pop 5 with popChange 8
        // removes 5 and returns 5.
        var cappedPopChange = Math.Min(pop, popChange);
        // When the change wipes out a non-zero population, a copy of the beast is saved first so
        // onExtinction can later show it as it was.
        if(cappedPopChange == pop && pop != 0)
		{
			this._beastClonePriorToExtinction = Clone();
		}
        pop -= cappedPopChange;
        // The callback runs after pop changes but before CheckFab, so a listener sees the new pop
        // alongside the old fabulous flag.
        onPopChanged(cappedPopChange);
        CheckFab();
        return cappedPopChange;
    }

    private void BecomeFab()
    {
        // Becoming fabulous adds evolutionBonus to pop at once. This goes through the setter only
        // and does not run CheckFab again.
        pop += GameManager.instance.beastModel.evolutionBonus;

        if(onBecomeFab != null) { onBecomeFab(); }

        SendFabChangeAnalytics("BeastBecameFab");
    }

    private void BecomeNonFab()
    {
        if(onBecomeNonFab != null) { onBecomeNonFab(); }

        SendFabChangeAnalytics("BeastBecameNonFab");
    }

    private string GetIdentityOverriddenNamed(string name) 
    {
        // Omnibeast replaces the definition's name entirely. A cursed identity then wraps
        // whichever name results in the cursed-cross template.
        if(identity.omnibeast)
        {
            name = Localizer.Value("game.piece.Omnibeast.name");
        }
        if(identity.cursed)
        {
            name = Localizer.Value("game.cursedcross.beastname", new Dictionary<string, string> { { "beast", name } });
        }
        return name;
    }

    private void SendFabChangeAnalytics(string eventName)
    {
        var options = new Dictionary<string, object>()
        {
            { "uid", definition.uid },
            { "highestPop", _highestPop },
            { "startPop", startPop },
            { "gameEver", GameManager.instance.persistenceManager.timesPlayed },
            { "turn", GameManager.instance.turn },
            { "timeSinceLastTurn", Time.time - GameManager.instance.turnStartTime },
            { "timeInSession", Time.realtimeSinceStartup },
            { "timeInGame", Time.realtimeSinceStartup - GameManager.instance.gameStartTime },
            { "gameType", GameManager.instance.gameType.ToString() },
        };
        Analytics.CustomEvent(eventName, options);
    }

    private int _highestPop;
    private int _pop;
    private bool _extinct;
    private bool _fabulous;
    private BeastModel.Element _element;
    public BeastIdentity _identity;
}
