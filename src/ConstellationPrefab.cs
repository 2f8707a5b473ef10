using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

/// <summary>
/// A constellation drawn behind the world: the sockets its stars fill, the lines between them and its picture.
/// </summary>
public class ConstellationPrefab : MonoBehaviour
{
    public SVGImage bgImage;

    public IEnumerable<StarSocket> starSockets {
        get { return GetComponentsInChildren<StarSocket>(true); }
    }

    public IEnumerable<ConstellationLine> lines {
        get { return GetComponentsInChildren<ConstellationLine>(true); }
    }
}
