/*
 * Tags a slot with its region and fill priority, and finds the beasts and the portal placed
 * beneath it in the hierarchy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIBeastSlot : MonoBehaviour {

	public enum FillPriority {
		High,
		Intermediate,
		Low,
		Length
	}

	//Set
	public BeastModel.Element region;
	public FillPriority fillPriority;

	//Accessors

	public List<UIBeast> GetBeasts () {
		return GetComponentsInChildren<UIBeast>().ToList();
	}

	public UIBeastPortal GetPortal () {
		return GetComponentInChildren<UIBeastPortal>();
	}
}
