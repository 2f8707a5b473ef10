using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Launches lavaballs from its position at intervals, and takes them back when they leave the screen.
/// </summary>
public class Spawner : MonoBehaviour
{
    public Lavaball lavaballPrefab;
    public float interval = 0.5f;

    private float _nextSpawn;
    private readonly List<Lavaball> _lavaballs = new List<Lavaball>();

    void Update()
    {
        if (lavaballPrefab == null || Time.time < _nextSpawn) {
            return;
        }
        _nextSpawn = Time.time + interval;
        var lavaball = Instantiate(lavaballPrefab, transform.position, Quaternion.identity, transform);
        _lavaballs.Add(lavaball);
        lavaball.Init(this);
    }

    public void DestroyLavaball(Lavaball lavaball)
    {
        _lavaballs.Remove(lavaball);
        Destroy(lavaball.gameObject);
    }
}
