/*
 * Asset describing a beast species: its uid, element, starting population, and the art layers for
 * its normal and fabulous forms. It also links to the species it was crossed or migrated from. The
 * name properties resolve localized names and, when language fallback is on, build a name from
 * those links. crossType classifies the species from the same links.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Beast", menuName = "Create BeastDefinition")]
public class BeastDefinition : ScriptableObject
{
    private const int DEFAULT_START_CHANGE_AFTER_POP = 6;
    private const int beastFabulousThreshold = 20;

    public enum CrossType
    { 
        Native,
        Cross,
        Migrated,
        MigratedCross
    }

    public enum SpecialBones
    {
        None,
        Tentacles,
        LandShellPieces,
        SeaShellPieces,
        LandGhostPieces,
        SeaGhostPieces,
        AirShellPieces
    }

    public string uid;
    public PieceManager.Piece piece;
    public BeastModel.Element element;
    public int startPop;

    public BeastDefinition fromCross1;
    public BeastDefinition fromCross2;
    public BeastDefinition fromMigrate;

    public List<PieceManager.Piece> requiredAddonPieces;
    public List<SVGImporter.SVGAsset> layers;
    public List<SVGImporter.SVGAsset> fabulousLayers;

    public bool useAnim;
    public List<GameObject> animLayers;
    public List<GameObject> fabulousAnimLayers;
    public GameObject rootAnim;

    public int[] animSpriteSwapAtFabulousness;

    public SpecialBones specialBones;

    public bool isAGhost;
    public bool isTall;
    
    public List<BeastDefinition> possibleSpawns;
    public BeastDefinition maybeCrossContribution;
    public BeastDefinition maybeResurrectionTarget;
    public bool isLegendary;
    
    public string baseName 
    {
        get 
        {
            // With fallback on, the order is: the localized key if present, then the element name
            // plus the migration source's name, then the element name plus both cross sources
            // joined by a hyphen, and otherwise the raw uid. Source names resolve through their
            // own baseName, so chains of crosses build up recursively.
            var representation = "beast.name." + uid;
            if (GameManager.instance.languageFallback)
            {
                if (Localizer.ContainsKey(representation))
                {
                    return Localizer.Value(representation);
                }
                else if (isFromMigrate)
                {
                    return element.GetName() + " " + fromMigrate.baseName;
                }
                else if (isFromCross)
                {
                    return element.GetName() + " " + fromCross1.baseName + "-" + fromCross2.baseName;
                }
                else
                {
                    return uid;
                }
            }
            else
            {
                return Localizer.Value(representation);
            }
        }
    }

    public string fabulousName
    {
        get
        {
            var representation = "beast.name.fabulous." + uid;
            if (GameManager.instance.languageFallback)
            {
                if (Localizer.ContainsKey(representation))
                {
                    return Localizer.Value(representation);
                }
                else
                {
                    // Both branches fall back to the word Fabulous plus the base name. Without
                    // fallback, an empty localized value is treated as missing.
                    return "Fabulous " + baseName;
                }
            }
            else
            {
                string value = Localizer.Value(representation);

                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
                else
                {
                    return "Fabulous " + baseName;
                }
            }
        }
    }

    public bool isFromCross { get { return fromCross1 != null || fromCross2 != null; } }
    public bool isFromMigrate { get { return fromMigrate != null; } }
    /// <summary>
    /// These two uids count as native even if they have cross or migration sources.
    /// </summary>
    public bool native { get { return uid == "Sea Crab" || uid == "Sea Crab Dead" || !isFromCross && !isFromMigrate; } }

    public CrossType crossType
    {
        get
        {
            if (native)
            {
                return CrossType.Native;
            }
            else if (isFromMigrate)
            {
                return CrossType.Migrated;
            }
            else if (element != fromCross1.element && element != fromCross2.element)
            {
                return CrossType.MigratedCross;
            }
            else
            {
                return CrossType.Cross;
            }
        }
    }

    public int startChangeAfterPop
    {
        get
        {
            // Start populations below the fabulous threshold are used directly, and any others
            // fall back to 6. For example, startPop 12 gives 12 and startPop 25 gives 6.
            return startPop < beastFabulousThreshold ? startPop : DEFAULT_START_CHANGE_AFTER_POP;
        } 
    }
}
