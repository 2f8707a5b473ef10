/*
 * Runs a repeating firework that flies a random beast image from the given regions along a curve,
 * explodes it and launches again. SetFirework picks a region and starts ResetFirework, which waits
 * for the previous explosion, places the beast and starts the flight tween after a random delay of
 * up to a second. Update moves along the Bezier curve until the tween ends or the explosion timer
 * runs out. The tween's end handler explodes the firework and shows the flash, and the flash's
 * appear-end handler calls SetFirework again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BeastFirework : MonoBehaviour
{
    public List<RegionDefinition> _regionDefinitions;
    public BeastImageStack _imageStack;
    public FireworkPoints[] _fireworkPoints;
    public ManualTween _fireWorkTween;
    public ParticleSystem _trailParticles;
    public ParticleSystem _explosionParticles;
    public UIFromAshesFlash _fromAshesFlashPrefab;
    public float _maxFireworkHeight;
    public float _minFireworkTime;
    public float _maxFireworkTime;
    
    [System.Serializable]
    public class RegionDefinition
    {
        public BeastModel.Element region;
        public Material trailParticle;
    }

    [System.Serializable]
    public class FireworkPoints
    {
        public Transform[] startPoints;
        public Transform[] endPoints;
    }

    [Header("Internal")]
    public RegionDefinition _regionDefinition;
    public BezierCurve _fireworkCurve;
    private List<ParticleSystemRenderer> _particleSystemRenderers = new List<ParticleSystemRenderer>();
    private UIFromAshesFlash _fromAshesFlash;
    private List<BeastModel.Element> _possibleRegions;
    private Vector3 _startPoint;
    private Vector3 _endPoint;
    private float _explosionTimer;
    private float _explosionTime;

    public void SetFirework(List<BeastModel.Element> regions)
    {
        _possibleRegions = regions;
        var region = regions.PickRandom();
        _regionDefinition = _regionDefinitions.Find(definition => definition.region == region);
        gameObject.SetActive(true);

        // The flash is created and its handler subscribed only once, because SetFirework is called
        // again every cycle from that same handler.
        if (_fromAshesFlash == null) 
        {
            _fromAshesFlash = Instantiate(_fromAshesFlashPrefab, transform);
            _fromAshesFlash.onAppearTweenEnd += () =>
            {
                _fromAshesFlash.Disappear(0.1f);
                SetFirework(_possibleRegions);
            };
        }
        StartCoroutine(ResetFirework());
    }

    public void ExplodeOnTouch()
    {
        _fireWorkTween.Cancel(true);
    }

    void Start()
    {
        // This is the explosion step: the beast image hides, the trail stops, the explosion plays
        // and the flash appears, which leads back to SetFirework.
        _fireWorkTween.onTweenEnd += () => 
        {
            _imageStack.gameObject.SetActive(false);
            _trailParticles.Stop();
            _explosionParticles.Play();

            _fromAshesFlash.Appear(0.1f, 0.1f);

            GameManager.instance.sfxManager.PlayDefinitionWithName("Firework", 1f);
        };
        
        _particleSystemRenderers.Add(_trailParticles.GetComponent<ParticleSystemRenderer>());
        _particleSystemRenderers.Add(_explosionParticles.GetComponent<ParticleSystemRenderer>());
    }

    void Update()
    {
        if(_fireWorkTween.running)
        {
            // The explosion timer also runs during the start delay, and _explosionTime may be
            // shorter than the flight, so the firework can burst before reaching its end point.
            if(_explosionTimer < _explosionTime)
            {
                var t = _fireWorkTween.Update();
                transform.localPosition = _fireworkCurve.GetPosition(t);
                transform.rotation = _fireworkCurve.Get2DRotation(t) * Quaternion.Euler(0, 0, -90);
            }
            else
            {
                _fireWorkTween.Cancel(true);
            }
            
            _explosionTimer += Time.deltaTime;
        }
    }

    void OnDisable()
    {
        _fireWorkTween.Cancel(false);
        transform.localPosition = _startPoint;
    }

    void OnDestroy()
    {
        if(_fromAshesFlash != null) { Destroy(_fromAshesFlash.gameObject); }
    }

    private IEnumerator ResetFirework()
    {        
        // Waiting until the explosion particles are no longer alive keeps the next launch from
        // cutting off the previous burst.
        yield return new WaitWhile(() => _explosionParticles.IsAlive());

        var definition = GameManager.instance.beastModel.possibleBeasts.Where(beast => beast.element == _regionDefinition.region).PickRandom();
        _imageStack.transform.rotation = Quaternion.identity;
        _imageStack.gameObject.SetActive(true);
        _imageStack.SetParts(definition, definition.startPop);
        var fireworkPoints = _fireworkPoints.PickRandom();
        
        _startPoint = fireworkPoints.startPoints.PickRandom().localPosition;
        _endPoint = fireworkPoints.endPoints.PickRandom().localPosition;
        // The end point is offset by a random point inside a circle of radius 100, so repeated
        // launches between the same pair of points differ.
        FlyBetween(_startPoint, _endPoint + Vector3.one.WithXY(Random.insideUnitCircle * 100));
        
        transform.localPosition = _startPoint;
        foreach (var renderer in _particleSystemRenderers)
        {
            renderer.material = _regionDefinition.trailParticle;
        }
        _trailParticles.Play();
        
        _explosionTimer = 0f;
        _explosionTime = Random.Range(_minFireworkTime - 1, _maxFireworkTime);
        // The flight lasts between the minimum and maximum times and starts up to one second from
        // now.
        _fireWorkTween.Start(Random.Range(_minFireworkTime, _maxFireworkTime), 0f, 1f, Time.time + Random.Range(0f, 1f));
    }

    private void FlyBetween(Vector3 start, Vector3 end)
    {
        // For example, start.x 100, end.x 300 and _maxFireworkHeight 200 give 500. When start.x is
        // greater than end.x, the result is halved.
        var maxX = Mathf.Max(start.x, end.x) + _maxFireworkHeight;
        if (start.x > end.x)
        {
            maxX *= 0.5f;
        }

        var midPoint = new Vector3((start.y + end.y) * 0.5f, maxX, start.z);
        _fireworkCurve = new BezierCurve(start, end, midPoint);
    }
}
