/*
 * Moves a particle-trailing lavaball each frame under constant gravity and spins it about Z. Once
 * it leaves a vertical band, it reports itself to its spawner. Init must run first, because Update
 * calls the spawner and uses the velocity Init randomizes.
 */
using UnityEngine;

public class Lavaball : MonoBehaviour {
  public Vector3 velocity;
  public Vector3 gravity;

  public float minXStartVelocity;
  public float maxXStartVelocity;

  public float minYStartVelocity;
  public float maxYStartVelocity;

  public float killAboveY = 100000;
  public float killBelowY;
  public float dontEmitBelowY = -2300;

  public float rot;
  public float minRot;
  public float maxRot;

  public ParticleSystem particles;

  public Spawner spawner { get; set; }

  public float minScale = 0.5f;
  public float maxScale = 3f;

  void Update() {
    velocity += gravity * Time.deltaTime;
    this.transform.position += velocity * Time.deltaTime;

    // Crossing either kill bound reports the ball to the spawner and stops emission, but the rest
    // of Update still runs this frame.
    if (this.transform.position.y < killBelowY) {
      spawner.DestroyLavaball (this);
      var v = this.particles.emission;
      v.enabled = false;
    }

    if (this.transform.position.y > killAboveY) {
      spawner.DestroyLavaball (this);
      var v = this.particles.emission;
      v.enabled = false;
    }

    // Emission is switched off here and never re-enabled by Update; only Init turns it back on.
    if (this.transform.position.y < dontEmitBelowY) {
      var v = this.particles.emission;
      v.enabled = false;
    }

    this.transform.Rotate (0, 0, this.rot * Time.deltaTime);
  }

  public void Init(Spawner spawner) {
    // Simulate(0) before Play restarts the particle system, so a reused ball begins with a fresh
    // trail.
    this.particles.Simulate (0);
    this.particles.Play ();

    var v = this.particles.emission;
    v.enabled = true;

    this.spawner = spawner;

    float xv = Random.Range (this.minXStartVelocity, this.maxXStartVelocity);

    // Horizontal speed is drawn as a magnitude and then flipped with even odds; for example, a 2–5
    // range can yield 3 or -3.
    if (Random.value < 0.5f) {
      xv = -xv;
    }

    this.velocity = new Vector3 (xv, Random.Range (this.minYStartVelocity, this.maxYStartVelocity), 0);

    float s = Random.Range (this.minScale, this.maxScale);
    this.transform.localScale = new Vector3 (s, s, s);

    this.rot = Random.Range (this.minRot, this.maxRot);
  }
}
