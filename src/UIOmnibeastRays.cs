/*
 * Applies one alpha value to every ray renderer in the list, so all rays fade together.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

public class UIOmnibeastRays : MonoBehaviour
{
  public List<SVGRenderer> _rays;

  public void SetAlpha(float alpha)
  {
    foreach (var ray in _rays)
    {
      ray.SetAlpha(alpha);
    }
  }
}
