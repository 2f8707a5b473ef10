/*
 * Builds and tears down the parts of the brick sequence: an entrance screen, a minigame, a falling
 * trail particle system and a tablet. Each Create method instantiates its prefab under the given
 * parent and keeps the new instance in the matching field. The read-only properties and Destroy
 * methods then work on that stored instance. Damage and requirement totals are serialized numbers
 * exposed read-only.
 */
using UnityEngine;

public class MobyBrickManager : MonoBehaviour
 {
  public UIMobyBrickEntrance _mobyBrickEntrancePrefab;
  public UIMobyBrickMinigame _mobyBrickMinigamePrefab;
  public ParticleSystem _mobyBrickFallingTrailPrefab;
  public UIMobyBrickTablet _mobyBrickTabletPrefab;

  [Header("Internal")]
  public UIMobyBrickEntrance _mobyBrickEntrance;
  public UIMobyBrickMinigame _mobyBrickMinigame;
  public ParticleSystem _mobyBrickFallingTrail;
  public UIMobyBrickTablet _mobyBrickTablet;
  public int _mobyBrickDamage = 3;
  public int _mobyBrickRequirementTotal = 5;

  /// <summary>
  /// True only while a minigame instance is held and reports it has not been played; with no
  /// minigame created it returns false.
  /// </summary>
  public bool HasUnplayedMinigame()
  {
    return _mobyBrickMinigame != null && !_mobyBrickMinigame.HasGameBeenPlayed();
  }
  public int mobyBrickDamage { get { return _mobyBrickDamage; } }
  public int mobyBrickRequirementTotal { get { return _mobyBrickRequirementTotal; } }
  public UIMobyBrickEntrance MobyBrickEntrance { get { return _mobyBrickEntrance; } }
  public UIMobyBrickMinigame MobyBrickMinigame { get { return _mobyBrickMinigame; } }
  public ParticleSystem MobyBrickFallingTrail { get { return _mobyBrickFallingTrail; } }
  public UIMobyBrickTablet MobyBrickTablet { get { return _mobyBrickTablet;} }

  /// <summary>
  /// Calling a Create method again overwrites the stored reference, so only the newest instance is
  /// reachable through the getters and Destroy methods.
  /// </summary>
  public UIMobyBrickEntrance CreateMobyBrickEntrance(Transform parent)
  {
    _mobyBrickEntrance = Instantiate(_mobyBrickEntrancePrefab, parent);
    return _mobyBrickEntrance;
  }

  public UIMobyBrickMinigame CreateMobyBrickMinigame(Transform parent)
  {
    _mobyBrickMinigame = Instantiate(_mobyBrickMinigamePrefab, parent);
    return _mobyBrickMinigame;
  }

  public ParticleSystem CreateMobyBrickFallingTrail(Transform parent)
  {
    _mobyBrickFallingTrail = Instantiate(_mobyBrickFallingTrailPrefab, parent);
    return _mobyBrickFallingTrail;
  }

  public UIMobyBrickTablet CreateMobyBrickTablet(Transform parent)
  {
    _mobyBrickTablet = Instantiate(_mobyBrickTabletPrefab, parent);
    return _mobyBrickTablet;
  }

  /// <summary>
  /// Does nothing when no entrance was created; Unity destroys the object at the end of the frame,
  /// and the field is not cleared here.
  /// </summary>
  public void DestroyMobyBrickEntrance()
  {
    if (_mobyBrickEntrance != null)
    {
      Destroy(_mobyBrickEntrance.gameObject);
    }
  }

  public void DestroyMobyBrickMinigame()
  {
    if (_mobyBrickMinigame != null)
    {
      Destroy(_mobyBrickMinigame.gameObject);
    }
  }

  public void DestroyMobyBrickTrail()
  {
    if (_mobyBrickFallingTrail != null)
    {
      Destroy(_mobyBrickFallingTrail.gameObject);
    }
  }

  public void DestroyMobyBrickTablet()
  {
    if (_mobyBrickTablet != null)
    {
      Destroy(_mobyBrickTablet.gameObject);
    }
  }
}
