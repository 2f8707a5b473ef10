/*
 * Unity component that keeps a public list of BeastDefinition entries on a GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class BeastHolder : MonoBehaviour
{
    /// <summary>
    /// Public, so other scripts can read and change the list directly.
    /// </summary>
    public List<BeastDefinition> beastDefs;
}
