/*
 * Holds the battle scene's references (guardians, card area, targets, effect prefabs) and manages
 * which guardians are shown and the portals around swapped beasts. The guardian helpers work on
 * the fixed air, land and sea trio. Reset returns to the idle battle view, with the guardians of
 * regions in play shown and the eruption and Alberick hidden. Portals are created or reused per
 * beast, two at a time, and are destroyed only when their usedCount is zero.
 */
using UnityEngine;

/// <summary>
/// The battles half of the world (UIWorld.competitive; absent in co-op): the guardians, the card
/// area, Alberick and the effects that the card scenes instantiate.
/// </summary>
public class UIWorldCompetitive : MonoBehaviour
{
    public UICardArea uiCardArea;
    public UICompetitiveSelmevoPrompt uiCompetitiveSelmevoPrompt;
    public UIArtefactScrollSelect uiArtefactScrollSelect;
    public Screenshake screenshake;
    public UIFullscreenFlash fullscreenFlash;
    public Alberick alberick;
    public UIWorldGuardian airGuardian;
    public UIWorldGuardian landGuardian;
    public UIWorldGuardian seaGuardian;
    public UICompetitiveLandscape landscape;
    public GameObject eruption;

    public Transform overlayParent;
    public Transform omnibeastStarDestination;
    public Transform miracleOfRedistributionStarDestination;
    public Transform volcanoEntranceZoomTarget;

    public UIBoobyTrapEffect boobyTrapEffectPrefab;
    public UIBrinkOfGreatnessFlare brinkOfGreatnessFlarePrefab;
    public UIBrinkOfGreatnessBeam brinkOfGreatnessBeamPrefab;
    public UIFightFightFightText uiFightFightFightPrefab;
    public UIFightFightFightDustCloud uiFightFightFightDustCloudPrefab;
    public GameObject fromAshesPrefab;
    public UILeech leechPrefab;
    public UIRedistributionPortal redistributionPortalPrefab;
    public UISingleBeastRedistribution singleBeastRedistributionPrefab;
    public UISingleBeastResurrection uiSingleBeastResurrectionPrefab;
    public UINopeFlash uiNopeFlashPrefab;
    public UIPureChaos pureChaosEffectPrefab;
    public UIThankYouKindlyCaveAnimator thankYouKindlyCaveAnimatorPrefab;
    public UIAlbericksFuryMarkerEntrance uiAlbericksFuryMarkerEntrancePrefab;
    public UIOmnibeastEntrance uiOmnibeastEntrancePrefab;
    public CollapseFireball collapseFireballPrefab;
    public UIBeastPortal beastPortalPrefab;

    public UIWorldGuardian GetGuardian(BeastModel.Element region)
    {
        switch (region)
        {
            case BeastModel.Element.Air:
                return airGuardian;
            case BeastModel.Element.Land:
                return landGuardian;
            case BeastModel.Element.Sea:
                return seaGuardian;
            default:
                return null;
        }
    }

    /// <summary>
    /// Builds a new array on each read, in air, land, sea order, and expects all three guardians to
    /// be assigned.
    /// </summary>
    UIWorldGuardian[] Guardians => new[] { airGuardian, landGuardian, seaGuardian };

    /// <summary>
    /// Shows the guardian of each region in play and hides the others.
    /// </summary>
    public void ShowAllPlayingGuardians()
    {
        foreach (var guardian in Guardians)
        {
            // A guardian shows only while a player holds its region; with players in Air and Sea
            // only, landGuardian stays hidden.
            guardian.gameObject.SetActive(GameManager.instance.playerManager.GetPlayerByRegion(guardian.region) != null);
        }
    }

    public void HideAllGuardiansBut(UIWorldGuardian shownGuardian)
    {
        foreach (var guardian in Guardians)
        {
            // Passing null hides all three.
            guardian.gameObject.SetActive(guardian == shownGuardian);
        }
    }

    public void SetGuardianReaction(BeastModel.Element region, GuardianReaction reaction)
    {
        GetGuardian(region).SetReaction(reaction);
    }

    /// <summary>
    /// Unity also calls a MonoBehaviour's Reset in the editor when the component is added or reset.
    /// </summary>
    public void Reset()
    {
        ShowAllPlayingGuardians();
        eruption.SetActive(false);
        alberick.Hide();
    }

    /// <summary>
    /// A beast keeps one portal while any swap uses it: the beast's own portal is reused, or a new
    /// one is put around it.
    /// </summary>
    public void GetOrCreatePortalPair(UIBeast uiBeast1, UIBeast uiBeast2, out UIBeastPortal portal1, out UIBeastPortal portal2)
    {
        portal1 = GetOrCreatePortal(uiBeast1);
        portal2 = GetOrCreatePortal(uiBeast2);
    }

    UIBeastPortal GetOrCreatePortal(UIBeast uiBeast)
    {
        // Reusing the portal the beast already has keeps a single portal per beast across
        // overlapping swaps.
        var portal = uiBeast.GetPortal();
        if (portal == null)
        {
            // The new portal is parented to the beast's slot, not to the beast itself.
            portal = Instantiate(beastPortalPrefab, uiBeast.GetSlot().transform);
            portal.ApplyToBeast(uiBeast);
        }
        return portal;
    }

    public void DestroyPortalPairIfUnused(UIBeastPortal portal1, UIBeastPortal portal2)
    {
        foreach (var portal in new[] { portal1, portal2 })
        {
            // A portal still counted as used by another swap survives.
            if (portal.usedCount == 0)
            {
                portal.DestroySelf();
            }
        }
    }
}
