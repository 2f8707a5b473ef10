using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Holds all saved progress and is written whole to persistence.json with JsonUtility, which cannot
/// store a dictionary, so the key/value settings travel through storedKeys and storedValues.
/// </summary>
public class PersistanceObject
{

	private Dictionary<string, PrefValue> values = new Dictionary<string, PrefValue>();

	public int version;
	public string[] storedKeys;
	public PrefValue[] storedValues;
	public List<BeastDefinitionPersisted> allBeasts;
	public List<PieceManager.Piece> piecesSeen;
	public List<CardDefinition.CardAction> cardsSeen;

	[Serializable]
	public class PrefValue
	{

		/// <summary>
		/// The tag decides which value field is live; getters return the default when the stored
		/// tag differs from the requested type.
		/// </summary>
		public enum ValType
		{
			INT,
			FLOAT,
			STRING
		}

		public ValType t;
		public int intVal;
		public float floatVal;
		public string stringVal;
	}


	public PersistanceObject()
	{ }

	public static PersistanceObject Load()
	{
		if (Application.persistentDataPath == string.Empty)
		{
			Logging.LogError("Application.persistentDataPath is empty, will fail");
		}

		string savePath = Application.persistentDataPath + "/persistence.json";

		Logging.LogInfo("Loading " + savePath);
		if (File.Exists(savePath))
		{
			try
			{
				// On success the dictionary is rebuilt from the stored arrays; without AfterLoad
				// every setting would read as its default.
				PersistanceObject result = JsonUtility.FromJson<PersistanceObject>(File.ReadAllText(savePath));
				result.AfterLoad();
				return result;
			}
			catch (ArgumentException ex)
			{
				string dateTimeString = System.DateTime.Now.ToString("yyyyMMddHHmmssffff");
				// A file that cannot be parsed is copied aside with a timestamp before defaults
				// are used, so the next save does not lose it for good.
				File.Copy(savePath, Application.persistentDataPath + "/bad_persistence_" + dateTimeString + ".json");
				Logging.LogException(ex);
			}
			catch (Exception ex)
			{
				Logging.LogException(ex);
			}
		}

		// No save file, or some problem loading the existing one, so return default-initialized object
		PersistanceObject result2 = new PersistanceObject();
		return result2;
	}

	public void Save()
	{
		if (Application.persistentDataPath == string.Empty)
		{
			Logging.LogError("Application.persistentDataPath is empty, will fail");
		}

		string savePath = Application.persistentDataPath + "/persistence.json";

		BeforeSave();

		Logging.LogInfo("saving to: " + savePath);
		try
		{
			// Debug builds write indented JSON; release builds write it compact.
			string textToWrite = JsonUtility.ToJson(this, Debug.isDebugBuild);
			File.WriteAllText(savePath, textToWrite);
		}
		catch (IOException e)
		{
			Logging.LogException(e);
			Logging.LogInfo("failed to save game data: " + e);
		}
	}

	public string GetSaveString()
	{
		// Refreshes the stored arrays so the returned text matches the current settings, as a save
		// would.
		BeforeSave();
		return JsonUtility.ToJson(this, true);
	}

	public void DeleteAllKeys()
	{
		values.Clear();
	}

	public void DeleteKey(string key)
	{
		values.Remove(key);
	}

	public float GetFloat(string key, float defaultValue = 0.0f)
	{
		if (values.ContainsKey(key) && values[key].t == PrefValue.ValType.FLOAT)
		{
			return values[key].floatVal;
		}

		return defaultValue;
	}

	public int GetInt(string key, int defaultValue = 0)
	{
		if (values.ContainsKey(key) && values[key].t == PrefValue.ValType.INT)
		{
			return values[key].intVal;
		}

		return defaultValue;
	}

	public string GetString(string key, string defaultValue = "")
	{
		if (values.ContainsKey(key) && values[key].t == PrefValue.ValType.STRING)
		{
			return values[key].stringVal;
		}

		return defaultValue;
	}

	public T GetEnum<T>(string key, T defaultValue)
	{
		if (values.ContainsKey(key) && values[key].t == PrefValue.ValType.INT)
		{
			// The stored int is the member's numeric value; a value that names no declared member
			// gives the default.
			object stored = Enum.ToObject(typeof(T), values[key].intVal);
			return Enum.IsDefined(typeof(T), stored) ? (T)stored : defaultValue;
		}

		return defaultValue;
	}

	public bool HasKey(string key)
	{
		return values.ContainsKey(key);
	}

	public void SetFloat(string key, float value)
	{
		// Every setter writes the whole file at once, so a run of settings means one file write
		// each.
		values[key] = new PrefValue { floatVal = value, t = PrefValue.ValType.FLOAT };
		Save();
	}

	public void SetInt(string key, int value)
	{
		values[key] = new PrefValue { intVal = value, t = PrefValue.ValType.INT };
		Save();
	}

	public void SetString(string key, string value)
	{
		values[key] = new PrefValue { stringVal = value, t = PrefValue.ValType.STRING };
		Save();
	}

	public void SetEnum(string key, object value)
	{
		// Casting through object needs an enum whose underlying type is int; the value is stored
		// numerically and read back by that numeric value in GetEnum.
		values[key] = new PrefValue { intVal = (int)value, t = PrefValue.ValType.INT };
		Save();
	}

	void AfterLoad()
	{
		LoadDictFromLists(out values, storedKeys, storedValues);
	}

	void BeforeSave()
	{
		StoreDictInLists(values, out storedKeys, out storedValues);
	}

	/// <summary>
	/// Helper function to populate the given arrays with the keys and values of the dictionary
	/// </summary>
	/// <typeparam name="T">type of the keys</typeparam>
	/// <typeparam name="U">type of the values</typeparam>
	/// <param name="incomingDict">source dictionary</param>
	/// <param name="keyArray">reference to key array</param>
	/// <param name="valArray">reference to value array</param>
	void StoreDictInLists<T, U>(Dictionary<T, U> incomingDict, out T[] keyArray, out U[] valArray)
	{
		List<T> keyList = new List<T>();
		List<U> valList = new List<U>();

		foreach (KeyValuePair<T, U> kp in incomingDict)
		{
			keyList.Add(kp.Key);
			valList.Add(kp.Value);
		}

		keyArray = keyList.ToArray();
		valArray = valList.ToArray();
	}

	/// <summary>
	/// Helper function to populate the given dictionary with the keys and values of the arrays 
	/// </summary>
	/// <typeparam name="T">type of the keys</typeparam>
	/// <typeparam name="U">type of the values</typeparam>
	/// <param name="outgoingDict">reference to the destination dictionary</param>
	/// <param name="keyList">source key list</param>
	/// <param name="valList">source value list</param>
	void LoadDictFromLists<T, U>(out Dictionary<T, U> outgoingDict, T[] keyList, U[] valList)
	{
		outgoingDict = new Dictionary<T, U>();

		// If the arrays differ in length, all settings are dropped rather than paired wrongly;
		// duplicate keys keep the later value.
		if (keyList.Length == valList.Length)
		{
			for (int i = 0; i < keyList.Length; ++i)
			{
				outgoingDict[keyList[i]] = valList[i];
			}
		}
	}
}
