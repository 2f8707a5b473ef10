/*
 * Keeps the list of every beast in play and turns game actions into new or changed Beast objects:
 * placing a piece, crossing, migrating, resurrecting, miracles, element effects, cascades and
 * jealousy. Every creation goes through NewBeast, which adds the beast to `beasts`, asks the UI
 * world for its UIBeast and relays the beast's own events into this model's events. The caller
 * then queues a showable event on the UI manager and calls CheckNewBeast. Other components can
 * change numbers in place through the ref-parameter events for element value, damage and
 * overriding element. Removal goes through RemoveBeast, and Reset empties the list whenever
 * GameManager raises onResetGame while this component is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BeastModel : MonoBehaviour
{
	/// <summary>
	/// Air, Land and Sea are also competitive player regions: beast elements are compared directly
	/// with CompetitivePlayer.region throughout.
	/// </summary>
	public enum Element
	{
		Air,
		Land,
		Sea
	}

	/// <summary>
	/// Adds Fire to the three elements. Conversions with AsElement are only applied after Fire has
	/// been ruled out or replaced by an overriding element in ApplySingleElementEffect.
	/// </summary>
	public enum ElementEffect
	{
		Air,
		Land,
		Sea,
		Fire
	}

	public delegate void OnBeastIncrease(Beast beast, int increase);

	public delegate void OnBeastExtinction(Beast beast);

	public delegate void OnBeastResurrection(Beast beast, UIBeast uiBeast);

	public delegate void OnBeastBecomeFab(Beast beast, UIBeast uiBeast);

	public delegate void OnBeastBecomeNonFab(Beast beast, UIBeast uiBeast);

	public delegate void OnBeastCreatedFromMigrate(Beast beast, UIBeast uiBeast);

	public delegate void OnBeastCreatedFromResurrect(Beast beast, UIBeast uiBeast, Beast fromBeast);

	public delegate void OnCheckNewBeast(Beast beast, UIBeast uiBeast);

	public delegate void OnDebugBeastRemoved(Beast beast);

	/// <summary>
	/// Handlers change the value in place through ref; with several handlers attached, each one
	/// receives the value the previous one left.
	/// </summary>
	public delegate void OnGetElementEffectValue(ElementEffect elementEffect, ref int value);

	public delegate void OnGetModifiedBeastDamage(Beast targetBeast, ref int value);

	public delegate void OnAreElementsOverriden(ref Element? element);

	public delegate void OnSelectableBeastsChanged();

	public const int BECOME_FAB_AT_POP = 20;

	public List<string> airPrefixes;

	public List<string> landPrefixes;

	public List<string> seaPrefixes;

	/// <summary>
	/// Holds extinct beasts as well as living ones; extinction is a flag on the beast, so most
	/// queries filter on b.extinct and on immune cocoons themselves.
	/// </summary>
	public List<Beast> beasts;

	private IEnumerable<BeastDefinition> _possibleBeasts;

	/// <summary>
	/// Added to the population of a migrated beast only in cooperative games (GetMigratedBeast).
	/// </summary>
	public int coopMigratedBeastBonus = 5;

	public int evolutionBonus = 5;

	/// <summary>
	/// Passed as the cascade modifier by ApplyDevolutionCascades; competitiveEvolutionRegionBonus
	/// plays the same role for ApplyEvolutionCascades.
	/// </summary>
	public int competitiveDevolutionRegionPenalty = 2;

	public int competitiveEvolutionRegionBonus = 2;

	/// <summary>
	/// Base value of an Air, Land or Sea effect; fireAffectsOneElementIncrease is the base for
	/// Fire. onGetElementEffectValue handlers may change either one before it is applied.
	/// </summary>
	public int elementIncrease = 2;

	public int fireAffectsOneElementIncrease = 10;

	/// <summary>
	/// The inspector menu item calls the parameterless private DebugAddBeast, which places this
	/// piece for the current player.
	/// </summary>
	[ContextMenuItem("Add Beast", "DebugAddBeast")]
	public PieceManager.Piece debugAddBeast;

	/// <summary>
	/// Returns null for an unset or empty catalogue. Callers such as GetBeastDefinitionFromPiece
	/// and GetMigratedBeast enumerate the result directly, so they depend on a non-empty catalogue
	/// having been assigned.
	/// </summary>
	public IEnumerable<BeastDefinition> possibleBeasts
	{
		get
		{
			if (_possibleBeasts != null && _possibleBeasts.Any())
			{
				return _possibleBeasts;
			}
			return null;
		}
		set
		{
			_possibleBeasts = value;
		}
	}

	public event OnCheckNewBeast onCheckNewBeast;

	public event OnBeastBecomeFab onBeastBecomeFab;

	public event OnBeastBecomeNonFab onBeastBecomeNonFab;

	public event OnBeastIncrease onBeastIncrease;

	public event OnBeastExtinction onBeastExtinction;

	public event OnBeastResurrection onBeastResurrection;

	public event OnBeastCreatedFromMigrate onBeastCreatedFromMigrate;

	public event OnBeastCreatedFromResurrect onBeastCreatedFromResurrect;

	public event OnDebugBeastRemoved onDebugBeastRemoved;

	public event OnGetElementEffectValue onGetElementEffectValue;

	public event OnGetModifiedBeastDamage onGetModifiedBeastDamage;

	public event OnAreElementsOverriden onAreElementsOverriden;

	public event OnSelectableBeastsChanged onSelectableBeastsChanged;

	/// <summary>
	/// Compares against the highest pop in `beasts`, extinct beasts included, so ties all count:
	/// with pops 12, 20 and 20, IsMostFab(20) is true for both. LINQ Max throws on an empty list.
	/// </summary>
	public bool IsMostFab(int pop)
	{
		int maxPop = beasts.Max((Beast b) => b.pop);
		return pop == maxPop;
	}

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable keeps one Reset handler per enabled period,
	/// so the list is cleared only while this component is active.
	/// </summary>
	private void OnEnable()
	{
		GameManager.instance.onResetGame += Reset;
	}

	private void OnDisable()
	{
		GameManager.instance.onResetGame -= Reset;
	}

	/// <summary>
	/// In competitive mode a beast whose element matches no player's region is only logged; it is
	/// still added. The increase handler forwards just the beast and the amount. The fab, non-fab
	/// and resurrection handlers must be attached after the UIBeast exists, because their closures
	/// capture it.
	/// </summary>
	private UIBeast NewBeast(Beast newBeast)
	{
		if (GameManager.instance.competitive && GameManager.instance.playerManager.players.All((CompetitivePlayer p) => p.region != newBeast.element))
		{
			Logging.LogError("beast going to region that doesn't exist");
		}
		newBeast.onIncreaseDueToElement += delegate(CompetitivePlayer maybeCompetitivePlayer, int increase, ElementEffect element, int position, Beast beast, ElementEffect overriddenElement, int overriddenElementEffectValue)
		{
			if (this.onBeastIncrease != null)
			{
				this.onBeastIncrease(newBeast, increase);
			}
		};
		beasts.Add(newBeast);
		UIBeast uiBeast = GameManager.instance.uiManager.uiWorld.AddBeast(newBeast);
		newBeast.onBecomeFab += delegate
		{
			if (this.onBeastBecomeFab != null)
			{
				this.onBeastBecomeFab(newBeast, uiBeast);
			}
		};
		newBeast.onBecomeNonFab += delegate
		{
			if (this.onBeastBecomeNonFab != null)
			{
				this.onBeastBecomeNonFab(newBeast, uiBeast);
			}
		};
		newBeast.onResurrection += delegate
		{
			if (this.onBeastResurrection != null)
			{
				this.onBeastResurrection(newBeast, uiBeast);
			}
		};
		return uiBeast;
	}

	/// <summary>
	/// Chooses the definition in three steps: the base definition for the piece, then a random
	/// possible spawn (cooperative only), then, in competitive mode, the same-origin definition for
	/// the beneficiary's region. Example: a Land piece played for a Sea player becomes the
	/// non-cross Sea definition whose fromMigrate is that Land definition.
	/// </summary>
	public void AddBeastFromPiece(PieceManager.Piece piece, CompetitivePlayer beneficiaryPlayer)
	{
		BeastDefinition beastDefinitionFromPiece = GetBeastDefinitionFromPiece(piece);
		BeastDefinition definitionToSpawn = (beastDefinitionFromPiece != null) ? PickPossibleSpawn(beastDefinitionFromPiece) : null;
		BeastDefinition currentDefintionToSpawn = definitionToSpawn;
		// startPop is read before the competitive switch, so a beast respawned into another region
		// keeps the starting population of the definition chosen first.
		int startPop = (definitionToSpawn != null) ? definitionToSpawn.startPop : 0;
		if (GameManager.instance.competitive && definitionToSpawn != null)
		{
			if (definitionToSpawn.isFromMigrate)
			{
				definitionToSpawn = definitionToSpawn.fromMigrate;
				currentDefintionToSpawn = definitionToSpawn;
			}
			if (definitionToSpawn.element != beneficiaryPlayer.region)
			{
				currentDefintionToSpawn = possibleBeasts.FirstOrDefault((BeastDefinition b) => b.fromCross1 == null && b.fromCross2 == null && b.fromMigrate == definitionToSpawn && b.element == beneficiaryPlayer.region);
			}
		}
		// No matching definition ends the action with a CantUseBlock event, and no beast is
		// created.
		if (currentDefintionToSpawn == null)
		{
			Logging.LogError("can't find beast matching piece ", piece.ToString());
			GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent
			{
				type = LegacyShowableEvent.Type.CantUseBlock,
				text = "Can't find beast matching piece " + piece
			});
			return;
		}
		Beast newBeast = new Beast(currentDefintionToSpawn, BeastIdentity.Default, startPop);
		UIBeast newUIBeast = NewBeast(newBeast);
		// Three pieces get their own showable event in competitive mode, and two of them also
		// start a minigame overlay anchored at the new UIBeast's position. Every other case uses
		// the generic add event. CheckNewBeast runs last, after the event is queued.
		if (GameManager.instance.competitive && piece == PieceManager.Piece.Hotbelly)
		{
			GameManager.instance.uiManager.AddShowableEvent(new SuccessAddHotbellyShowableEvent(newUIBeast, newBeast.Clone()));
		}
		else if (GameManager.instance.competitive && piece == PieceManager.Piece.FancyPrance)
		{
			FancyPranceManager fancyPranceManager = GameManager.instance.fancyPranceManager;
			GameManager.instance.uiManager.AddShowableEvent(new SuccessAddFancyPranceShowableEvent(fancyPranceManager, newUIBeast, newBeast.Clone()));
			fancyPranceManager.CreateFancyPranceTrail(newUIBeast.transform);
			UIFancyPranceMinigame fancyPranceMinigame = fancyPranceManager.CreateFancyPranceMinigame(GameManager.instance.uiManager.uiWorld.competitive.overlayParent);
			fancyPranceMinigame.Init(fancyPranceManager, newUIBeast, newUIBeast.transform.position);
		}
		else if (GameManager.instance.competitive && piece == PieceManager.Piece.MobyBrick)
		{
			MobyBrickManager mobyBrickManager = GameManager.instance.mobyBrickManager;
			GameManager.instance.uiManager.AddShowableEvent(new SuccessAddMobyBrickShowableEvent(mobyBrickManager, newUIBeast, newBeast.Clone()));
			UIMobyBrickMinigame mobyBrickMinigame = mobyBrickManager.CreateMobyBrickMinigame(GameManager.instance.uiManager.uiWorld.competitive.overlayParent);
			mobyBrickMinigame.Init(mobyBrickManager, newUIBeast, newUIBeast.transform.position);
			mobyBrickManager.CreateMobyBrickTablet(GameManager.instance.uiManager.worldCamera.transform);
		}
		else
		{
			GameManager.instance.uiManager.AddShowableEvent(new SuccessAddBeastShowableEvent(newUIBeast, newBeast.Clone()));
		}
		CheckNewBeast(newBeast, newUIBeast);
	}

	/// <summary>
	/// Uses the beast's existing pop and shows the UIBeast immediately with SetPop instead of
	/// queuing a showable event.
	/// </summary>
	public void DebugAddBeast(Beast beast)
	{
		UIBeast newUIBeast = NewBeast(beast);
		CheckNewBeast(beast, newUIBeast);
		newUIBeast.Show();
		newUIBeast.SetPop(beast.pop, false, false, false);
	}

	public void DebugRemoveBeast(Beast beast)
	{
		RemoveBeast(beast);
		if (this.onDebugBeastRemoved != null)
		{
			this.onDebugBeastRemoved(beast);
		}
	}

	/// <summary>
	/// The new beast keeps the source's identity but starts at its definition's startPop.
	/// onBeastCreatedFromResurrect fires while both beasts are still in `beasts`. RemoveBeast then
	/// breaks the source's selections before the resurrection event is queued.
	/// </summary>
	public void AddBeastFromResurrection(Beast resurrectionSource, BeastDefinition beastDefinition)
	{
		Beast newBeast = new Beast(beastDefinition, resurrectionSource.identity, beastDefinition.startPop);
		UIBeast newUIBeast = NewBeast(newBeast);
		if (this.onBeastCreatedFromResurrect != null)
		{
			this.onBeastCreatedFromResurrect(newBeast, newUIBeast, resurrectionSource);
		}
		RemoveBeast(resurrectionSource);
		GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent
		{
			type = LegacyShowableEvent.Type.ResurrectBeast,
			uiBeast = newUIBeast,
			beast = newBeast.Clone(),
			resurrectionFromUIBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(resurrectionSource)
		});
		CheckNewBeast(newBeast, newUIBeast);
	}

	/// <summary>
	/// Always gives the Omnibeast identity. The showable event type depends on the game mode, and
	/// the model beast is returned to the caller.
	/// </summary>
	public Beast AddBeastFromOmnibeast(BeastDefinition beastDefinition, int startPop)
	{
		Beast beast = new Beast(beastDefinition, BeastIdentity.Omnibeast, startPop);
		UIBeast newUIBeast = NewBeast(beast);
		BaseShowableEvent showableEvent = null;
		if (GameManager.instance.competitive)
		{
			showableEvent = new SuccessAddCompetitiveOmnibeastShowableEvent(newUIBeast, beast.Clone());
		}
		else
		{
			showableEvent = new SuccessAddCooperativeOmnibeastShowableEvent(newUIBeast, beast.Clone());
		}
		GameManager.instance.uiManager.AddShowableEvent(showableEvent);
		CheckNewBeast(beast, newUIBeast);
		return beast;
	}

	/// <summary>
	/// Only a base definition qualifies: no cross parents, no migrate parent and not a ghost.
	/// Returns null when the piece has none.
	/// </summary>
	public BeastDefinition GetBeastDefinitionFromPiece(PieceManager.Piece piece)
	{
		return possibleBeasts.FirstOrDefault((BeastDefinition b) => b.piece == piece && b.fromCross1 == null && b.fromCross2 == null && b.fromMigrate == null && !b.isAGhost);
	}

	[ContextMenu("Omnibeast")]
	public void Omnibeast(CompetitivePlayer beneficiaryPlayer)
	{
		GameManager.instance.omnibeastManager.AddOmnibeast(beneficiaryPlayer);
	}

	[ContextMenu("Cross")]
	public void Cross(CompetitivePlayer beneficiaryPlayer, Beast maybeTargetBeast)
	{
		if (maybeTargetBeast != null && IsBeastSelectable(maybeTargetBeast))
		{
			Beast targetBeast = maybeTargetBeast;
			IList<CrossDefinition> possibleCrosses = GetPossibleCrosses(targetBeast, GameManager.instance.competitive);
			if (GameManager.instance.competitive)
			{
				possibleCrosses = possibleCrosses.Where((CrossDefinition cd) => cd.beastDefintion.element == beneficiaryPlayer.region).ToList();
			}
			if (possibleCrosses.Any())
			{
				// The new beast starts at the sum of both parents' pops, and the parents are left
				// unchanged. Example: parents at 8 and 5 give a hybrid at 13. The result is Cursed
				// if either parent is cursed.
				CrossDefinition crossDefinition = possibleCrosses.PickRandom();
				int pop1 = crossDefinition.fromCross1.pop;
				int pop2 = crossDefinition.fromCross2.pop;
				bool cursed1 = crossDefinition.fromCross1.identity.cursed;
				bool cursed2 = crossDefinition.fromCross2.identity.cursed;
				BeastIdentity identity = null;
				identity = ((!cursed1 && !cursed2) ? BeastIdentity.Default : BeastIdentity.Cursed);
				Beast beast = new Beast(crossDefinition.beastDefintion, identity, pop1 + pop2)
				{
					fromCross1 = crossDefinition.fromCross1,
					fromCross2 = crossDefinition.fromCross2
				};
				AddBeastFromCross(beast, pop1, pop2, false);
			}
			else
			{
				CrossFailure();
			}
		}
		else
		{
			CrossFailure();
		}
	}

	/// <summary>
	/// Differs from Cross: each parent gives up half its pop, rounded up, and the result is always
	/// Cursed. Example: parents at 7 and 4 lose ceil(3.5)=4 and 2, and the new beast starts at 6.
	/// </summary>
	public void CursedCross(CompetitivePlayer beneficiaryPlayer, Beast maybeTargetBeast)
	{
		if (maybeTargetBeast != null && IsBeastSelectable(maybeTargetBeast))
		{
			Beast targetBeast = maybeTargetBeast;
			IList<CrossDefinition> possibleCrosses = GetPossibleCrosses(targetBeast, GameManager.instance.competitive);
			if (GameManager.instance.competitive)
			{
				possibleCrosses = possibleCrosses.Where((CrossDefinition cd) => cd.beastDefintion.element == beneficiaryPlayer.region).ToList();
			}
			if (possibleCrosses.Any())
			{
				CrossDefinition crossDefinition = possibleCrosses.PickRandom();
				Beast fromCross1 = crossDefinition.fromCross1;
				Beast fromCross2 = crossDefinition.fromCross2;
				int popFromBeast1 = Mathf.CeilToInt((float)fromCross1.pop * 0.5f);
				int popFromBeast2 = Mathf.CeilToInt((float)fromCross2.pop * 0.5f);
				fromCross1.Decrease(popFromBeast1);
				fromCross2.Decrease(popFromBeast2);
				Beast beast = new Beast(crossDefinition.beastDefintion, BeastIdentity.Cursed, popFromBeast1 + popFromBeast2)
				{
					fromCross1 = crossDefinition.fromCross1,
					fromCross2 = crossDefinition.fromCross2
				};
				AddBeastFromCross(beast, popFromBeast1, popFromBeast2, true);
			}
			else
			{
				CrossFailure();
			}
		}
		else
		{
			CrossFailure();
		}
	}

	/// <summary>
	/// Moves every uncocooned beast, extinct ones included, to a region chosen from the players'
	/// regions. It then pairs each new beast with a same-element source UIBeast so that selections
	/// and visuals carry over. At least one player is required for the modulo below.
	/// </summary>
	public void MiracleRedistribution()
	{
		List<Beast> migratingBeasts = beasts.Where((Beast b) => !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(b)).Shuffle().ToList();
		if (migratingBeasts.Count == 0)
		{
			GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent
			{
				type = LegacyShowableEvent.Type.CantUseBlock,
				text = Localizer.Value("game.nobeastsforredistribution")
			});
			return;
		}
		List<UIBeast> sourceUIBeasts = migratingBeasts.Select((Beast b) => GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(b)).ToList();
		List<Element> destinationElements = new List<Element>();
		List<CompetitivePlayer> players = GameManager.instance.playerManager.players;
		int playerOffset = UnityEngine.Random.Range(0, players.Count);
		// Regions are dealt round-robin from a random starting player, so counts per region differ
		// by at most one. Example: three players, five beasts and offset 1 give players 1, 2, 0,
		// 1, 2. The list is then shuffled.
		for (int i = 0; i < migratingBeasts.Count; i++)
		{
			destinationElements.Add(players[(i + playerOffset) % players.Count].region);
		}
		destinationElements = destinationElements.Shuffle();
		List<Beast> migratedBeasts = new List<Beast>();
		List<UIBeast> destinationUIBeasts = new List<UIBeast>();
		List<UIBeast> replacedUIBeasts = new List<UIBeast>();
		for (int j = 0; j < migratingBeasts.Count; j++)
		{
			Beast beastToMigrate = migratingBeasts[j];
			Element newElement = destinationElements[j];
			// A single destination is requested, so First yields exactly one migrated beast.
			Beast migratedBeast = GetMigrations(beastToMigrate, new List<Element>
			{
				newElement
			}).First();
			UIBeast destinationUIBeast = NewBeast(migratedBeast);
			if (this.onBeastCreatedFromMigrate != null)
			{
				this.onBeastCreatedFromMigrate(migratedBeast, destinationUIBeast);
			}
			// The source is removed without RemoveBeast; its selections are handled below, either
			// replaced or broken.
			beasts.Remove(beastToMigrate);
			migratedBeasts.Add(migratedBeast);
			destinationUIBeasts.Add(destinationUIBeast);
			// The null placeholder keeps replacedUIBeasts index-aligned with migratedBeasts and
			// destinationUIBeasts.
			replacedUIBeasts.Add(null);
		}
		// In random order, each migrated beast claims a random unclaimed source UIBeast whose
		// beast shares its new element. Each source can be claimed once at most, and a null pick
		// leaves the placeholder in place.
		List<UIBeast> availableUIBeasts = new List<UIBeast>(sourceUIBeasts);
		foreach (Beast destinationBeast in migratedBeasts.Shuffle().ToList())
		{
			// IndexOf finds the right slot because every migrated beast is a distinct new
			// instance.
			int index = migratedBeasts.IndexOf(destinationBeast);
			UIBeast replacedUIBeast = (from uib in availableUIBeasts
				where uib.beast.element == destinationBeast.element
				select uib).PickRandom();
			if (replacedUIBeast != null)
			{
				availableUIBeasts.Remove(replacedUIBeast);
				replacedUIBeasts[index] = replacedUIBeast;
			}
		}
		IEnumerable<UIBeast> actuallyReplacedUIBeasts = from uib in replacedUIBeasts
			where uib != null
			select uib;
		// Maps each claimed source back to the destination at the same index. IndexOf is
		// unambiguous because a source is claimed at most once.
		IEnumerable<UIBeast> replacingUIBeasts = actuallyReplacedUIBeasts.Select((UIBeast uib) => destinationUIBeasts[replacedUIBeasts.IndexOf(uib)]);
		List<Beast> replacedBeasts = (from uib in actuallyReplacedUIBeasts
			select uib.beast).ToList();
		List<Beast> replacingBeasts = (from uib in replacingUIBeasts
			select uib.beast).ToList();
		ReplaceBeastSelections(replacedBeasts, replacingBeasts);
		// Sources whose slot was not taken lose their selections. The test checks each source
		// against the beasts whose slots were taken.
		for (int k = 0; k < migratingBeasts.Count; k++)
		{
			if (!replacedBeasts.Contains(migratingBeasts[k]))
			{
				BreakBeastSelections(migratingBeasts[k]);
			}
		}
		GameManager.instance.uiManager.AddShowableEvent(new ApplyMiracleRedistributionShowableEvent((from b in migratingBeasts
			select b.Clone()).ToList(), sourceUIBeasts, (from b in migratedBeasts
			select b.Clone()).ToList(), destinationUIBeasts, replacedUIBeasts));
		// CheckNewBeast runs only after the whole redistribution has been queued, in the same
		// order as destinationUIBeasts.
		for (int l = 0; l < migratedBeasts.Count; l++)
		{
			CheckNewBeast(migratedBeasts[l], destinationUIBeasts[l]);
		}
	}

	/// <summary>
	/// Brings back the same Beast instances through ResurrectAtPop, unlike
	/// AddBeastFromResurrection, which replaces the beast with a new one.
	/// </summary>
	public void MiracleResurrection()
	{
		List<Beast> extinctBeasts = beasts.Where((Beast b) => b.extinct && !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(b)).ToList();
		if (extinctBeasts.Count == 0)
		{
			GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent
			{
				type = LegacyShowableEvent.Type.CantUseBlock,
				text = Localizer.Value("game.nobeastsforresurrection")
			});
			return;
		}
		foreach (Beast beast in extinctBeasts)
		{
			int resurrectPop = 0;
			// The pop comes from the definition's origin. A cross uses the sum of its parents'
			// startPop (for example 6 + 4 = 10), a migrated form uses the startPop of the
			// definition it migrated from, and anything else uses its own.
			resurrectPop = ((!beast.definition.isFromCross) ? ((!beast.definition.isFromMigrate) ? beast.definition.startPop : beast.definition.fromMigrate.startPop) : (beast.definition.fromCross1.startPop + beast.definition.fromCross2.startPop));
			beast.ResurrectAtPop(resurrectPop);
		}
		List<UIBeast> uiBeasts = (from b in extinctBeasts
			select GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(b)).ToList();
		GameManager.instance.uiManager.AddShowableEvent(new ApplyMiracleResurrectionShowableEvent(uiBeasts, (from b in extinctBeasts
			select b.Clone()).ToList()));
	}

	public void CheckNewBeast(Beast beast, UIBeast uiBeast)
	{
		if (this.onCheckNewBeast != null)
		{
			this.onCheckNewBeast(beast, uiBeast);
		}
	}

	/// <summary>
	/// Flattens the target and each other selectable beast into their root contributions. When both
	/// share a root, the cross yields that root definition itself. Otherwise it yields every
	/// catalogue definition crossed from the two roots, in either order. The element test uses the
	/// target's element. Example: target rooted in A, partner rooted in B, and a Land definition
	/// crossed from B and A give one cross when the target is Land.
	/// </summary>
	private IList<CrossDefinition> GetPossibleCrosses(Beast beast1, bool ignoreElementMatch)
	{
		List<Beast> selectableBeasts = GetSelectableBeasts();
		if (!selectableBeasts.Any())
		{
			return new List<CrossDefinition>();
		}
		List<CrossDefinition> crosses = new List<CrossDefinition>();
		List<BeastDefinition> beast1Ancestors = FindCrossContributions(beast1);
		foreach (BeastDefinition beast1Ancestor in beast1Ancestors)
		{
			foreach (Beast beast2 in selectableBeasts)
			{
				// Reference comparison, so the target is skipped even though it is also in the
				// selectable list.
				if (beast1 == beast2)
				{
					continue;
				}
				List<BeastDefinition> beast2Ancestors = FindCrossContributions(beast2);
				foreach (BeastDefinition beast2Ancestor in beast2Ancestors)
				{
					if (beast1Ancestor == beast2Ancestor && (beast1Ancestor.element == beast1.element || ignoreElementMatch))
					{
						CrossDefinition sameAncestorCross = new CrossDefinition(beast1Ancestor, beast1, beast2);
						crosses.Add(sameAncestorCross);
						// A shared-root match skips the hybrid search for that pair of roots.
						continue;
					}
					foreach (BeastDefinition hybridDefinition in from pb in possibleBeasts
						where (pb.fromCross1 == beast1Ancestor && pb.fromCross2 == beast2Ancestor || pb.fromCross1 == beast2Ancestor && pb.fromCross2 == beast1Ancestor) && (pb.element == beast1.element || ignoreElementMatch)
						select pb)
					{
						CrossDefinition hybridCross = new CrossDefinition(hybridDefinition, beast1, beast2);
						crosses.Add(hybridCross);
					}
				}
			}
		}
		// Keeps one cross per resulting definition, so a definition reachable through several
		// partners is no likelier to be picked at random.
		crosses = crosses.DistinctBy((CrossDefinition cd) => cd.beastDefintion).ToList();
		return crosses;
	}

	/// <summary>
	/// The parents stay in `beasts`. Their UIBeasts are looked up so the event can show both
	/// sources and the amounts each contributed.
	/// </summary>
	private void AddBeastFromCross(Beast newBeast, int popFromBeast1, int popFromBeast2, bool cursed)
	{
		UIBeast newUIBeast = NewBeast(newBeast);
		if (newUIBeast == null)
		{
			Logging.LogError("NewBeast failed");
		}
		SuccessCrossShowableEvent showableEvent = new SuccessCrossShowableEvent(newBeast.Clone(), newUIBeast, newBeast.fromCross1.Clone(), newBeast.fromCross2.Clone(), GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(newBeast.fromCross1), GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(newBeast.fromCross2), popFromBeast1, popFromBeast2, cursed);
		GameManager.instance.uiManager.AddShowableEvent(showableEvent);
		CheckNewBeast(newBeast, newUIBeast);
	}

	private void CrossFailure()
	{
		GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent
		{
			type = LegacyShowableEvent.Type.CantUseBlock,
			text = Localizer.Value("game.crossfailed")
		});
	}

	public static List<BeastDefinition> FindAncestors(Beast childBeast)
	{
		return FindAncestors(childBeast.definition);
	}

	/// <summary>
	/// Recurses to definitions with no cross or migrate parent and keeps duplicates. Example: a
	/// cross of A with a form that migrated from A returns [A, A]. A root definition returns a list
	/// containing only itself.
	/// </summary>
	public static List<BeastDefinition> FindAncestors(BeastDefinition childBeast)
	{
		List<BeastDefinition> ancestors = new List<BeastDefinition>();
		if (childBeast.fromCross1 == null && childBeast.fromCross2 == null && childBeast.fromMigrate == null)
		{
			ancestors.Add(childBeast);
		}
		else
		{
			if (childBeast.fromCross1 != null)
			{
				ancestors.AddRange(FindAncestors(childBeast.fromCross1));
			}
			if (childBeast.fromCross2 != null)
			{
				ancestors.AddRange(FindAncestors(childBeast.fromCross2));
			}
			if (childBeast.fromMigrate != null)
			{
				ancestors.AddRange(FindAncestors(childBeast.fromMigrate));
			}
		}
		return ancestors;
	}

	[ContextMenu("Migrate")]
	public void Migrate(CompetitivePlayer beneficiaryPlayer, Beast maybeTargetBeast)
	{
		Beast beast = null;
		if (maybeTargetBeast != null && IsBeastSelectable(maybeTargetBeast))
		{
			Beast beastToMigrate = maybeTargetBeast;
			List<Element> possibleMigrateDestinations = GetPossibleMigrateDestinations(beastToMigrate, beneficiaryPlayer);
			beast = GetMigrations(beastToMigrate, possibleMigrateDestinations).PickRandom();
		}
		if (beast != null)
		{
			UIBeast newUIBeast = AddMigratedBeastAndRemoveSourceBeast(beast);
			GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent
			{
				type = LegacyShowableEvent.Type.SuccessMigrate,
				uiBeast = newUIBeast,
				beast = beast.Clone(),
				sourceUIBeast1 = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast.fromMigrate),
				sourceBeast1 = beast.fromMigrate.Clone()
			});
			CheckNewBeast(beast, newUIBeast);
		}
		else
		{
			Logging.LogInfo("Not migrating as nothing can be migrated");
			GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent
			{
				type = LegacyShowableEvent.Type.CantUseBlock,
				text = Localizer.Value("game.migratefailed.noBeasts")
			});
		}
	}

	/// <summary>
	/// Cooperative games allow the two other elements. In competitive mode a beast outside the
	/// beneficiary's region can only move there. A beast already inside it is sent to every other
	/// player's region. Example: Land beast, Land player, players Air/Land/Sea gives [Air, Sea].
	/// Competitive mode needs a beneficiary, because .Value throws on null.
	/// </summary>
	private List<Element> GetPossibleMigrateDestinations(Beast beast, CompetitivePlayer maybeBeneficiaryPlayer)
	{
		Element? beneficiaryRegion = maybeBeneficiaryPlayer?.region;
		List<Element> result = new List<Element>
		{
			Element.Air,
			Element.Land,
			Element.Sea
		}.Except((IEnumerable<Element>)new List<Element>
		{
			beast.element
		}).ToList();
		if (GameManager.instance.competitive)
		{
			Element beneficiaryElement = beneficiaryRegion.Value;
			if (beneficiaryElement != beast.element)
			{
				result = new List<Element>
				{
					beneficiaryElement
				};
			}
			else
			{
				result = new List<Element>();
				foreach (CompetitivePlayer player in GameManager.instance.playerManager.players)
				{
					if (player.region != beneficiaryElement)
					{
						result.Add(player.region);
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Lazy: every enumeration calls GetMigratedBeast again and creates new Beast objects. Callers
	/// therefore take a single item (PickRandom or First) rather than enumerating twice.
	/// </summary>
	private IEnumerable<Beast> GetMigrations(Beast beastToMigrate, List<Element> elements)
	{
		return from e in elements
			select GetMigratedBeast(beastToMigrate, e);
	}

	/// <summary>
	/// Returns null when the beast already sits in its definition's element. Otherwise it creates
	/// the definition that matches its current element. Selections are swapped to the new beast
	/// before the source is removed, because RemoveBeast would otherwise break them.
	/// </summary>
	public UIBeast MaybeTransformToNativeBeast(UIBeast uiBeast)
	{
		Beast beast = uiBeast.beast;
		Element element = beast.element;
		if (element == beast.definition.element)
		{
			return null;
		}
		Beast migratedBeast = GetMigratedBeast(beast, element);
		SwapBeastSelections(beast, migratedBeast);
		UIBeast result = AddMigratedBeastAndRemoveSourceBeast(migratedBeast);
		return result;
	}

	/// <summary>
	/// Uses the same swap-then-replace order as MaybeTransformToNativeBeast, staying in the beast's
	/// current element.
	/// </summary>
	public UIBeast TransformToRelatedHybridBeast(Beast beast)
	{
		Beast relatedHybridBeast = GetRelatedHybridBeast(beast, beast.element);
		SwapBeastSelections(beast, relatedHybridBeast);
		UIBeast result = AddMigratedBeastAndRemoveSourceBeast(relatedHybridBeast);
		return result;
	}

	/// <summary>
	/// Lookup order in the target element: a definition that migrated from this one, then this
	/// definition if it already belongs there, then a cross of the same two parents, then a
	/// relative of the same migrate origin or that origin itself. Returns null only for a base
	/// definition with no counterpart. Cooperative pop gains the bonus: 12 becomes 17 with the
	/// default 5.
	/// </summary>
	public Beast GetMigratedBeast(Beast beast, Element newElement)
	{
		IEnumerable<BeastDefinition> elementBeasts = from pb in possibleBeasts
			where pb.element == newElement
			select pb;
		BeastDefinition beastDefinition = elementBeasts.FirstOrDefault((BeastDefinition pb) => pb.fromMigrate == beast.definition);
		if (beastDefinition == null)
		{
			if (beast.definition.element == newElement)
			{
				beastDefinition = beast.definition;
			}
			else if (beast.definition.isFromCross)
			{
				beastDefinition = elementBeasts.FirstOrDefault((BeastDefinition pb) => pb.fromCross1 == beast.definition.fromCross1 && pb.fromCross2 == beast.definition.fromCross2 || pb.fromCross1 == beast.definition.fromCross2 && pb.fromCross2 == beast.definition.fromCross1);
			}
			else
			{
				if (!beast.definition.isFromMigrate)
				{
					return null;
				}
				beastDefinition = elementBeasts.FirstOrDefault((BeastDefinition pb) => pb.fromMigrate == beast.definition.fromMigrate || pb == beast.definition.fromMigrate);
			}
		}
		// fromMigrate points at the source Beast, not its definition.
		// AddMigratedBeastAndRemoveSourceBeast relies on it to know which beast to remove.
		return new Beast(beastDefinition, beast.identity, beast.pop + (GameManager.instance.competitive ? 0 : coopMigratedBeastBonus))
		{
			fromMigrate = beast
		};
	}

	/// <summary>
	/// Candidates are other definitions in the same element whose required add-on pieces have all
	/// been seen, and which share a cross parent with this beast's origin. A cross compares both of
	/// its parents, a migrated form compares its origin, and a base form compares itself. With no
	/// candidate it keeps its own definition. Pop carries over without a bonus.
	/// </summary>
	private Beast GetRelatedHybridBeast(Beast beast, Element element)
	{
		IEnumerable<BeastDefinition> candidates = from pb in possibleBeasts
			where pb != beast.definition && pb.element == element && pb.requiredAddonPieces.All((PieceManager.Piece p) => GameManager.instance.persistenceManager.piecesSeen.Contains(p))
			select pb;
		candidates = ((!beast.definition.isFromCross) ? ((!beast.definition.isFromMigrate) ? candidates.Where((BeastDefinition pb) => pb.fromCross1 == beast.definition || pb.fromCross2 == beast.definition) : candidates.Where((BeastDefinition pb) => pb.fromCross1 == beast.definition.fromMigrate || pb.fromCross2 == beast.definition.fromMigrate)) : candidates.Where((BeastDefinition pb) => pb.fromCross1 == beast.definition.fromCross1 || pb.fromCross2 == beast.definition.fromCross1 || pb.fromCross1 == beast.definition.fromCross2 || pb.fromCross2 == beast.definition.fromCross2));
		BeastDefinition beastDefinition = candidates.PickRandom();
		if (beastDefinition == null)
		{
			beastDefinition = beast.definition;
		}
		return new Beast(beastDefinition, beast.identity, beast.pop)
		{
			fromMigrate = beast
		};
	}

	/// <summary>
	/// Requires newBeast.fromMigrate to be set. onBeastCreatedFromMigrate listeners see both beasts
	/// in the list, and the source is removed afterwards.
	/// </summary>
	private UIBeast AddMigratedBeastAndRemoveSourceBeast(Beast newBeast)
	{
		UIBeast newUIBeast = NewBeast(newBeast);
		if (this.onBeastCreatedFromMigrate != null)
		{
			this.onBeastCreatedFromMigrate(newBeast, newUIBeast);
		}
		RemoveBeast(newBeast.fromMigrate);
		return newUIBeast;
	}

	[ContextMenu("ApplyCascades")]
	public void ApplyCascades()
	{
		if (GameManager.instance.victory)
		{
			return;
		}
		if (GameManager.instance.competitive)
		{
			CheckExtinction();
		}
		else
		{
			CheckExtinction();
			ApplyJealousy();
			CheckExtinction();
		}
		ResetCascades();
		UpdateSelectableBeasts();
	}

	/// <summary>
	/// popAfterLastCascade is the baseline that the next cascade compares against.
	/// </summary>
	public void ResetCascades()
	{
		foreach (Beast beast in beasts)
		{
			beast.popAfterLastCascade = beast.pop;
		}
	}

	public void UpdateSelectableBeasts()
	{
		if (this.onSelectableBeastsChanged != null)
		{
			this.onSelectableBeastsChanged();
		}
	}

	/// <summary>
	/// Raises onBeastExtinction for each beast whose CheckExtinction(false) returns true; extinct
	/// beasts are passed to it as well.
	/// </summary>
	public void CheckExtinction()
	{
		foreach (Beast beast in beasts)
		{
			if (beast.CheckExtinction(false) && this.onBeastExtinction != null)
			{
				this.onBeastExtinction(beast);
			}
		}
	}

	/// <summary>
	/// Same as CheckExtinction, but passes true so each beast can treat this as fireball damage.
	/// </summary>
	public void CheckExtinctionFromFireball()
	{
		foreach (Beast beast in beasts)
		{
			if (beast.CheckExtinction(true) && this.onBeastExtinction != null)
			{
				this.onBeastExtinction(beast);
			}
		}
	}

	/// <summary>
	/// A forced beneficiary from persistent card effects replaces the given player. The two effects
	/// run with positions 1 and 2, and CheckFab runs once per distinct affected beast after both.
	/// Example: effects reaching 3 and 2 beasts, one shared, count 4 toward the Moby Brick
	/// requirement, which is credited to the current player rather than the beneficiary.
	/// </summary>
	public void ApplyElementEffectPair(ElementEffect elementEffect1, ElementEffect elementEffect2, CompetitivePlayer beneficiaryPlayer, Beast maybeTargetBeast = null)
	{
		bool isForcedBeneficiary = GameManager.instance.persistentCardEffectManager.AttemptGetForcedElementBenificary() != null;
		if (isForcedBeneficiary)
		{
			beneficiaryPlayer = GameManager.instance.persistentCardEffectManager.AttemptGetForcedElementBenificary();
		}
		GameManager.instance.uiManager.AddShowableEvent(new SuccessElementShowableEvent(GameManager.instance.uiManager.uiWorld.elementIncreases, isForcedBeneficiary, beneficiaryPlayer));
		IEnumerable<Beast> first = ApplySingleElementEffect(maybeTargetBeast, beneficiaryPlayer, elementEffect1, 1);
		IEnumerable<Beast> second = ApplySingleElementEffect(maybeTargetBeast, beneficiaryPlayer, elementEffect2, 2);
		List<Beast> affectedBeasts = first.Concat(second).Distinct().ToList();
		foreach (Beast beast in affectedBeasts)
		{
			beast.CheckFab();
		}
		if (GameManager.instance.competitive && affectedBeasts.Count() >= GameManager.instance.mobyBrickManager.mobyBrickRequirementTotal)
		{
			GameManager.instance.playerManager.currentPlayer.metMobyBrickRequirement = true;
		}
	}

	/// <summary>
	/// Only runs the damage handlers, leaving the beast untouched; ApplyModifiedDamage below also
	/// subtracts the result.
	/// </summary>
	public int GetModifiedDamage(Beast beast, int originalDamage)
	{
		int damage = originalDamage;
		if (this.onGetModifiedBeastDamage != null)
		{
			this.onGetModifiedBeastDamage(beast, ref damage);
		}
		return damage;
	}

	/// <summary>
	/// Returns the modified damage that was passed to Decrease.
	/// </summary>
	public int ApplyModifiedDamage(Beast beast, int originalDamage)
	{
		int damage = originalDamage;
		if (this.onGetModifiedBeastDamage != null)
		{
			this.onGetModifiedBeastDamage(beast, ref damage);
		}
		beast.Decrease(damage);
		return damage;
	}

	public List<Beast> GetSelectableBeasts()
	{
		return (from b in beasts
			where IsBeastSelectable(b)
			select b).ToList();
	}

	/// <summary>
	/// Selectable means living and without an immune cocoon; crosses, migrations and
	/// GetSelectableBeasts all use this test.
	/// </summary>
	public bool IsBeastSelectable(Beast beast)
	{
		return !beast.extinct && !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(beast);
	}

	/// <summary>
	/// Moves selection references held by the stack manager, the bait-and-switch manager and the
	/// scan sprite from one beast to the other.
	/// </summary>
	public void SwapBeastSelections(Beast maybeBeast1, Beast maybeBeast2)
	{
		GameManager.instance.stackManager.SwapBeastSelections(maybeBeast1, maybeBeast2);
		GameManager.instance.baitAndSwitchManager.SwapBeastSelections(maybeBeast1, maybeBeast2);
		GameManager.instance.uiManager.uiWorld.scanSelectSprite.SwapBeast(maybeBeast1, maybeBeast2);
	}

	public void ReplaceBeastSelections(List<Beast> maybeBeasts1, List<Beast> maybeBeasts2)
	{
		GameManager.instance.stackManager.ReplaceBeastSelections(maybeBeasts1, maybeBeasts2);
		GameManager.instance.baitAndSwitchManager.ReplaceBeastSelections(maybeBeasts1, maybeBeasts2);
		GameManager.instance.uiManager.uiWorld.scanSelectSprite.ReplaceBeasts(maybeBeasts1, maybeBeasts2);
	}

	/// <summary>
	/// Only the stack and bait-and-switch managers are told; the scan sprite is not.
	/// </summary>
	public void BreakBeastSelections(Beast maybeBeast)
	{
		GameManager.instance.stackManager.BreakBeastSelections(maybeBeast);
		GameManager.instance.baitAndSwitchManager.BreakBeastSelections(maybeBeast);
	}

	/// <summary>
	/// Clears beasts only; the catalogue and event subscribers stay.
	/// </summary>
	public void Reset()
	{
		beasts.Clear();
	}

	private void ApplyEvolutionCascades()
	{
		ApplyCompetitiveCascades(true, competitiveEvolutionRegionBonus);
	}

	/// <summary>
	/// Extinction is checked right after devolution, because the damage can bring populations down
	/// to extinction.
	/// </summary>
	private void ApplyDevolutionCascades()
	{
		ApplyCompetitiveCascades(false, competitiveDevolutionRegionPenalty);
		CheckExtinction();
	}

	/// <summary>
	/// Sources are living, uncocooned beasts that crossed the fabulous line in the cascade's
	/// direction since the last cascade. They are grouped by region. Each round's newly flipped
	/// beasts become the next round's sources, and the loop ends when a round flips none.
	/// </summary>
	private void ApplyCompetitiveCascades(bool isIncrease, int modifier)
	{
		IEnumerable<IGrouping<Element, Beast>> groups = from b in beasts
			where !b.extinct && !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(b) && (isIncrease ? (!b.wasFabulousAfterLastCascade && b.isFabulous) : (b.wasFabulousAfterLastCascade && !b.isFabulous))
			group b by b.element;
		foreach (IGrouping<Element, Beast> group in groups)
		{
			Element region = group.Key;
			List<Beast> sourceBeasts = group.ToList();
			while (sourceBeasts.Count > 0)
			{
				sourceBeasts = ApplyCompetitiveCascadesForRegion(sourceBeasts, region, isIncrease, modifier);
			}
		}
	}

	private List<Beast> ApplyCompetitiveCascadesForRegion(IEnumerable<Beast> sourceBeasts, Element region, bool isIncrease, int modifier)
	{
		HashSet<Beast> changedBeasts = new HashSet<Beast>();
		// Lazy, so each source sees current extinction and cocoon state.
		IEnumerable<Beast> regionBeasts = from b in beasts
			where !b.extinct && !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(b) && b.element == region
			select b;
		foreach (Beast sourceBeast in sourceBeasts)
		{
			List<int> percentages = new List<int>();
			// Every other eligible beast in the region takes the modifier. Example: A has just
			// become fabulous, so B and C gain 2 each; if B crosses into fabulous, B is a source
			// in the next round and gives 2 to A and C.
			IEnumerable<Beast> affectedBeasts = regionBeasts.Where((Beast b) => b != sourceBeast);
			foreach (Beast beast in affectedBeasts)
			{
				bool wasFabulousBefore = beast.isFabulous;
				int change = modifier;
				if (isIncrease)
				{
					beast.Increase(modifier);
				}
				else
				{
					change = ApplyModifiedDamage(beast, modifier);
				}
				// Increases record the modifier. Decreases record the negated modified damage, so
				// a handler that raises 2 to 3 records -3.
				percentages.Add(isIncrease ? change : (-change));
				if ((isIncrease && !wasFabulousBefore && beast.isFabulous) || (!isIncrease && wasFabulousBefore && !beast.isFabulous))
				{
					changedBeasts.Add(beast);
				}
			}
			GameManager.instance.uiManager.AddShowableEvent(new ApplyCascadeShowableEvent((from b in affectedBeasts
				select b.Clone()).ToList(), (from b in affectedBeasts
				select GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(b)).ToList(), percentages, new List<UIBeast>
			{
				GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(sourceBeast)
			}));
		}
		return changedBeasts.ToList();
	}

	/// <summary>
	/// Needs at least two living beasts. Every beast tied for the top pop is exempt, and so is
	/// every fabulous beast; the rest lose via DecreaseDueToJealousy(1). Example: pops 15, 15, 9, 4
	/// with none fabulous exempt both 15s and reduce 9 and 4.
	/// </summary>
	private void ApplyJealousy()
	{
		IEnumerable<Beast> livingBeasts = from b in beasts
			where !b.extinct
			select b;
		if (livingBeasts.Count() < 2)
		{
			return;
		}
		Beast bestBeast = livingBeasts.MaxBy((Beast b) => b.pop);
		IEnumerable<Beast> exemptBeasts = from b in livingBeasts
			where b.pop == bestBeast.pop || b.isFabulous
			select b;
		IEnumerable<Beast> jealousBeasts = livingBeasts.Except(exemptBeasts);
		if (!jealousBeasts.Any())
		{
			return;
		}
		// ToList runs the decreases exactly once; the later queries over jealousBeasts do not call
		// DecreaseDueToJealousy.
		List<int> percentages = (from b in jealousBeasts
			select -b.DecreaseDueToJealousy(1)).ToList();
		GameManager.instance.uiManager.AddShowableEvent(new ApplyJealousyShowableEvent((from b in jealousBeasts
			select b.Clone()).ToList(), (from b in jealousBeasts
			select GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(b)).ToList(), percentages, (from b in exemptBeasts
			select GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(b)).ToList()));
	}

	/// <summary>
	/// The base value comes from the mode fields and handlers. Fire with no override hits the
	/// single target. A non-Fire effect hits its own element's beasts, passing any override so
	/// ApplyElementToWorld redirects to those. Fire with an override becomes a plain world effect
	/// on the overriding element, using the fixed 6 instead of the handler-adjusted value.
	/// </summary>
	private IEnumerable<Beast> ApplySingleElementEffect(Beast maybeTargetBeast, CompetitivePlayer beneficiaryPlayer, ElementEffect elementEffect, int position)
	{
		int value = ((elementEffect == ElementEffect.Fire) ? fireAffectsOneElementIncrease : elementIncrease);
		if (this.onGetElementEffectValue != null)
		{
			this.onGetElementEffectValue(elementEffect, ref value);
		}
		ElementEffect effectiveElementEffect = elementEffect;
		int effectiveValue = value;
		Element? overridingElement = null;
		if (this.onAreElementsOverriden != null)
		{
			this.onAreElementsOverriden(ref overridingElement);
		}
		if (overridingElement.HasValue)
		{
			if (effectiveElementEffect == ElementEffect.Fire)
			{
				effectiveValue = 6;
			}
			effectiveElementEffect = overridingElement.Value.AsElementEffect();
		}
		if (elementEffect == ElementEffect.Fire && !overridingElement.HasValue)
		{
			return ApplyFireElementToSingleBeast(maybeTargetBeast, beneficiaryPlayer, value, position, effectiveElementEffect, effectiveValue);
		}
		if (elementEffect != ElementEffect.Fire)
		{
			return ApplyElementToWorld(elementEffect.AsElement(), beneficiaryPlayer, value, position, effectiveElementEffect, effectiveValue);
		}
		return ApplyElementToWorld(effectiveElementEffect.AsElement(), beneficiaryPlayer, effectiveValue, position, effectiveElementEffect, effectiveValue);
	}

	/// <summary>
	/// Cooperative fire always increases the target. Competitive fire increases a target in the
	/// beneficiary's region and deals modified damage to any other. With no target it queues
	/// CantUseBlock and returns an empty list.
	/// </summary>
	private IEnumerable<Beast> ApplyFireElementToSingleBeast(Beast maybeFireAffected, CompetitivePlayer beneficiaryPlayer, int elementEffectValue, int position, ElementEffect overriddenElementEffect, int overriddenElementEffectValue)
	{
		List<Beast> affectedBeasts = new List<Beast>();
		if (maybeFireAffected != null)
		{
			Beast beast = maybeFireAffected;
			if (!GameManager.instance.competitive || beast.element == beneficiaryPlayer.region)
			{
				beast.IncreaseDueToElement(beneficiaryPlayer, elementEffectValue, ElementEffect.Fire, position, overriddenElementEffect, overriddenElementEffectValue);
			}
			else
			{
				elementEffectValue = GetModifiedDamage(beast, elementEffectValue);
				beast.DecreaseDueToElement(beneficiaryPlayer, elementEffectValue, ElementEffect.Fire, position, overriddenElementEffect, overriddenElementEffectValue);
			}
			affectedBeasts.Add(beast);
		}
		else
		{
			string message = Localizer.Value("game.nobeastforfireelement");
			GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent
			{
				type = LegacyShowableEvent.Type.CantUseBlock,
				text = message
			});
		}
		return affectedBeasts;
	}

	private IEnumerable<Beast> ApplyElementToWorld(Element element, CompetitivePlayer beneficiaryPlayer, int elementEffectValue, int position, ElementEffect overriddenElementEffect, int overriddenElementEffectValue)
	{
		// When an override differs from the element, the overriding element's beasts are the ones
		// affected.
		Element affectedElement = ((overriddenElementEffect == element.AsElementEffect()) ? element : overriddenElementEffect.AsElement());
		List<Beast> affectedBeasts = beasts.Where((Beast b) => b.element == affectedElement && !b.extinct && !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(b)).ToList();
		if (affectedBeasts.Any())
		{
			// Increase applies in cooperative mode, in the beneficiary's own region, or when
			// redirected by an override. Example: a competitive Sea effect for a Land player, with
			// no override, deals modified damage to each living, uncocooned Sea beast.
			if (!GameManager.instance.competitive || beneficiaryPlayer.region == element || overriddenElementEffect != element.AsElementEffect())
			{
				foreach (Beast beast in affectedBeasts)
				{
					int increase = ((overriddenElementEffect != element.AsElementEffect()) ? overriddenElementEffectValue : elementEffectValue);
					// The event reports the original element as the effect, with the override and
					// its value passed alongside.
					beast.IncreaseDueToElement(beneficiaryPlayer, increase, element.AsElementEffect(), position, overriddenElementEffect, overriddenElementEffectValue);
				}
			}
			else
			{
				foreach (Beast beast in affectedBeasts)
				{
					int damage = GetModifiedDamage(beast, elementEffectValue);
					int decrease = ((overriddenElementEffect != element.AsElementEffect()) ? overriddenElementEffectValue : damage);
					beast.DecreaseDueToElement(beneficiaryPlayer, decrease, element.AsElementEffect(), position, overriddenElementEffect, overriddenElementEffectValue);
				}
			}
		}
		else
		{
			// An empty target set queues a localized message with the element's name substituted
			// and returns the empty list.
			string key = "game.nobeastforelement";
			Dictionary<string, string> replacements = new Dictionary<string, string>
			{
				{
					"ofelementeffect",
					Localizer.Value("game.ofelementeffect." + element)
				}
			};
			string message = Localizer.Value(key, replacements);
			GameManager.instance.uiManager.AddLegacyShowableEvent(new LegacyShowableEvent
			{
				type = LegacyShowableEvent.Type.CantUseBlock,
				text = message
			});
		}
		return affectedBeasts;
	}

	/// <summary>
	/// Competitive games always use the base definition; cooperative games pick randomly among its
	/// possible spawns when there are any.
	/// </summary>
	private BeastDefinition PickPossibleSpawn(BeastDefinition beastDefinition)
	{
		if (beastDefinition.possibleSpawns.Count == 0 || GameManager.instance.competitive)
		{
			return beastDefinition;
		}
		return beastDefinition.possibleSpawns.PickRandom();
	}

	/// <summary>
	/// maybeCrossContribution, when set, lets a definition cross as if it had that definition's
	/// roots instead of its own.
	/// </summary>
	private List<BeastDefinition> FindCrossContributions(Beast beast)
	{
		BeastDefinition definition = beast.definition;
		if (definition.maybeCrossContribution == null)
		{
			return FindAncestors(definition);
		}
		return FindAncestors(definition.maybeCrossContribution);
	}

	/// <summary>
	/// Selections are broken before the beast leaves the list, so the managers never keep a removed
	/// beast selected.
	/// </summary>
	private void RemoveBeast(Beast beast)
	{
		BreakBeastSelections(beast);
		beasts.Remove(beast);
	}

	/// <summary>
	/// Parameterless context-menu target, separate from the public DebugAddBeast(Beast) overload.
	/// </summary>
	private void DebugAddBeast()
	{
		AddBeastFromPiece(debugAddBeast, GameManager.instance.playerManager.currentPlayer);
	}
}
