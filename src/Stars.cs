/*
 * Spawns, moves and fades the star objects that fly between constellation sockets, positions and
 * beasts. Creation methods instantiate prefabs into the stars list, or into emptyStars for unused
 * sockets. The Travel methods give each star a destination, tangents and a duration, then start it
 * moving. The shared state field is read as each star's starting tangent and overwritten after
 * every batch, so the next journey curves on from where the last one ended. Update drives the two
 * fade tweens every frame, and the enable and disable callbacks keep the whoosh sound playing
 * while any star is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using UnityEngine;

public class Stars : MonoBehaviour
{
    public GameObject starPrefab;

    public GameObject antiStarPrefab;
    public GameObject cursedStarPrefab;

    public GameObject emptyStarPrefab;

    /// <summary>
    /// Live stars in creation order; the Travel methods and ChangeCount index into it, so its order
    /// decides which star goes to which target.
    /// </summary>
    public List<Star> stars;
    public List<Star> enabledStars = new List<Star>();

    /// <summary>
    /// Tangent hint of the last journey, used as the start tangent of the next one; each Travel
    /// method overwrites it after its loop.
    /// </summary>
    public Star.TangentHintState state;
    public Transform topPoint;

    public UIResurrectionExplosion resurrectionExplosion;

    public ManualTween fadeInTween;
    public ManualTween fadeEmptyTween;

    public List<GameObject> emptyStars;

    public float fadeOutOffsetXMin;
    public float fadeOutOffsetXMax;
    public float fadeOutOffsetYMin;
    public float fadeOutOffsetYMax;

    public float fadeOutMiracleOffsetYMin;
    public float fadeOutMiracleOffsetYMax;

    /// <summary>
    /// One group of consecutive stars in TravelToBeastsStaggered: count stars head to uiB, or stay
    /// in place if uiB is null, taking duration seconds.
    /// </summary>
    public class BeastCountDurations
    {
        public Transform uiB;
        public Star.Variety starVariety;
        public int count;
        public float duration;
        public Action<Star> onComplete;
        public Action<Star> onInit;
    }

    /// <summary>
    /// When showable events are being skipped, the new star's particles are stopped at once so
    /// nothing plays during the skip.
    /// </summary>
    public Star CreateStar(Vector3 startPoint, Star.Variety variety = Star.Variety.Normal)
    {
        var star = InstantiateStar(variety, startPoint);
        if (GameManager.instance.uiManager.skippingShowableEvents)
        {
            foreach (var particles in star.particless)
            {
                particles.Stop();
            }
        }
        return star;
    }

    public void CreateStars(ConstellationPrefab constellation, int starCount, int antiStarCount, int cursedStarCount)
    {
        CreateStars(new[] {constellation}, starCount, antiStarCount, cursedStarCount);
    }

    /// <summary>
    /// Both lists are cleared first, so the result holds only this call's stars plus empty
    /// placeholders.
    /// </summary>
    public void CreateStars(ConstellationPrefab[] constellation, int starCount, int antiStarCount, int cursedStarCount)
    {
        ClearStars();
        ClearEmptyStars();

        var allSockets = constellation.SelectMany(ss => ss.starSockets).ToList();
        // Materialized once, so Except below sees exactly the sockets just used.
        var sockets = allSockets.Shuffle().RepeatIndefinitely().Take(starCount + antiStarCount + cursedStarCount).ToList();

        var i = 0;
        foreach (var socket in sockets)
        {
            // The first starCount indices are Normal, the next antiStarCount are Anti and the rest
            // Cursed; with counts 2, 1, 1, indices 0 and 1 are Normal, 2 is Anti and 3 is Cursed.
            var variety = i < starCount ? Star.Variety.Normal : i < starCount + antiStarCount ? Star.Variety.Anti : Star.Variety.Cursed;
            InstantiateStar(variety, socket);
            i++;
        }

        // Sockets that drew no star get an empty-star placeholder instead, so the constellation
        // shape stays complete.
        var remainingSockets = allSockets.Except(sockets);

        foreach (var remainingSocket in remainingSockets)
        {
            InstantiateEmptyStar(remainingSocket);            
        }
        
        state = Star.TangentHintState.Constellation;
    }
    
    /// <summary>
    /// Unlike the constellation overload, this one clears nothing and stacks every new star on one
    /// position.
    /// </summary>
    public void CreateStars(Vector3 position, int starCount, int antiStarCount, int cursedStarCount)
    {
        for (int i = 0; i < starCount + antiStarCount + cursedStarCount; i++)
        {
            var variety = i < starCount ? Star.Variety.Normal : i < starCount + antiStarCount ? Star.Variety.Anti : Star.Variety.Cursed;

            InstantiateStar(variety, position);
        }
    }

    // Returns how many bones were added
    public int CreateStarsFromBones(GameObject gameObject)
    {
        var gos = new List<GameObject>();
        // Objects whose names contain "bubble" are left out; the SVGImage and SVGRenderer matches
        // are gathered into one list.
        gos.AddRange(gameObject.GetComponentsInChildren<SVGImage>().Where(si => !si.gameObject.name.Contains("bubble")).Select(si => si.gameObject));
        gos.AddRange(gameObject.GetComponentsInChildren<SVGRenderer>().Where(sr => !sr.gameObject.name.Contains("bubble")).Select(sr => sr.gameObject));
       
        // Spawn order is shuffled, so the stars list, and with it any index-based travel order,
        // does not follow the hierarchy order.
        var shuffledGos = gos.Shuffle();
        foreach (var go in shuffledGos)
        {
            InstantiateStar(Star.Variety.Bone, go.transform.position, go);
        }

        return gos.Count;
    }

    public void ChangeCount(int pop, Star.Variety starVariety, Transform newStarPosition)
    {
        // Nothing to do when the count already matches and every star is already the requested
        // variety.
        if (pop == stars.Count && stars.All(s => s.variety == starVariety)) return;

        // A mixed or different variety forces a full rebuild: with 2 Anti stars and a request for
        // 3 Normal, all are destroyed and 3 Normal are spawned below.
        if (stars.Any(s => s.variety != starVariety))
        {
            // if we're turning these into a new Star.Variety, clear the existing ones
            foreach (var star in stars)
            {
                Destroy(star.gameObject);
            }

            stars.Clear();
        }
        else if(pop < stars.Count)
        {
            // Same variety with too many stars: the surplus is taken off the end, so 5 stars with
            // pop 3 destroys the last 2.
            var numToPop = stars.Count - pop;
            for (int i = numToPop - 1; i >= 0; i--)
            {
                var last = stars.PopLast();
                Destroy(last.gameObject);
            }
        }

        // Runs after either branch above, topping up to pop with new stars at newStarPosition.
        if (pop > stars.Count)
        {
            var numToPush = pop - stars.Count;
            for (int i = 0; i < numToPush; i++)
            {
                InstantiateStar(starVariety, newStarPosition.transform.position);
            }
        }
    }

    public void MatchDepth(Vector3 position)
    {
        foreach (var star in stars)
        {
            star.MatchDepth(position);
        }
    }

    public void SetAlpha(float alpha)
    {
        foreach (var star in stars)
        {
            star.SetAlpha(alpha);
        }
    }

    public void SetEmptyAlpha(float alpha)
    {
        foreach (var emptyStar in emptyStars)
        {
            emptyStar.GetComponentsInChildren<SVGRenderer>().SetAlphas(alpha);
        }
    }

    /// <summary>
    /// Stars are popped from the front until the list is empty; entries Unity already destroyed
    /// compare equal to null and are dropped without further work.
    /// </summary>
    public void ClearStars(bool callPathEnd = true)
    {
        Logging.LogInfo("Clear Stars");

        while (stars.Any())
        {
            var star = stars.PopFirst();

            if (star != null)
            {
                if (callPathEnd)
                {
                    // Lets the star fire its path-end work before it is destroyed, so listeners
                    // waiting on a landing are not left hanging.
                    star.MaybeCallOnPathEndEarly();
                }

                Destroy(star.gameObject);
            }
        }
    }

    public void ClearEmptyStars()
    {
        foreach (var emptyStar in emptyStars)
        {
            Destroy(emptyStar.gameObject);
        }
        emptyStars.Clear();
    }

    /// <summary>
    /// Each star i is delayed by interval times i; the returned Delay waits for the longest
    /// staggered duration, so a coroutine yielding it resumes once the last star has landed.
    /// </summary>
    public YieldInstruction TravelToPos(Vector3 position, float duration, float interval, Star.TangentHintState hintState, Action<Star> onStarComplete)
    {
        var maxDuration = 0f;
        for (var i = 0; i < stars.Count; i++)
        {
            var star = stars[i];
            var staggeredDuration = TravelSingleStar(star, position, duration, interval, hintState, i, false, false, onStarComplete);
            maxDuration = Mathf.Max(staggeredDuration, maxDuration);
        }

        // Set after the loop so every star above began from the previous state.
        state = Star.TangentHintState.Miracle;
        return new Delay(maxDuration); // should be duration + count * interval + randomized +/- interval/3
    }

    public YieldInstruction TravelToBeast(UIBeast beast, float duration)
    {
        if (beast == null)
        {
            Logging.LogError("travel to beast null \n", Environment.StackTrace);
        }

        foreach (var star in stars)
        {
            // Interval 0 makes the random jitter range zero, so all stars take exactly duration.
            TravelSingleStar(star, beast.transform.position, duration, 0, Star.TangentHintState.Beast, 0, false, false);
        }

        state = Star.TangentHintState.Beast;
        return new Delay(duration);
    }

    public YieldInstruction TravelToBeastStaggered(UIBeast beast, float duration, float interval, Action<Star> onStarComplete)
    {
        for (var i = 0; i < stars.Count; i++)
        {
            var star = stars[i];
            // Staggered by index and hidden on arrival, but the returned Delay covers only the
            // base duration, not the stagger.
            TravelSingleStar(star, beast.transform.position, duration, interval, Star.TangentHintState.Beast, i, false, true, onStarComplete);
        }
        
        state = Star.TangentHintState.Beast;
        return new Delay(duration);
    }

    public YieldInstruction TravelToPositionStaggered(Vector3 position, float duration, float interval, Action<Star> onStarComplete)
    {
        for (var i = 0; i < stars.Count; i++)
        {
            var star = stars[i];
            TravelSingleStar(star, position, duration, interval, Star.TangentHintState.Null, i, false, true, onStarComplete);
        }
        
        state = Star.TangentHintState.Null;
        return new Delay(duration);
    }

    /// <summary>
    /// Moves only the star at index, with no stagger; every star but the last gets a randomized
    /// time to target.
    /// </summary>
    public YieldInstruction TravelSingleStarToBeast(UIBeast beast, float duration, float interval, int index, bool lastStar, Action<Star> onStarComplete, Star.TangentHintState startTangent)
    {
        var star = stars[index];

        TravelSingleStar(star, beast.transform.position, duration, interval, startTangent, 0, !lastStar, true, onStarComplete);

        state = startTangent;
        return new Delay(duration);
    }

    // I don't even know what I'm doing anymore. Just won't randomize this time
    public YieldInstruction TravelToBeastsStaggered(IList<BeastCountDurations> destinations, bool hideOnTarget = false)
    {
        // Only Normal, Anti and Cursed groups are kept; any other group is logged and dropped
        // before stars are assigned.
        var normalOnly = destinations.Where(d => d.starVariety == Star.Variety.Normal || d.starVariety == Star.Variety.Anti || d.starVariety == Star.Variety.Cursed);
        if (normalOnly.Count() != destinations.Count)
        {
            Logging.LogError("Unsupported Star Variety found. Only Normal, Anti, and Cursed Stars supported here");
        }

        destinations = normalOnly.ToList();

        // Groups take consecutive stars: counts 3 and 2 send stars 0 to 2 to the first group and 3
        // to 4 to the second, so the stars list must hold at least the sum of the counts.
        var startIndex = 0;
        for (var u = 0; u < destinations.Count; u++)
        {
            var dest = destinations[u];
            for (var i = 0; i < dest.count; i++)
            {
                var star = stars[startIndex + i];

                if (dest.uiB != null)
                {
                    star.SetDestination(dest.uiB.position);
                }
                else
                {
                    star.SetDestination(star.transform.position);
                    star.SetTangents(Star.TangentHintState.Null, Star.TangentHintState.Null, false, true);
                }
                
                // Start should always be Miracle (set in  CollectDay/CollectMiracle)
                // ... except that sometimes it isn't

                // but we can't set the same thing repeatedly or the updateShader function gets called spuriously
                star.SetTangents(state, Star.TangentHintState.Beast, false, true);
                star.SetTimeToTarget(1f);
                // About 70% of stars get a more complicated curve so their paths do not look
                // alike.
                if (UnityEngine.Random.value < 0.7f)
                    star.ComplicateCurve();

                // reminder to use Action#operator== for null checks
                if (dest.onInit != null)
                {
                    dest.onInit(star);
                }

                // When this star lands, stop upating shaders, do the local onComplete, and activate this star
                star.onPathEnd += () =>
                {
                    // Handlers are cleared before the callbacks run, so a star reused later does
                    // not repeat this group's callbacks.
                    star.ClearOnPathEnd();
                    if (dest.onComplete != null)
                        dest.onComplete(star);
                    if (hideOnTarget)
                        star.gameObject.SetActive(false);

                    GameManager.instance.sfxManager.SetPlayingSoundPitchRelative("StarWhoosh", 1f);
                };

                star.StartMoving(dest.duration);
            }

            startIndex += dest.count;
        }

        state = Star.TangentHintState.Beast;
        // The returned Delay ends with the fastest group, not the slowest.
        return new Delay(destinations.Min(d => d.duration));
    }

    public YieldInstruction TravelToBeasts(UIBeast to1, int count1, UIBeast to2, int count2, float duration)
    {
        // A count mismatch is only logged; the loop still runs over every star, sending any index
        // of count1 or above to to2.
        if (count1 + count2 != stars.Count)
        {
            Logging.LogError("TravelToBeasts has a different count from star count. ", count1, " + ", count2, " != " + stars.Count);
        }

        for (var i = 0; i < stars.Count; i++)
        {
            var star = stars[i];
            var to = i < count1 ? to1.transform.position : to2.transform.position;
            TravelSingleStar(star, to, duration, 0, Star.TangentHintState.Beast, 0, false, false);
        }

        state = Star.TangentHintState.Beast;
        return new Delay(duration);
    }

    public YieldInstruction TravelToGuardianStaggered(UIWorldGuardian guardian, float duration)
    {
        for (var i = 0; i < stars.Count; i++)
        {
            var star = stars[i];
            var guardianPos = guardian.elementEffectMarker.transform.position;
            // Each star gets its own random interval with multiplier 1, so landings spread out;
            // every landing flashes the guardian's marker.
            TravelSingleStar(star, guardianPos, duration, GameManager.instance.uiManager.T(UnityEngine.Random.Range(0.1f, 0.5f)),
                Star.TangentHintState.Beast, 1, false, true,
                completeStar =>
                {
                    guardian.FlashElementEffectMarker();
                });
        }

        state = Star.TangentHintState.Beast;
        return new Delay(duration);
    }

    /// <summary>
    /// Only primes the tween; Update samples it each frame and applies the alpha to every star.
    /// </summary>
    public YieldInstruction FadeInStars(float duration)
    {
        Logging.LogInfo("fade in stars " + Time.frameCount);
        fadeInTween.running = true;
        fadeInTween.start = 0;
        fadeInTween.end = 1;
        fadeInTween.startTime = Time.time;
        fadeInTween.duration = new BaseDurational.Duration(duration, true);

        return new WaitForTween(fadeInTween);
    }

    /// <summary>
    /// Empty stars fade only up to half alpha, so they stay dimmer than real stars.
    /// </summary>
    public WaitForTween FadeInEmptyStars(float duration)
    {
        Logging.LogInfo("fade in empties " + Time.frameCount);
        fadeEmptyTween.running = true;
        fadeEmptyTween.start = 0f;
        fadeEmptyTween.end = 0.5f;
        fadeEmptyTween.startTime = Time.time;
        fadeEmptyTween.duration = new BaseDurational.Duration(duration, true);

        return new WaitForTween(fadeEmptyTween);
    }
    
    /// <summary>
    /// Shares fadeEmptyTween with FadeInEmptyStars, so calling either one restarts the tween and
    /// replaces any fade already running.
    /// </summary>
    public WaitForTween FadeOutEmptyStars(float duration)
    {
        Logging.LogInfo("fade out empties " + Time.frameCount);
        fadeEmptyTween.running = true;
        fadeEmptyTween.start = 0.5f;
        fadeEmptyTween.end = 0f;
        fadeEmptyTween.startTime = Time.time;
        fadeEmptyTween.duration = new BaseDurational.Duration(duration, true);

        return new WaitForTween(fadeEmptyTween);
    }

    /// <summary>
    /// Every enable asks the sound manager to play the whoosh again, and enabledStars records which
    /// stars are currently enabled.
    /// </summary>
    public void StarEnabled(Star star)
    {
        enabledStars.Add(star);

        GameManager.instance.sfxManager.PlayDefinitionWithName("StarWhoosh", 1f);
    }

    /// <summary>
    /// The whoosh stops only when the last enabled star is removed.
    /// </summary>
    public void StarDisabled(Star star)
    {
        enabledStars.Remove(star);
        
        if (enabledStars.Count == 0)
        {
            GameManager.instance.sfxManager.StopSoundEffect("StarWhoosh", -1f);
        }
    }
    
    /// <summary>
    /// Subscribe and unsubscribe are paired on enable and disable, so a disabled component does not
    /// get cancel callbacks; both calls skip the subscription when the manager or UI manager is
    /// missing.
    /// </summary>
    private void OnEnable()
    {
        if(GameManager.instance != null && GameManager.instance.uiManager != null)
            GameManager.instance.uiManager.onCancelUI += OnCancelUI;
    }
    
    private void OnDisable()
    {
        if(GameManager.instance != null && GameManager.instance.uiManager != null)
            GameManager.instance.uiManager.onCancelUI -= OnCancelUI;
    }

    /// <summary>
    /// On UI cancel, both fade tweens are handed to the UI manager to change their durations.
    /// </summary>
    void OnCancelUI()
    {
        GameManager.instance.uiManager.ChangeDuration(fadeInTween);
        GameManager.instance.uiManager.ChangeDuration(fadeEmptyTween);
    }

    /// <summary>
    /// Each tween is sampled at Time.time and its value is pushed to the matching stars while it
    /// runs.
    /// </summary>
    private void Update()
    {
        if (fadeInTween.running)
        {
            var fadingAlpha = fadeInTween.Update(Time.time);
            SetAlpha(fadingAlpha);
        }

        if (fadeEmptyTween.running)
        {
            var fadingAlpha = fadeEmptyTween.Update(Time.time);
            SetEmptyAlpha(fadingAlpha);
        }
    }

    /// <summary>
    /// The star curves from the shared state toward startTangent; the return value is what the
    /// caller should wait for.
    /// </summary>
    public float TravelSingleStar(Star star, Vector3 position, float duration, float interval, Star.TangentHintState startTangent, int intervalMultiplier, bool randomizeDuration, bool hideAtEnd, Action<Star> onStarComplete = null)
    {
        star.SetDestination(position);
        star.SetTangents(state, startTangent, false, true);
        if (!randomizeDuration)
        {
            star.SetTimeToTarget(1f);
        }
        else
        {
            star.SetTimeToTarget(UnityEngine.Random.Range(0.8f, 1f));
        }
      
        if (UnityEngine.Random.value < 0.7f)
            star.ComplicateCurve();

        // Duration is base plus stagger plus jitter within a third of interval: duration 1,
        // interval 0.3 and multiplier 2 give 1.6 plus a random amount in [-0.1, 0.1] passed
        // through uiManager.T.
        var staggeredDuration = duration + (interval * intervalMultiplier) +
                                   GameManager.instance.uiManager.T(UnityEngine.Random.Range(-interval / 3.0f, interval / 3.0f));
        star.StartMoving(staggeredDuration);

        if (hideAtEnd)
        {
            star.onPathEnd += () =>
            {
                star.gameObject.SetActive(false);
            };
        }

        if (onStarComplete != null)
        {
            star.onPathEnd += () =>
            {
                // This check runs when the star lands, so the caller's callback gets the star that
                // finished.
                if (onStarComplete != null)
                {
                    onStarComplete(star);
                }
            };
        }

        return staggeredDuration;
    }

    Star InstantiateStar(Star.Variety variety, StarSocket socket)
    {
        return InstantiateStar(variety, socket.transform.position);
    }

    /// <summary>
    /// Bone stars use the normal prefab; the source object goes to Init as maybeBone.
    /// </summary>
    Star InstantiateStar(Star.Variety variety, Vector3 position, GameObject maybeBone = null)
    {
        var maybeRightVariety = variety == Star.Variety.Anti ? antiStarPrefab :
                                variety == Star.Variety.Cursed ? cursedStarPrefab :
                                variety == Star.Variety.Bone ? starPrefab : starPrefab;

        var instantStar = Instantiate(maybeRightVariety, transform);
        var star = instantStar.GetComponent<Star>();
        star.Init(variety, maybeBone);

        stars.Add(star);
        // Z is taken from the container so every star shares its depth plane, whatever depth the
        // source position had.
        star.transform.position = position.WithZ(transform.position.z);
        star.transform.rotation = Quaternion.identity;

        return star;
    }

    void InstantiateEmptyStar(StarSocket socket)
    {
        var instantEmptyStar = Instantiate(emptyStarPrefab, transform);
        emptyStars.Add(instantEmptyStar);

        // Empty stars copy the socket's rotation, while real stars are reset to identity.
        instantEmptyStar.transform.position = socket.transform.position;
        instantEmptyStar.transform.rotation = socket.transform.rotation;
    }
}
