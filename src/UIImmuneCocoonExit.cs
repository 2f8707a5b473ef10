using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Burst particles; the object turns itself off once no system has live particles.
/// </summary>
public class UIImmuneCocoonExit : MonoBehaviour {
  public List<ParticleSystem> _burstParticleSystems;
  public float _burstCoverageTime;

  public float Burst(SfxManager sfxManager) {
    gameObject.SetActive(true);
    sfxManager.PlayDefinitionWithName("ImmuneCocoonCocoonExplode");
    foreach (var p in _burstParticleSystems) {
      p.Play();
    }
    // The caller gets how long the burst covers the screen, not how long the particles last.
    return _burstCoverageTime;
  }

  /// <summary>
  /// Runs on the frame right after Burst too; a system that is still playing counts as alive
  /// even before it has emitted, so the object stays on.
  /// </summary>
  void Update() {
    bool isEveryParticleSystemDead = true;
    foreach (var p in _burstParticleSystems) {
      if (p.IsAlive()) {
        isEveryParticleSystemDead = false;
        break;
      }
    }
    if (isEveryParticleSystemDead) {
      gameObject.SetActive(false);
    }
  }
}
