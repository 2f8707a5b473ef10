/*
 * Fills and animates the bestiary detail panel for one persisted beast. SetBeast sets the
 * background and type colour, then fills name, flavour, stats and ancestor slots through either a
 * found or a not-found branch. It also builds the localized type line and zeroes the text alphas
 * and panel scale. At the end of that frame, EndOfFrame starts a 0-to-1 scale tween and asks the
 * manager to set button navigation. Update maps the tween value through separate curves onto each
 * text's alpha and the panel scale. ScaleOut shrinks the panel and its active ancestor slots, then
 * calls back when the tween ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UINavigation;
using UnityEngine;
using UnityEngine.UI;

public class UIBestiaryDetail : MonoBehaviour
{
	public BeastImageStack beastStack;

	public BeastDefinitionPersisted currentBeast;

	public TextMeshProUGUI beastName;

	public TextMeshProUGUI beastType;

	public TextMeshProUGUI flavour;

	public TextMeshProUGUI ancestorsTitle;

	public TextMeshProUGUI timesPlayedTitle;

	public TextMeshProUGUI discoveryDateTitle;

	public TextMeshProUGUI highestScoreTitle;

	public TextMeshProUGUI timesPlayedStat;

	public TextMeshProUGUI discoveryDateStat;

	public TextMeshProUGUI highestScoreStat;

	public List<UIBestiaryAncestorButton> ancestorButtons;

	public List<TextMeshProUGUI> statTexts;

	public Color airColour;

	public Color landColour;

	public Color seaColour;

	public SVGImporter.SVGAsset airBG;

	public SVGImporter.SVGAsset airFabBG;

	public SVGImporter.SVGAsset landBG;

	public SVGImporter.SVGAsset landFabBG;

	public SVGImporter.SVGAsset seaBG;

	public SVGImporter.SVGAsset seaFabBG;

	public SVGImporter.SVGAsset airEmpty;

	public SVGImporter.SVGAsset landEmpty;

	public SVGImporter.SVGAsset seaEmpty;

	public SVGImporter.SVGImage bg;

	public ManualTween scaleTween;

	public Transform scaler;

	public AnimationCurve nameAlphaCurve;

	public AnimationCurve typeAlphaCurve;

	public AnimationCurve flavourAlphaCurve;

	public AnimationCurve statsAlphaCurve;

	public AnimationCurve scaleCurve;

	/// <summary>
	/// Set by SetBeast. EndOfFrame and ancestor slot Init both use it, so SetBeast must run first.
	/// </summary>
	private UIBestiaryManager bestiaryManager;

	private static string GetDateString(long dateTimeNumber)
	{
		// The stored long is decoded with DateTime.FromBinary. The month name comes from a key
		// ending in the month number, for example March gives "bestiary.detail.month3". Day and
		// year are inserted as plain numbers.
		DateTime dateTime = DateTime.FromBinary(dateTimeNumber);
		string language = "bestiary.detail.date";
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("day", dateTime.Day.ToString());
		dictionary.Add("month", Localizer.Value("bestiary.detail.month" + dateTime.Month));
		dictionary.Add("year", dateTime.Year.ToString());
		return Localizer.Value(language, dictionary);
	}

	public void SetBeast(BeastDefinitionPersisted beast, UIBestiaryManager bestiaryManager)
	{
		this.bestiaryManager = bestiaryManager;
		// The elementals button is shown only when another persisted entry has this definition,
		// the opposite fabulous flag and a state other than NotFound. For example, it appears when
		// viewing a beast's plain form after its fabulous form was found.
		GameManager.instance.uiManager.bestiary.elementalsButtonGO.SetActive(GameManager.instance.persistenceManager.allBeasts.Any((BeastDefinitionPersisted bdp) => bdp.beastDefinition == beast.beastDefinition && bdp.isFabulous != beast.isFabulous && bdp.state != PersistenceManager.BeastState.NotFound));
		if (beast != null)
		{
			SetBackground(beast);
			if (beast.state == PersistenceManager.BeastState.NotFound)
			{
				PopulateForNotFoundBeast(beast);
			}
			else
			{
				PopulateForFoundBeast(beast);
			}
			// The type line is built from three localized parts, with enum names lowercased into
			// keys. The fabulous flag picks the "elemental" segment, and its absence picks
			// "beast".
			beastType.text = Localizer.Value("beast.type", new Dictionary<string, string>
			{
				{
					"element",
					Localizer.Value("beast.type.element." + beast.beastDefinition.element.ToString().ToLowerInvariant())
				},
				{
					"crossType",
					Localizer.Value("beast.type.crossType." + (beast.isFabulous ? "elemental" : "beast") + "." + beast.beastDefinition.crossType.ToString().ToLowerInvariant())
				},
				{
					"isElemental",
					Localizer.Value("beast.type.isElemental." + (beast.isFabulous ? "elemental" : "beast"))
				}
			});
			// The tween starts at the end of the frame. The alphas and scale below are zeroed now,
			// so the panel stays hidden until then.
			StartCoroutine(EndOfFrame());
			beastName.alpha = 0f;
			beastType.alpha = 0f;
			flavour.alpha = 0f;
			scaler.localScale = new Vector3(0f, 0f, 0f);
			foreach (TextMeshProUGUI statText in statTexts)
			{
				statText.alpha = 0f;
			}
		}
		else
		{
			Logging.LogError("beast parts null");
		}
	}

	private IEnumerator EndOfFrame()
	{
		yield return new WaitForEndOfFrame();
		scaleTween.Start(1f, 0f, 1f);
		bestiaryManager.SetButtonsNavigationInDetailWindow();
	}

	public void Update()
	{
		if (scaleTween.running)
		{
			float delta = scaleTween.Update();
			beastName.alpha = nameAlphaCurve.Evaluate(delta);
			beastType.alpha = typeAlphaCurve.Evaluate(delta);
			flavour.alpha = flavourAlphaCurve.Evaluate(delta);
			foreach (TextMeshProUGUI statText in statTexts)
			{
				statText.alpha = statsAlphaCurve.Evaluate(delta);
			}
			float scale = scaleCurve.Evaluate(delta);
			scaler.localScale = new Vector3(scale, scale, scale);
			// The stack's parent is scaled to 2 divided by the tween value: 0.5 gives 4 and 1
			// gives 2. At 0 the result is infinite, so the step is skipped.
			Vector3 localScale = new Vector3(2f / delta, 2f / delta, 2f / delta);
			if (!float.IsInfinity(localScale.x) && !float.IsInfinity(localScale.y) && !float.IsInfinity(localScale.z))
			{
				beastStack.transform.parent.localScale = localScale;
			}
		}
	}

	public void ScaleOut(float duration, Action onDone)
	{
		scaleTween.Start(duration, scaler.localScale.x, 0f);
		// The handler is added after Start. It calls onDone when the tween ends and does nothing
		// if onDone is null.
		scaleTween.onTweenEndOnce += delegate
		{
			if (onDone != null)
			{
				onDone();
			}
		};
		// Only slots whose own object is active are scaled out; hidden slots are left alone.
		foreach (UIBestiaryAncestorButton ancestorButton in ancestorButtons)
		{
			if (ancestorButton.gameObject.activeSelf)
			{
				ancestorButton.ScaleOut(duration);
			}
		}
	}

	public void PlayAnim()
	{
		// The intro plays only while playIdleOnceFinished is false, as PopulateForFoundBeast sets
		// it. currentBeast, which picks the sound, is assigned only in PopulateForFoundBeast.
		if (!beastStack.playIdleOnceFinished)
		{
			beastStack.PlayAnimationThenIdle("intro");
			GameManager.instance.sfxManager.PlaySoundForBeast(currentBeast.beastDefinition);
		}
	}

	private void PopulateForNotFoundBeast(BeastDefinitionPersisted beast)
	{
		beastStack.gameObject.SetActive(value: false);
		beastName.text = Localizer.Value("beast.name.unknown");
		// Flavour text appears only in English and is blank otherwise. In English, a non-fabulous,
		// non-native beast gets a hint keyed by its uid, and a fabulous beast gets nothing. A
		// native, non-fabulous beast gets the generic unknown flavour.
		if (Localizer.instance.currentLanguage.languageName == "English")
		{
			if (!beast.isFabulous && !beast.beastDefinition.native)
			{
				flavour.text = Localizer.Value("beast.hint." + beast.beastDefinition.uid);
			}
			else if (beast.isFabulous)
			{
				flavour.text = string.Empty;
			}
			else
			{
				flavour.text = Localizer.Value("beast.flavour.unknown");
			}
		}
		else
		{
			flavour.text = string.Empty;
		}
		SetBackground(beast);
		PopulateStatsForNotFoundBeast();
		PopulateAncestorsForNotFoundBeast();
	}

	private void PopulateForFoundBeast(BeastDefinitionPersisted beast)
	{
		// This marks the beast Found in memory; nothing here saves it.
		beast.state = PersistenceManager.BeastState.Found;
		currentBeast = beast;
		beastStack.gameObject.SetActive(value: true);
		beastStack.playIdleOnceFinished = false;
		// The false flag lets PlayAnim run the intro, and the callback plays idle once the parts
		// are set.
		beastStack.SetPartsFromBeastDefinitionPersisted(beast, false, delegate
		{
			beastStack.PlayAnimation("idle");
		}, null);
		beastName.text = beast.beastName;
		if (Localizer.instance.currentLanguage.languageName == "English")
		{
			// Fabulous beasts read the key with "fabulous." inserted before the uid; other beasts
			// read "beast.flavour." followed by the uid.
			flavour.text = Localizer.Value("beast.flavour." + (beast.isFabulous ? "fabulous." : string.Empty) + beast.beastDefinition.uid);
		}
		else
		{
			flavour.text = string.Empty;
		}
		beastStack.transform.localScale = Vector3.one;
		// There is no null check, so the stack must contain a UISetScaleToFillParentRectTransform.
		beastStack.GetComponentInChildren<UISetScaleToFillParentRectTransform>().Resize();
		PopulateStatsForFoundBeast(beast);
		PopulateAncestorsForFoundBeast(beast);
	}

	private void SetBackground(BeastDefinitionPersisted beast)
	{
		bool notFound = beast.state == PersistenceManager.BeastState.NotFound;
		bool isFabulous = beast.isFabulous;
		// The element sets the type colour and background. NotFound beasts take the empty art
		// whatever their fabulous flag. An element outside the three cases leaves both unchanged.
		switch (beast.beastDefinition.element)
		{
		case BeastModel.Element.Air:
			beastType.color = airColour;
			bg.vectorGraphics = (notFound ? airEmpty : (isFabulous ? airFabBG : airBG));
			break;
		case BeastModel.Element.Land:
			beastType.color = landColour;
			bg.vectorGraphics = (notFound ? landEmpty : (isFabulous ? landFabBG : landBG));
			break;
		case BeastModel.Element.Sea:
			beastType.color = seaColour;
			bg.vectorGraphics = (notFound ? seaEmpty : (isFabulous ? seaFabBG : seaBG));
			break;
		}
	}

	private void PopulateStatsForFoundBeast(BeastDefinitionPersisted persistedBeast)
	{
		// Each stat has a fallback when not stored. Played count falls back to "0" and highest
		// score to "-". Discovery date falls back to "-" for preFound beasts and to a localized
		// default otherwise.
		if (persistedBeast.playedCountStored)
		{
			timesPlayedStat.text = persistedBeast.playedCount.ToString();
		}
		else
		{
			timesPlayedStat.text = "0";
		}
		if (persistedBeast.discoveryTimeStored)
		{
			discoveryDateStat.text = GetDateString(persistedBeast.discoveryTime);
		}
		else if (persistedBeast.preFound)
		{
			discoveryDateStat.text = "-";
		}
		else
		{
			discoveryDateStat.text = Localizer.Value("bestiary.detail.discoveryDateStatDefault");
		}
		if (persistedBeast.highestScoreStored)
		{
			highestScoreStat.text = persistedBeast.highestScore.ToString();
		}
		else
		{
			highestScoreStat.text = "-";
		}
	}

	private void PopulateStatsForNotFoundBeast()
	{
		timesPlayedStat.text = "-";
		discoveryDateStat.text = "-";
		highestScoreStat.text = "-";
	}

	private void PopulateAncestorsForFoundBeast(BeastDefinitionPersisted persistedBeast)
	{
		List<BeastDefinition> ancestors = BeastModel.FindAncestors(persistedBeast.beastDefinition);
		PersistenceManager persistenceManager = GameManager.instance.persistenceManager;
		// The ancestor row is shown only when there are slots, and only if the ancestor list isn't
		// just the beast itself, unless the beast is fabulous. The two uids named here never show
		// it.
		if (ancestorButtons.Count != 0 && (ancestors.Count != 1 || ancestors[0].uid != persistedBeast.uid || persistedBeast.isFabulous) && persistedBeast.beastDefinition.uid != "Sea Crab" && persistedBeast.beastDefinition.uid != "Sea Crab Dead")
		{
			ancestorsTitle.gameObject.SetActive(value: true);
			bool swapToFabNavDownSet = false;
			// Slots and ancestors are paired from the end. With 4 slots and 2 ancestors, slot 3
			// gets ancestors[1], slot 2 gets ancestors[0], and slots 0 and 1 are hidden. With 5
			// ancestors, ancestors[0] gets no slot.
			for (int i = 0; i < ancestorButtons.Count; i++)
			{
				UIBestiaryAncestorButton ancestorButton = ancestorButtons[ancestorButtons.Count - 1 - i];
				int index = ancestors.Count - 1 - i;
				if (index >= 0)
				{
					BeastDefinition definition = ancestors[index];
					ancestorButton.gameObject.SetActive(value: true);
					ancestorButton.Init(bestiaryManager, persistenceManager.AttemptFindPersistedBeast(definition));
					ancestorButton.ScaleIn(1f);
					// On TV platforms, each shown slot navigates up to the swap button if that is
					// active in the hierarchy, and to the back button otherwise. The swap button's
					// down link is set once, to the first slot processed, which has the highest
					// index. The back button's down link is overwritten each time and ends on the
					// lowest-index shown slot.
					if (AmazonFireTV.Platform.AnyTV)
					{
						UINavigation.UISelectableElement selectable = ancestorButton.GetComponent<UISelectableElement>();
						if (bestiaryManager.swapToFabButton.gameObject.activeInHierarchy)
						{
							selectable.m_NavUp = bestiaryManager.swapToFabButton;
						}
						else
						{
							selectable.m_NavUp = bestiaryManager.backButton;
						}
						if (!swapToFabNavDownSet)
						{
							bestiaryManager.swapToFabButton.m_NavDown = selectable;
							swapToFabNavDownSet = true;
						}
						bestiaryManager.backButton.m_NavDown = selectable;
					}
				}
				else
				{
					ancestorButton.gameObject.SetActive(value: false);
				}
			}
		}
		else
		{
			// Otherwise the title and every slot are hidden, just as for a NotFound beast.
			PopulateAncestorsForNotFoundBeast();
		}
	}

	private void PopulateAncestorsForNotFoundBeast()
	{
		ancestorsTitle.gameObject.SetActive(value: false);
		foreach (UIBestiaryAncestorButton ancestorButton in ancestorButtons)
		{
			ancestorButton.gameObject.SetActive(value: false);
		}
	}
}
