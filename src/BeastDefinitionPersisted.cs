/*
 * Persisted record of one beast in its normal or fabulous form. Only the uid and the progress
 * fields are serialized, and the definition is looked up again from that uid on first access.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;

[Serializable]
public class BeastDefinitionPersisted
{
/// <summary>
/// Kept out of serialization, so after loading this is null until the getter resolves it from uid.
/// </summary>
[NonSerialized]
	public BeastDefinition _beastDefinition;
	public BeastDefinition beastDefinition
	{
		get
		{
			if (_beastDefinition == null)
			{
				// Result is cached. It stays null when no definition has this uid, and
				// SingleOrDefault throws if two definitions share it.
				_beastDefinition = GameManager.instance.beastModel.possibleBeasts.SingleOrDefault(bd => bd.uid == uid);
			}
			return _beastDefinition;
		}
		set
		{
			_beastDefinition = value;
			uid = value.uid;
		}
	}
	public PersistenceManager.BeastState state;
	public string uid = null;
	public bool preFound = false;
	public bool playedCountStored = false;
	public int playedCount = 0;
	public bool discoveryTimeStored = false;
	public long discoveryTime = 0;
	public bool highestScoreStored = false;
	public int highestScore = 0;
	public bool isFabulous = false;

	public string beastName
	{
		get
		{
			if (isFabulous)
			{
				return beastDefinition.fabulousName;
			}
			return beastDefinition.baseName;
		}
	}

	public BeastDefinitionPersisted(BeastDefinition beastDefinition, bool isFabulous)
	{
		this.beastDefinition = beastDefinition;
		this.isFabulous = isFabulous;
		this.state = PersistenceManager.BeastState.NotFound;
	}

	public BeastDefinitionPersisted(Beast beast)
	{

	}

	public bool unlocked
	{
		get
		{
			// True when the beast needs no addon pieces; otherwise every required piece must be in
			// the seen list.
			return this.beastDefinition.requiredAddonPieces.All(GameManager.instance.persistenceManager.piecesSeen.Contains);
		}
	}
}
