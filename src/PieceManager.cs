/*
 * Tracks physical game pieces identified over RFID. It maps a scanned block ID to a piece type and
 * its assets, keeps one PieceData per tag uid in the presented list, and records which pieces were
 * placed. Scans arrive through the Bluetooth block-presented event subscribed in Init, are
 * resolved by GetPieceFromRFID and handed to the piece presenting manager; the debug path builds
 * the same data without a tag. A game reset zeroes presented counts and empties the placed list,
 * and the placed count plus seen add-ons decide whether pieces remain.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SVGImporter;
using UnityEngine;

public class PieceManager : MonoBehaviour
{
	[System.Serializable]
    public class PieceData
    {
	    public PieceManager.Piece type;
	    public ulong uid;
	    public int blockID;
	    public int presentedCount;
	    public int weight;
	    public PieceManager.PieceAssets assets;
	    
	    /// <summary>
	    /// Matches by enum name text: the type must contain "Element" and the element's name, so
	    /// ElementFireAir matches both Fire and Air, while CreatureAir1 never matches because it
	    /// lacks "Element".
	    /// </summary>
	    public bool IsElementOfType(BeastModel.ElementEffect element)
	    {
		    if (!type.ToString().Contains("Element")) return false;
		    if (type.ToString().Contains(element.ToString())) return true;
		    return false;
	    }
    }

    [System.Serializable]
    public class PieceAssets
    {
	    public PieceManager.Piece type;
	    public ConstellationPrefab constellationPrefab;
        [HideInInspector]
        public string name => type.GetName();
        public SVGAsset spirit;
        public SVGAsset caveIcon;
        public SVGAsset artefactSelectIcon;
        public Category category;
        /// <summary>
        /// Builds a localisation key from the lowercased category, e.g. LegendaryBeast gives
        /// "game.piece.category.legendarybeast".
        /// </summary>
        public string categoryString => Localizer.Value("game.piece.category." + category.ToString().ToLowerInvariant());
        
        [Space]
		public PrerequisiteActions requirements = new PrerequisiteActions();
    }

    [System.Serializable]
    public class BlockToPieceMapping
    {
        public int blockID;
        public PieceManager.Piece type;
    }
	
    [System.Serializable]
    public class PieceToCountMapping
    {
        public PieceManager.Piece type;
        public int count;
    }
    
    public List<PieceAssets> pieceAssetss;
    public List<BlockToPieceMapping> mappings;
    
    public List<PieceToCountMapping> boxPieceToCountMapping;
    public int basePieceCount = 24;
    
    /// <summary>
    /// Counts entries of unlockablePieces that the persistence manager has recorded as seen; a
    /// piece listed twice in unlockablePieces counts twice.
    /// </summary>
    public int addonsSeen => unlockablePieces.Count(GameManager.instance.persistenceManager.piecesSeen.Contains);
    
    public int piecesPlayed => _piecesPlaced.Count;
    
    public ReadOnlyCollection<PieceData> piecesPlaced => _piecesPlaced.AsReadOnly();
    /// <summary>
    /// Returns null rather than throwing when nothing has been placed yet.
    /// </summary>
    public PieceData LastPiecePlaced()
    {
	    return _piecesPlaced.Any()
		    ? _piecesPlaced.Last()
		    : null;
    }
    
    public PieceData currentPieceScanned {get; private set;}
    
    /// <summary>
    /// Appends even when the piece was never presented; the error log only flags that mismatch, and
    /// piecesPlayed still grows.
    /// </summary>
    public void PiecePlaced(PieceData pieceData)
    {
        _piecesPlaced.Add(pieceData);
        if (!_piecesPresented.Contains(pieceData))
        {
	        Logging.LogError("pieceData doesn't contain piece");
        }
    }

    [HeaderAttribute("Internal")]
    public List<PieceData> _piecesPresented;
    public List<PieceData> _piecesPlaced;
    
    public List<Piece> unlockablePieces;
    public List<Piece> legendaryPieces;


    private void OnEnable()
    {
	    GameManager.instance.onResetGame += OnResetGame;
	    GameManager.instance.onInit += Init;
    }
    
    private void OnDisable()
    {
	    GameManager.instance.onResetGame -= OnResetGame;
	    GameManager.instance.onInit -= Init;
    }
    
    private void Init()
    {
	    GameManager.instance.bluetooth.onBlockPresented += TryPresentingPieceFromRFID;	    
    }

    /// <summary>
    /// Keeps the presented PieceData objects, so a tag scanned again after a reset reuses its entry
    /// with its count restarting from zero.
    /// </summary>
    private void OnResetGame()
    {
	    foreach (var piece in _piecesPresented)
	    {
		    piece.presentedCount = 0;
	    }
	    _piecesPlaced.Clear();
    }
    
    private void Start()
    {
	    // Start also empties the presented list, so the first game begins with no remembered tags.
	    OnResetGame();
	    _piecesPresented.Clear();
    }

    /// <summary>
    /// Appends a new entry on every call, each with uid 0 and presentedCount 1.
    /// </summary>
    public PieceData DebugGetPieceData(Piece pieceType)
    {
	    var pieceData = new PieceData()
	    {
		    type = pieceType,
		    uid = 0,
		    blockID = mappings.FirstOrDefault(i => i.type == pieceType).blockID,
		    presentedCount = 1,
		    weight = 100,
		    assets = GetPieceAssets(pieceType)
	    };
	    // A placeholder PieceAssets keeps later asset access from hitting null when the asset list
	    // has no entry for the type.
	    if (pieceData.assets == null)
	    {
		    pieceData.assets = new PieceAssets();
		    Logging.LogError("No assets for block type ", pieceType.ToString());
	    }
	    _piecesPresented.Add(pieceData);
	    return pieceData;
    }

    public PieceAssets GetPieceAssets(Piece piece)
    {
	    return pieceAssetss.FirstOrDefault(pa => pa.type == piece);
    }

    public bool GetPieceEverPresentedDuringGame(Piece piece)
    {
	    // True once any presented entry of that type has a nonzero count; resets set counts to
	    // zero, so this covers only the current game.
	    return _piecesPresented.Any(p => p.type == piece && p.presentedCount > 0);
    }

    public int GetPiecesInBox(Piece type)
    {
	    PieceToCountMapping mapping = boxPieceToCountMapping.FirstOrDefault(bptc => bptc.type == type);
	    // Types absent from the box mapping report zero.
	    return mapping != null ? mapping.count : 0;
    }
    
    public bool HasPiecesLeftToPlace()
    {
	    // Example: with basePieceCount 24 and two add-ons seen the limit is 26, so this stays true
	    // until the 26th piece is recorded as placed.
	    return piecesPlayed < basePieceCount + addonsSeen;
    }

    private void PresentCurrentPiece()
    {
	    GameManager.instance.piecePresentingManager.StartPiecePresented(currentPieceScanned);
	    // Cleared right after the hand-off, so currentPieceScanned is non-null only while
	    // presentation runs.
	    currentPieceScanned = null;
    }
    
    public void TryPresentingPieceFromRFID(ulong uid, int blockID, int weight, bool readWrite, BluetoothInterface.NFCErrorCode error, int batchNumber)
	{
		if (error == BluetoothInterface.NFCErrorCode.STATUS_OK)
		{
			// A readWrite scan unlocks DIY mode once: the flag is saved and the overlay shown only
			// on the first such scan.
			if (readWrite)
			{
				//tag was written so record that DIY mode is now unlocked
				if (!GameManager.instance.persistenceManager.diyUnlocked)
				{
					GameManager.instance.persistenceManager.diyUnlocked = true;
					GameManager.instance.persistenceManager.Save();
					GameManager.instance.uiManager.ShowDIYUnlockedOverlay();
				}
			}
			
			
			// The result is null for an unmapped block ID; presenting then logs an error and
			// stops.
			currentPieceScanned = GetPieceFromRFID(uid, blockID, weight);
			PresentCurrentPiece();
        }
		else
        {
			Logging.LogError("NFC reader raised error code ", error.ToString(), " so we're not doing anything with this tag");
        }
	}

	public void TryPresentingPieceFromDebug(Piece pieceType)
    {
	    currentPieceScanned = DebugGetPieceData(pieceType);
	    PresentCurrentPiece();
    }
    
    /// <summary>
    /// Looks up by tag uid first so one physical piece keeps one PieceData; an unknown uid gets a
    /// new entry only if its block ID is mapped, otherwise null.
    /// </summary>
    private PieceData GetPieceFromRFID(ulong uid, int blockID, int weight)
    {
	    var data = _piecesPresented.FirstOrDefault(i => i.uid == uid);
        if (data == null)
        {
	        var mapping = mappings.FirstOrDefault(i => i.blockID == blockID);
	        if (mapping != null)
	        {
		        var pieceType = mapping.type;
		        data = new PieceManager.PieceData
		        {
			        type = pieceType,
			        uid = uid,
			        blockID = blockID,
			        presentedCount = 1,
			        weight = weight,
			        assets = GetPieceAssets(pieceType)
		        };
		        
		        if(data.assets == null)
		        {
			        data.assets = new PieceAssets();
			        Logging.LogError("No assets for block type ", pieceType.ToString());
		        }
		        _piecesPresented.Add(data);
		        return data;
	        }

	        return null;
        }

        // A mismatch is only logged; the live block ID and weight still overwrite the stored ones
        // below.
        if (data.blockID != blockID || data.weight != weight)
        {
	        Logging.LogError("Block inconsistency! (stored data uid:", data.uid.ToString(), " blockID:",
		        data.blockID.ToString(), " weight:", data.weight.ToString(), ") (live data uid:", uid.ToString(), " blockID:",
		        blockID.ToString(), " weight:", weight.ToString(), ")");
        }
		// The type is re-resolved from the live block ID; if that ID has no mapping, null is
		// returned and the stored entry is left untouched, count included.
		var newMapping = mappings.FirstOrDefault(i => i.blockID == blockID);
		if (newMapping != null)
		{
			var newpieceType = newMapping.type;
			data.type = newpieceType;
			data.blockID = blockID;
			// Example: a tag already seen once this game goes from 1 to 2 here.
			data.presentedCount++;
			data.weight = weight;
			data.assets = GetPieceAssets(newpieceType);
			if(data.assets == null)
			{
				data.assets = new PieceAssets();
			    Logging.LogError("No assets for block type ", newpieceType.ToString());
			}
			return data;
		}

		return null;
    }

    /// <summary>
    /// Editor context-menu action with the same unlock-once steps as a written tag.
    /// </summary>
    [ContextMenu("UnlockDIY")]
    public void UnlockDIY()
    {
	    if (!GameManager.instance.persistenceManager.diyUnlocked)
	    {
		    GameManager.instance.persistenceManager.diyUnlocked = true;
		    GameManager.instance.persistenceManager.Save();
		    GameManager.instance.uiManager.ShowDIYUnlockedOverlay();
	    }
    }
    
    public enum Category
	{
		Beast,
		Action,
		Miracle,
		Element,
		LegendaryBeast
	}
    public enum Piece
    {
		CreatureLand1,
		CreatureLand2,
		CreatureSea1,
		CreatureSea2,
		CreatureAir1,
		CreatureAir2,
        Migrate,
        Cross,
		MiracleDistraction,
		MiracleTiming,
        MiracleWeight,
		ElementFireFire,
		ElementFireAir,
		ElementFireLand,
		ElementFireSea,
		ElementAirAir,
		ElementAirLand,
		ElementAirSea,
		ElementLandLand,
		ElementLandSea,
		ElementSeaSea,
        YogsLand,
		Omnibeast,
        GhostCrab,
        Hotbelly,
        AnglerFish,
        Chameleon,
        Flamingo,
        FancyPrance,
        MobyBrick,
        CursedCross
    }
}
