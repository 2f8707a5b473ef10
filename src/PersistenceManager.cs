/*
 * Keeps the player's saved progress. Settings, counters and scores are stored as typed key/value
 * entries in a lazily loaded persistence object, and per-beast records plus the seen piece and
 * card lists are lists on that same object. The first read of the private persistence property
 * loads the save and fills in missing beast records, so every property here depends on it.
 * Handlers registered on the game manager's beast model, piece presenter, card manager and reset
 * event update discovery state, scores and seen lists, and many of those changes save at once. It
 * also saves when disabled, paused, unfocused or quitting.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class PersistenceManager : MonoBehaviour
{
	/// <summary>
	/// NewlyFound is set on a first in-game discovery; Found is also given at prefill to native
	/// normal beasts marked preFound.
	/// </summary>
	public enum BeastState { Found, NotFound, NewlyFound }

	/// <summary>
	/// Counts NotFound to NewlyFound changes and is set back to 0 by OnReset.
	/// </summary>
	public int beastsDiscoveredThisGame = 0;

    public const UIManager.UISpeed defaultUISpeed = UIManager.UISpeed.Slow;

	PersistanceObject _persistence = null;

	/// <summary>
	/// Sum of the two stored counters; a missing key reads as 0 in each.
	/// </summary>
	public int timesPlayed
	{
		get
		{
			return cooperativeTimesPlayed + competititveTimesPlayed;
		}
	}
	public int cooperativeTimesPlayed
	{
		get
		{
			return persistence.GetInt("TimesPlayed");
		}
		set
		{
			// SetInt also calls Save, so every assignment rewrites the save file.
			persistence.SetInt("TimesPlayed", value);
		}
	}
	public int competititveTimesPlayed
	{
		get
		{
			return persistence.GetInt("CompetitiveTimesPlayed");
		}
		set
		{
			persistence.SetInt("CompetitiveTimesPlayed", value);
		}
	}
	/// <summary>
	/// Replacing the list does not save; the new list is written on the next Save.
	/// </summary>
	public List<BeastDefinitionPersisted> allBeasts
	{
		get
		{
			return persistence.allBeasts;
		}
		set
		{
			persistence.allBeasts = value;
		}
	}

	public List<PieceManager.Piece> piecesSeen
	{
		get
		{
			return persistence.piecesSeen;
		}
		set
		{
			persistence.piecesSeen = value;
		}
	}

	public List<CardDefinition.CardAction> cardsSeen
	{
		get
		{
			return persistence.cardsSeen;
		}
		set
		{
			persistence.cardsSeen = value;
		}
	}

	public bool hasParentalLock
	{
		get
		{
			// Any positive stored value counts as locked; the setter only ever writes 1 or 0.
			return persistence.GetInt("hasParentalLock") > 0;
		}
		set
		{
			persistence.SetInt("hasParentalLock", value ? 1 : 0);
		}
	}

	public int parentalLockPin
	{
		get
		{
			return persistence.GetInt("parentalLockPin");
		}
		set
		{
			persistence.SetInt("parentalLockPin", value);
		}
	}

	public bool diyUnlocked
	{
		get
		{
			return persistence.GetInt("diyUnlocked") > 0;
		}
		set
		{
			persistence.SetInt("diyUnlocked", value ? 1 : 0);
		}
	}

	public int highScore
	{
		get
		{
			return persistence.GetInt("HighScore");
		}
		set
		{
			Logging.LogInfo("Setting new high score: ", value);
			persistence.SetInt("HighScore", value);
		}
	}

	public int lastScore
	{
		get
		{
			return persistence.GetInt("LastScore");
		}
		set
		{
			Logging.LogInfo("Setting new last score: ", value);
			persistence.SetInt("LastScore", value);
		}
	}

	public bool musicMuted
	{
		get
		{
			// Only an exact 1 counts as muted, unlike the checks above that use greater than zero.
			return persistence.GetInt("MusicMuted") == 1;
		}
	    set
	    {
	        persistence.SetInt("MusicMuted", value ? 1 : 0);
	    }
	}

	public bool sfxMuted
	{
		get
		{
			return persistence.GetInt("SFXMuted") == 1;
		}
	    set
	    {
	        persistence.SetInt("SFXMuted", value ? 1 : 0);
	    }
	}

	public int timesStarted {
		get {
			return persistence.GetInt ("timesStarted");
		}
		set {
			persistence.SetInt ("timesStarted", value);
		}
	}

	public int timesConnected {
		get {
            return persistence.GetInt ("timesConnected");
		}
		set {
			persistence.SetInt ("timesConnected", value);
		}
	}

    public UIManager.UISpeed uiSpeed
    {
        get
        {
            // The stored int is cast directly. A missing key gives the member with value 0, so
            // defaultUISpeed is not applied here.
            return (UIManager.UISpeed)persistence.GetInt("UISpeed");
        }
        set
        {
            persistence.SetInt("UISpeed", (int)value);
        }
    }

    public GameManager.GameType lastGameType
    {
        get
        {
            GameManager.GameType defaultValue = GameManager.GameType.Coop;
            // GetEnum returns Coop when the key is missing, holds a non-int value, or holds a
            // number that names no member.
            return persistence.GetEnum("GameType", defaultValue);
        }
        set
        {
            // The enum is boxed and cast to int, so this needs an int-backed enum.
            persistence.SetEnum("GameType", value);
        }
    }

    public GameManager.CompetitiveGameType lastCompetitiveGameType
    {
        get
        {
            GameManager.CompetitiveGameType defaultValue = GameManager.CompetitiveGameType.WithCards;
            return persistence.GetEnum("CompetitiveGameType", defaultValue);
        }
        set
        {
            persistence.SetEnum("CompetitiveGameType", value);
        }
    }

    public string lastDeviceInfo
    {
        get
        {
            return persistence.GetString("lastDeviceInfo", string.Empty);
		}
		set
		{
			persistence.SetString("lastDeviceInfo", value);
		}
	}

	public int lastBatteryLevel
	{
		get
		{
			return persistence.GetInt("lastBatteryLevel");
		}
		set
		{
			persistence.SetInt("lastBatteryLevel", value);
		}
	}

    public GameManager.LegendaryRequirements respectLegendaryRequirements
    {
        get
        {
            return persistence.GetEnum("respectLegendaryRequirements", GameManager.LegendaryRequirements.RequirementsOn);
        }
        set
        {
            persistence.SetEnum("respectLegendaryRequirements", value);
        }
    }

    PersistanceObject persistence
    {
        get
        {
            if (this._persistence == null)
            {
                // Assigned before the initializer runs, so that method's property reads reach this
                // object instead of loading again.
                this._persistence = PersistanceObject.Load();
								// Runs straight after loading so the beast, piece and card lists
								// exist before any caller uses them; the beast list waits for the
								// beast definitions, and nothing is done without a game manager.
								MaybeInitializePersistenceObject();
            }

            return this._persistence;
        }
    }

    /// <summary>
    /// One handler serves three beast events; OnDisable removes the same seven subscriptions.
    /// </summary>
    public void RegisterEvents()
    {
        GameManager.instance.beastModel.onCheckNewBeast += OnCheckNewBeast;
        GameManager.instance.beastModel.onBeastBecomeFab += OnCheckNewBeast;
        GameManager.instance.beastModel.onBeastBecomeNonFab += OnCheckNewBeast;
        GameManager.instance.beastModel.onBeastIncrease += OnBeastIncrease;
        GameManager.instance.piecePresentingManager.onPiecePresented += OnPiecePresented;
        GameManager.instance.cardManager.onCardPresented += OnCardPresented;
        GameManager.instance.onResetGame += OnReset;
    }

    /// <summary>
    /// Null or empty piece and card lists get fresh lists. Beast records wait until the definitions
    /// exist. A full list holds two records per definition, normal and fabulous: with 30
    /// definitions 60 are expected, so 58 stored records send it to PrefillMissingBeasts.
    /// </summary>
    public void MaybeInitializePersistenceObject()
	{
		if (GameManager.instance == null)
        {
            return;
        }

		if (piecesSeen == null || !piecesSeen.Any())
        {
            piecesSeen = new List<PieceManager.Piece>();
        }

        if (cardsSeen == null || !cardsSeen.Any())
        {
            cardsSeen = new List<CardDefinition.CardAction>();
        }

		if (GameManager.instance.beastModel.possibleBeasts == null)
        {
            return;
        }

		if (allBeasts == null || !allBeasts.Any())
		{
			PrefillAllBeasts();
		}
		else if (allBeasts.Count < GameManager.instance.beastModel.possibleBeasts.Count() * 2)
		{
			PrefillMissingBeasts();
		}
    }

	/// <summary>
	/// Removes unlockable pieces and cards from the seen lists without saving.
	/// </summary>
	public void UnregisterAddons()
    {
        piecesSeen.RemoveAll(GameManager.instance.pieceManager.unlockablePieces.Contains);
        cardsSeen.RemoveAll(GameManager.instance.cardManager.unlockableCards.Contains);
    }

    /// <summary>
    /// Changes both normal and fabulous records; nothing is saved until the next Save.
    /// </summary>
    public void UnlockAllBeasts()
    {
        foreach (var beastDefinition in allBeasts.Where(bdp => bdp.state == BeastState.NotFound))
        {
            beastDefinition.state = BeastState.NewlyFound;
        }
    }

	public string GetPersistedString()
    {
        return persistence.GetSaveString();
    }

	/// <summary>
	/// This public overload always looks up the normal, non-fabulous record.
	/// </summary>
	public BeastDefinitionPersisted AttemptFindPersistedBeast(BeastDefinition beastDefinition)
	{
		return AttemptFindPersistedBeast(beastDefinition.uid, false);
	}

	void OnEnable()
	{
        if (GameManager.instance != null)
        {
            RegisterEvents();
        }
	}
	/// <summary>
	/// Saves first, then unsubscribes only if the game manager still exists.
	/// </summary>
	void OnDisable()
	{
		Save();
		
        if (GameManager.instance != null)
        {
            GameManager.instance.beastModel.onCheckNewBeast -= OnCheckNewBeast;
            GameManager.instance.beastModel.onBeastBecomeFab -= OnCheckNewBeast;
            GameManager.instance.beastModel.onBeastBecomeNonFab -= OnCheckNewBeast;
            GameManager.instance.beastModel.onBeastIncrease -= OnBeastIncrease;
            GameManager.instance.piecePresentingManager.onPiecePresented -= OnPiecePresented;
            GameManager.instance.cardManager.onCardPresented -= OnCardPresented;
            GameManager.instance.onResetGame -= OnReset;
        }
	}


	void OnReset()
	{
		beastsDiscoveredThisGame = 0;
	}

	[ContextMenu("Save")]
	public void Save()
	{
		Logging.LogInfo("saving");

		persistence.Save();
	}

	void OnPiecePresented(PieceStackEntry pieceStackEntry)
	{
		RegisterNewPiece(pieceStackEntry.maybePieceData.type);
	}
	void OnCardPresented(CardDefinition cardDefinition)
	{
		RegisterNewCard(cardDefinition.action);
	}
	/// <summary>
	/// A first discovery, or a preFound record seen for the first time, resets its stats to this
	/// play. Otherwise the play is added to the existing stats: a stored best of 40 with pop 25
	/// keeps 40, and a played count of 3 becomes 4.
	/// </summary>
	void OnCheckNewBeast(Beast beast, UIBeast uiBeast)
	{
		BeastDefinitionPersisted persistedBeast = AttemptFindPersistedBeast(beast);

		if (persistedBeast == null)
		{
			Logging.LogError("checking for ", beast.ToString(), " but can't find it");
			return;
		}

		// A preFound record is already Found, so it gets fresh stats but no discovery count and no
		// new-beast event.
		if (persistedBeast.state == BeastState.NotFound || persistedBeast.preFound)
		{
			if (persistedBeast.state == BeastState.NotFound)
			{
				beastsDiscoveredThisGame += 1;

				Logging.LogInfo("persistencemanager heard about new beast ", beast.definition.uid);
				persistedBeast.state = BeastState.NewlyFound;
			}

			persistedBeast.discoveryTimeStored = true;
			// Stored with DateTime.ToBinary and read back with DateTime.FromBinary.
			persistedBeast.discoveryTime = DateTime.Now.ToBinary();
			persistedBeast.highestScoreStored = true;
			persistedBeast.highestScore = beast.pop;
			persistedBeast.playedCountStored = true;
			persistedBeast.playedCount = 1;
			persistedBeast.preFound = false;

			if (persistedBeast.state == BeastState.NewlyFound)
			{
				GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent { type = LegacyShowableEvent.Type.SeenNewBeast, beast = beast.Clone(), uiBeast = uiBeast });
			}

			// The completion check runs only on this first-sighting branch.
			CheckForBestiaryCompletion(persistedBeast.beastDefinition);

			Save();
		}
		else
		{
			var oldHighestScore = persistedBeast.highestScoreStored ? persistedBeast.highestScore : 0;
			persistedBeast.highestScoreStored = true;
			persistedBeast.highestScore = Mathf.Max(oldHighestScore, beast.pop);

			if (persistedBeast.playedCountStored)
			{
				persistedBeast.playedCount++;
			}
			else
			{
				persistedBeast.playedCountStored = true;
				persistedBeast.playedCount = 1;
			}

			Save();
		}
	}

	void RegisterNewPiece(PieceManager.Piece piece)
	{
		if (!piecesSeen.Contains(piece))
		{
			piecesSeen.Add(piece);
			Save();

            // The tutorial hook fires only outside competitive play and only for unlockable
            // pieces.
            if (!GameManager.instance.competitive && GameManager.instance.pieceManager.unlockablePieces.Contains(piece))
            {
                GameManager.instance.cooperativeTutorialManager.AddonFirstPlay(piece);
            }
        }
	}

	void RegisterNewCard(CardDefinition.CardAction card)
	{
		if (!cardsSeen.Contains(card))
		{
			cardsSeen.Add(card);
			Save();
		}
	}

	void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			Save();
		}
	}

	void OnApplicationFocus(bool hasFocus)
	{
		if (!hasFocus)
		{
			Save();
		}
	}

	void OnApplicationQuit()
	{
		Save();
	}

	/// <summary>
	/// The analytics event is sent first so it reports the old values. The lists are then cleared
	/// in place and the keys removed, and the empty beast list makes the initializer prefill every
	/// record again, restoring preFound natives.
	/// </summary>
	public void DeleteAll()
	{
		// Before we delete everything, send a quick analytics event 
		// To record how many beasts the user saw before    
		string analyticsEvent = "ClearData";
		Dictionary<string, object> parametersDictionary = new Dictionary<string, object>();
		parametersDictionary.Add("oldHighScore", highScore);
		parametersDictionary.Add("beastsFound", allBeasts.Count(b => b.state != BeastState.NotFound));
        parametersDictionary.Add("parentalLock", hasParentalLock);
        Analytics.CustomEvent(analyticsEvent, parametersDictionary);

		piecesSeen.Clear();
        cardsSeen.Clear();

        persistence.DeleteAllKeys();
		
		allBeasts.Clear();

		MaybeInitializePersistenceObject();
		Save();
	}

	void OnBeastIncrease(Beast beast, int increase)
	{
		UpdateBeastHighestScore(beast);
	}

	/// <summary>
	/// Saves only when pop beats the stored best; a missing record is ignored.
	/// </summary>
	void UpdateBeastHighestScore(Beast beast)
	{
		BeastDefinitionPersisted persistedBeast = AttemptFindPersistedBeast(beast);

		if (persistedBeast != null)
		{
			var score = beast.pop;
			var oldHigh = persistedBeast.highestScoreStored ? persistedBeast.highestScore : 0;

			if (score > oldHigh)
			{
				persistedBeast.highestScoreStored = true;
				persistedBeast.highestScore = score;
				Save();
			}
		}
	}

	BeastDefinitionPersisted AttemptFindPersistedBeast(Beast beast)
	{
		return AttemptFindPersistedBeast(beast.definition.uid, beast.isFabulous);
	}

	BeastDefinitionPersisted AttemptFindPersistedBeast(string uid, bool isFabulous)
	{
		// Returns null when nothing matches, and the first match if there are duplicates.
		BeastDefinitionPersisted beast = allBeasts.FirstOrDefault(b => b.uid == uid && b.isFabulous == isFabulous);

		return beast;
	}


	/// <summary>
	/// Runs only when the new beast needs no addon pieces. Every record, fabulous ones included,
	/// must be Found or NewlyFound unless its beast needs addon pieces.
	/// </summary>
	void CheckForBestiaryCompletion(BeastDefinition completedBeast)
	{
		if (completedBeast.requiredAddonPieces.Count == 0)
		{
			bool everybodyCollected = allBeasts.All(b => b.state == BeastState.Found || b.state == BeastState.NewlyFound || b.beastDefinition.requiredAddonPieces.Count > 0);

			if (everybodyCollected)
			{
				string analyticsEvent = "BestiaryComplete";
				Dictionary<string, object> parametersDictionary = new Dictionary<string, object>();
				parametersDictionary.Add("lastBeastUid", completedBeast.uid);
				parametersDictionary.Add("gameInSession", GameManager.instance.gamesPlayed);
				parametersDictionary.Add("gameEver", timesPlayed);
				parametersDictionary.Add("timeInSession", Time.realtimeSinceStartup);
				Analytics.CustomEvent(analyticsEvent, parametersDictionary);

			}
		}
	}

	private void PrefillAllBeasts()
	{
		Logging.LogInfo("PreFill allBeasts");
		var possibleBeasts = GameManager.instance.beastModel.possibleBeasts;
		// Normal records are added first, then fabulous ones, in definition order.
		allBeasts = new List<BeastDefinitionPersisted>(possibleBeasts.Count() * 2);

		allBeasts.AddRange(possibleBeasts.Select(b => new BeastDefinitionPersisted(b, false)));
		allBeasts.AddRange(possibleBeasts.Select(b => new BeastDefinitionPersisted(b, true)));

		foreach (var persistedBeast in allBeasts)
		{
			SetPersistedBeastInitialState(persistedBeast);
		}
	}

	/// <summary>
	/// Indexes stored records by uid for each form and adds whichever form is missing. Two stored
	/// records with the same uid and form make Dictionary.Add throw.
	/// </summary>
	private void PrefillMissingBeasts()
	{
		var possibleBeasts = GameManager.instance.beastModel.possibleBeasts;
		if (possibleBeasts != null)
		{
			Dictionary<string, BeastDefinitionPersisted> normalDict = new Dictionary<string, BeastDefinitionPersisted>();
			Dictionary<string, BeastDefinitionPersisted> fabulousDict = new Dictionary<string, BeastDefinitionPersisted>();

			foreach (var persistedBeast in allBeasts)
			{
				if (persistedBeast.isFabulous)
				{
					fabulousDict.Add(persistedBeast.uid, persistedBeast);
				}
				else
				{
					normalDict.Add(persistedBeast.uid, persistedBeast);
				}
			}

			foreach (var beast in possibleBeasts)
			{
				if (!fabulousDict.ContainsKey(beast.uid))
				{
					var fab = new BeastDefinitionPersisted(beast, true);
					allBeasts.Add(fab);
					SetPersistedBeastInitialState(fab);
				}
				if (!normalDict.ContainsKey(beast.uid))
				{
					var fab = new BeastDefinitionPersisted(beast, false);
					allBeasts.Add(fab);
					SetPersistedBeastInitialState(fab);
				}
			}
		}
	}

	/// <summary>
	/// Only native normal beasts needing no addon, or whose first required piece is YogsLand, start
	/// as Found and preFound; the rest keep NotFound from the constructor.
	/// </summary>
	private void SetPersistedBeastInitialState(BeastDefinitionPersisted b)
	{
		if (b.beastDefinition.native && !b.isFabulous) 
		{
			if (b.beastDefinition.requiredAddonPieces.Count == 0 || b.beastDefinition.requiredAddonPieces[0] == PieceManager.Piece.YogsLand)
			{
				b.state = BeastState.Found;
				b.preFound = true;
			}
		}
	}
}
