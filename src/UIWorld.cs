using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using TMPro;

/// <summary>
/// Root of everything visible during the game. Exposes many things that EnqueueableBasicUICallbacks
/// need that are specific to the 3D world e.g. lists of all of the beasts and what slots the beasts are in.
/// Do not add stuff just because you can! Try to think of a good way to transmit info between the Engine
/// world and the UI world that has nothing to do with the world (and probably has something to do with
/// IUIAdapter, i.e. UI programmers should not be drilling into the BasicWorldEngine from within the
/// EnqueueableBasicUICallbacks unless that UI control is implemented using lots of very complex stuff
/// that only the BasicWorldEngine can access. But in most cases, the BasicWorldEngine should be pushing
/// stuff to the UI via explicit data, e.g. DisplayMiracleDescriptionCallback gets the miracle name and
/// description explicitly, it doesn't scan through Miracle.all looking for the given miracle ID.
/// Also provides a way to turn off the world graphics for competitive without crashing things.
/// </summary>
public partial class UIWorld : MonoBehaviour
{
    public GameObject game;
    
    public DecorationManager decorationManager;

    public List<UIBeastSlot> airSlots;
    public List<UIBeastSlot> landSlots;
    public List<UIBeastSlot> seaSlots;

    public GameObject uiBeastPrefab;

    public ParticleSystem volcanoSmoke;
    public ParticleSystem volcanoSparks;

    public GameObject bestiaryStamp;

    public GameObject          miracleHolder;
    public GameObject          miracleSlot1;
    public GameObject          miracleSlot2;
    public GameObject          miraclePrefab;
    public TextMeshProUGUI pieceName;
    public TextMeshProUGUI     pieceType;
    public UIBigMessage        bigMessage;

    public Transform fireflyWaitPos;

    public Stars stars;
    public UIConstellation constellation;

    public ScanSelectSprite scanSelectSprite;

    public Transform volcanoStarTarget;
    public Transform alberickZoomTarget;

    public Transform  volcanoEntrancePosition; // for production, just set this from code, for testing we want the nice depth of field effect of the tilted camera that lines up with the volcano

    public List<UIBeast> beasts;
    public List<ElementIncrease> elementIncreases;

    [Header("Co-op Only")]
    public UIScoreCircle               scoreDisplay;

    public Transform parallaxClouds;

    [Header("Competitive Only")]
    public UIWorldCompetitive competitive;

    public UIWeather weatherUI;   

    /// <summary>
    /// Returns null, logging the error, when the beast's element has no slot mapping or no free
    /// slot can be found.
    /// </summary>
    public UIBeast AddBeast(Beast beast)
    {
        try
        {
            GameObject uiBeastGO = Instantiate(uiBeastPrefab);

            Vector3 slotLocalPosition;
            // The false argument keeps local values, so the prefab takes the slot's scale, and its
            // position is then set to the slot's offset.
            uiBeastGO.transform.SetParent(GetFreeSlot(beast.element, out slotLocalPosition).transform, false);
            uiBeastGO.transform.localPosition = slotLocalPosition;

            UIBeast uiBeast = uiBeastGO.GetComponent<UIBeast>();
            uiBeast.Init(beast, true, this);

            beasts.Add(uiBeast);

            return uiBeast;
        }
        catch(Exception e)
        {
            Logging.LogException(e);
            return null;
        }
    }

    public UIBeast GetUIBeastForBeast(Beast beast)
    {
        // Compares by reference. Returns null when no UIBeast wraps this beast.
        return beasts.FirstOrDefault(ub => ub.beast == beast);
    }

    /// <summary>
    /// Only places and shows the new figure. The original stays in beasts and in the hierarchy, so
    /// the caller has to remove it.
    /// </summary>
    public void SubstituteUIBeast(UIBeast originalUIBeast, UIBeast newUIBeast)
    {
        newUIBeast.transform.SetParent(originalUIBeast.transform.parent, false);
        newUIBeast.transform.localPosition = originalUIBeast.transform.localPosition;
        // Keeps the original's sibling index so the new figure draws in the same order among the
        // slot's figures.
        newUIBeast.transform.SetSiblingIndex(originalUIBeast.transform.GetSiblingIndex());

        newUIBeast.imageStack.flipped = originalUIBeast.imageStack.flipped;

        newUIBeast.SetPop(originalUIBeast.displayPop, false, false, false);

        newUIBeast.Show();
    }

    public void Reset()
    {
        foreach(var each in beasts)
        {
            // The game objects are destroyed at the end of the frame, but the list is cleared at
            // once, so lookups stop finding them straight away.
            Destroy(each.gameObject);
        }

        beasts.Clear();

        volcanoSmoke.Clear();
        volcanoSmoke.Stop();
        volcanoSparks.Clear();
        volcanoSparks.Stop();

        foreach(Transform child in miracleSlot1.transform)
        {
            Destroy(child.gameObject);
        }

        foreach(Transform child in miracleSlot2.transform)
        {
            Destroy(child.gameObject);
        }

        scanSelectSprite.gameObject.SetActive(true);

        scoreDisplay.SetScore(0, false);

        // competitive is null in builds or scenes with no versus UI.
        if(competitive != null)
        {
            competitive.Reset();
        }
    }
    
    public void EndGame()
    {
        constellation.gameObject.SetActive(false);
        bestiaryStamp.SetActive(false);

        scoreDisplay.SetScore(0, false);

        if(GameManager.instance.competitive)
        {
            scoreDisplay.Hide();
        }
        else
        {
            scoreDisplay.Show();
        }

        bigMessage.Hide();

        pieceName.text = string.Empty;
        pieceType.text = string.Empty;

        stars.ClearStars(false);
        stars.ClearEmptyStars();
        
    }

    public void SetTappableAndPickedBeasts(ReadOnlyCollection<Beast> tappableBeasts, ReadOnlyCollection<BeastSelection> beastSelections)
    {
        foreach (UIBeast uiBeast in beasts)
        {
            // A picked beast takes priority over tappable when it is in both collections.
            if (beastSelections.Select(bs => bs.targetBeast).Contains(uiBeast.beast))
            {
                uiBeast.SetPicked();
            }
            else if(tappableBeasts.Contains(uiBeast.beast))
            {
                uiBeast.SetTappable();
            }
            else
            {
                uiBeast.ClearPickedAndTappable();
            }
        }
    }

    public void ClearTappableAndPickedBeasts()
    {
        foreach (UIBeast uiBeast in beasts)
        {
            uiBeast.ClearPickedAndTappable();
        }
    }

    public void RemoveBeast(UIBeast uiBeast)
    {
        // Destroy is deferred, so the reference stays valid for Remove on the next line.
        Destroy(uiBeast.gameObject);
        beasts.Remove(uiBeast);
    }

    public void ShowAll()
    {
        beasts.ForEach(b => b.Show());
    }

    public void HideAll()
    {
        beasts.ForEach(b => b.Hide());
    }

    public void HideAllBut(params UIBeast[] bs)
    {
        // Except also drops duplicates, but each UIBeast appears in beasts only once.
        beasts.Except(bs).ToList().ForEach(b => b.Hide());
    }

    public void AddElementIncreaseForShowableEvent(ElementIncrease elementIncrease)
    {
        elementIncreases.Add(elementIncrease);
    }

    /// <summary>
    /// Hides only figures that are currently active and restores exactly those. Disposing the
    /// result will not show a figure that was already hidden.
    /// </summary>
    public IDisposable HideAllButForBlock(params UIBeast[] bs)
    {
        List<UIBeast> hiddenBeasts = new List<UIBeast>();
        foreach(UIBeast uiBeast in beasts.Except(bs))
        {
            if(uiBeast.gameObject.activeSelf)
            {
                uiBeast.Hide();
                hiddenBeasts.Add(uiBeast);
            }
        }

        return new RestoreHiddenBeastsBlock(hiddenBeasts.AsReadOnly());
   }

    public void TurnOff()
    {
        game.SetActive(false);
    }

    public void TurnOn()
    {
        game.SetActive(true);
    }

    private UIBeastSlot GetSlotForBeast(UIBeast uiBeast)
    {
        // First throws when no slot in the beast's region holds it.
        return GetSlotsForRegion(uiBeast.beast.element).Where(s => s.GetBeasts().Contains(uiBeast)).First();
    }

    void OnEnable()
    {
        // World graphics start switched off every time this is enabled. TurnOn has to be called to
        // show them.
        game.SetActive(false);
    }

    private List<UIBeastSlot> GetSlotsForRegion(BeastModel.Element element)
    {
        List<UIBeastSlot> uiBeastSlots = null;
        switch(element)
        {
         case BeastModel.Element.Air:  uiBeastSlots = airSlots;  break;
         case BeastModel.Element.Land: uiBeastSlots = landSlots; break;
         case BeastModel.Element.Sea:  uiBeastSlots = seaSlots;  break;
         default:
            // An element outside Air, Land and Sea throws, which AddBeast catches and turns into
            // null.
            throw new ArgumentOutOfRangeException();
        }

        return uiBeastSlots;
    }
}
