/*
 * Builds and animates a layered creature display under this object, either as stacked vector image
 * layers or as an animated root prefab whose first skin slot receives one prefab instance per
 * animation layer. SetParts picks a coroutine host and runs SetPartsCoroutine, which keeps the
 * root and layer objects whose prefab has not changed and picks plain or fabulous variants by a
 * fabulousness threshold. The animators array holds the root's animator at index 0 and layer i's
 * at i + 1. The play methods drive every animator at once and re-arm a flag that FixedUpdate uses
 * to raise onAnimFinished once and optionally start an idle or endangered state. Everything also
 * runs in edit mode, where objects are destroyed immediately instead of at frame end.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SVGImporter;
using System;
using UnitySpineImporter;

[ExecuteInEditMode]
public class BeastImageStack : MonoBehaviour
{
    public delegate void OnAnimFinished();
    /// <summary>
    /// Raised by FixedUpdate at most once until PlayAnimation, PlayAnimationThenIdle,
    /// PlayAnimationThenEndangered or SyncTime clears sentOnAnimFinished.
    /// </summary>
    public event         OnAnimFinished onAnimFinished;


    /// <summary>
    /// Image components of the non-animated path; their objects are destroyed when a definition
    /// switches to the animated path.
    /// </summary>
    public List<SVGImage> renderers;
    /// <summary>
    /// Index 0 is the root animator and index i + 1 belongs to animation layer i; entries may be
    /// null, and the whole array is null after a non-animated build.
    /// </summary>
    public Animator[]     animators;
    public GameObject     svgLayerPrefab;

    /// <summary>
    /// Last fabulousness passed to SetPartsCoroutine, compared against per-layer thresholds in
    /// IsLayerFab.
    /// </summary>
    public int  fabulousness;
    /// <summary>
    /// Read only at the start of SetPartsCoroutine, where it sets the x scale to -1 or 1.
    /// </summary>
    public bool flipped;
    /// <summary>
    /// Read only when SetAnimLayer instantiates a layer, so layers kept from an earlier build keep
    /// their colour.
    /// </summary>
    public bool cursed;
    /// <summary>
    /// Fabulousness used by the CreateFromBeastDefinition context-menu action.
    /// </summary>
    public int  beastStackFab = 6;

    [ContextMenuItem("CreateFromBeastDefinition", nameof(DebugCreateFromBeastDefinition))]
     public BeastDefinition debugCreateFromBeastDefinition;

    /// <summary>
    /// Set by PlayAnimationThenIdle and cleared by PlayAnimation and by FixedUpdate once it has
    /// started idle.
    /// </summary>
    public bool playIdleOnceFinished;

    [ContextMenuItem("Play Animation", nameof(DebugPlayAnimation))]
    [ContextMenuItem("Play Animation Then Idle", nameof(DebugPlayAnimationThenIdle))]
    public string debugPlayAnimationName;

    /// <summary>
    /// Prefabs behind the current objects, compared with the new definition so unchanged parts are
    /// not rebuilt.
    /// </summary>
    GameObject   currentRootPrefab;
    GameObject[] currentLayerPrefabs;

    /// <summary>
    /// parent is the transform of the root's first skin slot, under which every layer instance is
    /// placed.
    /// </summary>
    GameObject currentRootGO;
    GameObject[] currentLayerGOs;
    Transform parent;

    BeastDefinition prevBeast;

    /// <summary>
    /// Decides whether a layer uses its fabulous variant. Fabulousness 20 or more always wins, then
    /// snapFabulousness forces the plain variant, and only animated layers use per-layer
    /// thresholds. Example with thresholds [5, 10], fabulousness 7 and no snap: layer 0 is fabulous
    /// (5 &lt;= 7), layer 1 is plain, and layer 2 logs a warning and is plain.
    /// </summary>
    static bool IsLayerFab(int layer, int fabulousness, bool snapFabulousness, BeastDefinition beastDefinition, bool anim)
    {
        if (fabulousness >= 20)
        {
            return true;
        }

        if (snapFabulousness == true)
        {
            return false;
        }

        if (anim)
        {
            var spriteSwapAtFabulousness = beastDefinition.animSpriteSwapAtFabulousness;
            if (spriteSwapAtFabulousness.Count() > layer)
            {
                var swapFab = spriteSwapAtFabulousness[layer] <= fabulousness;
                return swapFab;
            }

            Logging.LogWarning($"spriteSwapAtFabulousness for {beastDefinition.uid} ({beastDefinition.uid}) doesn't have element {layer}");
            return false;
        }

        // Non-animated layers below fabulousness 20 are always plain.
        return false;
    }

    /// <summary>
    /// Disables each non-null animator without touching the finished or follow-up flags.
    /// </summary>
    public void StopAnimation()
    {
        if (animators == null)
        {
            return;
        }

        foreach (var animator in animators)
        {
            if (animator != null)
            {
                animator.enabled = false;
            }
        }
    }

    /// <summary>
    /// Restarts every animator on the state, re-arms the finished event and cancels both pending
    /// follow-ups.
    /// </summary>
    public void PlayAnimation(string stateName)
    {
        if (animators == null)
        {
            return;
        }

        foreach (var animator in animators)
        {
            PlayAnimation(animator, stateName);
        }

        sentOnAnimFinished = false;
        playEndangeredOnceFinished = false;
        playIdleOnceFinished = false;
    }

    /// <summary>
    /// Leaves a pending endangered follow-up in place. If both are pending, FixedUpdate plays idle
    /// first, and that PlayAnimation call clears the endangered flag, so idle wins.
    /// </summary>
    public void PlayAnimationThenIdle(string stateName)
    {
        if (animators == null)
        {
            return;
        }

        foreach (var animator in animators)
        {
            PlayAnimation(animator, stateName);
        }

        sentOnAnimFinished = false;
        playIdleOnceFinished = true;
    }

    /// <summary>
    /// Set by PlayAnimationThenEndangered; FixedUpdate then plays "endangeredidle" once the
    /// finished event fires.
    /// </summary>
    bool playEndangeredOnceFinished = false;
    /// <summary>
    /// Leaves a pending idle follow-up in place, and idle then takes precedence in FixedUpdate.
    /// </summary>
    public void PlayAnimationThenEndangered(string stateName)
    {
        if (animators == null)
        {
            return;
        }

        foreach (var animator in animators)
        {
            PlayAnimation(animator, stateName);
        }

        sentOnAnimFinished = false;
        playEndangeredOnceFinished = true;
    }

    /// <summary>
    /// Restarts idle on each active animator unless its layer-0 state is "pop" and not yet past its
    /// end. Example: pop at normalizedTime 0.6 is left alone, while pop at 1.2 switches to idle.
    /// Neither the finished flag nor the follow-ups change.
    /// </summary>
    public void PlayIdleAnimationIfNotPopping()
    {
        if (animators == null)
        {
            return;
        }

        foreach (var animator in animators)
        {
            if (animator != null && animator.gameObject.activeInHierarchy)
            {
                var currentState = animator.GetCurrentAnimatorStateInfo(0);
                bool notPopping =  currentState.IsName("pop")==false || 1f < (currentState.normalizedTime);
                if (notPopping)
                {
                    PlayAnimation(animator, "idle");
                }
            }
        }
    }

    /// <summary>
    /// Freezes every animator; the next PlayAnimation call sets speed back to 1.
    /// </summary>
    [ContextMenu("Set Animator Speed Zero")]
    public void SetAnimatorSpeedZero()
    {
        if (animators == null)
        {
            return;
        }

        foreach (var animator in animators)
        {
            if (animator != null)
            {
                animator.speed = 0;
            }
        }
    }

    /// <summary>
    /// Sets each active animator's time to zero and re-arms the finished event.
    /// </summary>
    [ContextMenu("Sync Animation Time")]
    public void SyncTime()
    {
        if (animators == null)
        {
            return;
        }

        foreach (var animator in animators)
        {
            if (animator != null && animator.gameObject.activeInHierarchy)
            {
               animator.SetTime(0.0f);
            }
        }

        sentOnAnimFinished = false;
    }

    /// <summary>
    /// bd must not be null here, because isLegendary is read before the coroutine's null branch;
    /// legendary definitions snap to their plain layers below fabulousness 20.
    /// </summary>
    public void SetParts(BeastDefinition bd,  int fabulousness)
    {
        SetParts(bd: bd, fabulousness: fabulousness, snapFabulousness: bd.isLegendary, onChangedLayer: null, canWorkInBackground: false, coroutineContext: null);
    }

    /// <summary>
    /// Fabulous beasts pass 20, which makes every layer fabulous in IsLayerFab. Others pass
    /// startChangeAfterPop with snapping, so all layers stay plain unless that value is 20 or more;
    /// for example 8 gives all plain and 25 gives all fabulous.
    /// </summary>
    public void SetPartsFromBeastDefinitionPersisted(BeastDefinitionPersisted beast, bool canWorkInBackground = false,  System.Action onSet = null, MonoBehaviour coroutineContext = null)
    {
        if (beast.isFabulous)
        {
            SetParts(beast.beastDefinition, fabulousness: 20, snapFabulousness: true,  onChangedLayer: null, canWorkInBackground: canWorkInBackground, onSet: onSet, coroutineContext: coroutineContext);
        }
        else
        {
            SetParts(beast.beastDefinition, beast.beastDefinition.startChangeAfterPop, true, null, canWorkInBackground: canWorkInBackground,  onSet: onSet, coroutineContext: coroutineContext);
        }
    }

    /// <summary>
    /// Uses the given host, or GameManager's when this component is inactive, since Unity refuses
    /// to start a coroutine on an inactive object. Without canWorkInBackground the coroutine never
    /// yields, so the whole build completes inside this call.
    /// </summary>
    public void SetParts(BeastDefinition bd, int fabulousness, bool snapFabulousness, Action<Animator> onChangedLayer = null, bool canWorkInBackground = false, System.Action onSet = null,  MonoBehaviour coroutineContext = null)
    {
        if (coroutineContext != null)
        {
            coroutineContext.StartCoroutine(SetPartsCoroutine(bd, fabulousness, snapFabulousness, onChangedLayer: onChangedLayer, canWorkInBackground: canWorkInBackground, onSet: onSet));
        }
        else if (isActiveAndEnabled == false)
        {
            GameManager.instance.StartCoroutine(SetPartsCoroutine(bd, fabulousness, snapFabulousness, onChangedLayer: onChangedLayer, canWorkInBackground: canWorkInBackground, onSet: onSet));
        }
        else
        {
            StartCoroutine(SetPartsCoroutine(bd, fabulousness, snapFabulousness, onChangedLayer: onChangedLayer, canWorkInBackground: canWorkInBackground, onSet: onSet));
        }
    }

    bool sentOnAnimFinished;

    /// <summary>
    /// anyNotCompleted ends up true, meaning the animation counts as finished, when every active
    /// animator's layer-0 state has reached normalizedTime 1. It is also true as soon as a third
    /// finished animator is met in array order, whatever came before, or when there are no active
    /// animators at all. Looping states exceed 1 after their first pass and therefore count as
    /// finished.
    /// </summary>
    void FixedUpdate()
    {
        if (animators != null && sentOnAnimFinished == false)
        {
            var anyNotCompleted =true;
            int completed = 0;
            foreach (var animator in animators)
            {
                if (animator != null && animator.gameObject.activeInHierarchy)
                {
                    var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                    if (stateInfo.normalizedTime < 1.0f)
                    {
                        anyNotCompleted = false;
                    }
                    else
                    {
                        completed++;
                        if (completed > 2)
                        {
                            anyNotCompleted = true;
                            break;
                        }
                    }
                }
            }

            if (anyNotCompleted)
            {
                if (onAnimFinished != null)
                {
                    onAnimFinished();
                }

                sentOnAnimFinished = true;
            }

            // The follow-up starts in the same tick as the event. Its PlayAnimation call clears
            // sentOnAnimFinished, so the event fires again when the follow-up state ends.
            if (anyNotCompleted && playIdleOnceFinished)
            {
                PlayAnimation("idle");
                playIdleOnceFinished = false;
            }

            if (anyNotCompleted && playEndangeredOnceFinished)
            {
                PlayAnimation("endangeredidle");
                playEndangeredOnceFinished = false;
            }
        }
    }

    /// <summary>
    /// With canWorkInBackground the coroutine waits one frame first and then yields after each
    /// destroy or instantiate, spreading the rebuild over frames.
    /// </summary>
    IEnumerator SetPartsCoroutine(BeastDefinition bd, int fabulousness, bool snapFabulousness,  Action<Animator> onChangedLayer = null, bool canWorkInBackground = false, System.Action onSet = null)
    {
        if(canWorkInBackground) yield return null;

        this.fabulousness = fabulousness;
        transform.localScale = new Vector3(flipped? -1 : 1, 1, 1);

        // A null definition empties this object and forgets every cached reference; yield break
        // skips onSet.
        if (bd == null)
        {
            Clear();
            currentLayerGOs    = null;
            currentLayerPrefabs    = null;
            currentRootGO    = null;
            parent = null;
            currentRootPrefab = null;
            yield break;
        }
        else if (bd.useAnim)
        {
            // Animated path: image layers left by a non-animated build are destroyed first.
            foreach (var renderer in renderers)
            {
                if (renderer != null)
                {
                    if(Application.isPlaying)
                    {
                        Destroy(renderer.gameObject);
                    }
                    else
                    {
                        DestroyImmediate(renderer.gameObject);
                    }
                }
            }

            renderers.Clear();

            // One slot more than the layer count, for the root animator.
            if (animators == null)
            {
                animators = new Animator[bd.animLayers.Count+1];
            }
            else if (animators.Any() == false)
            {
                // fix for bug where animators array has been cleared but not replaced with a new instance and count = 0, leading to index errors when writing to array values
                animators = new Animator[bd.animLayers.Count+1];
            }

            // An unchanged root prefab keeps the root and its layer instances; only differing
            // layers are replaced further down.
            if (currentRootPrefab == bd.rootAnim)
            {
            }
            else
            {
                // The root prefab needs a SkinController with at least one slot, or the parent
                // lookup below throws.
                var rootGO = Instantiate(bd.rootAnim);
                currentRootPrefab = bd.rootAnim;
                if (currentRootGO != null)
                {
                    if(Application.isPlaying)
                    {
                        Destroy(currentRootGO);
                    }
                    else
                    {
                        DestroyImmediate(currentRootGO);
                    }
                }
                currentRootGO = rootGO;

                parent = rootGO.GetComponentInChildren<SkinController>().slots[0].gameObject.transform;

                rootGO.transform.SetParent(this.transform);
                rootGO.transform.localPosition = new Vector3(0, 0, 0);
                rootGO.transform.localScale = new Vector3(8, 8, 8);
                rootGO.transform.localRotation = Quaternion.identity;
                animators[0] = rootGO.GetComponentInChildren<Animator>();

                // Empties the slot so it holds only the layer instances created by SetAnimLayer.
                if (parent != null)
                {
                    var childCount = parent.childCount;
                    // The loop walks backwards by index over a count taken beforehand, so removed
                    // children do not shift the ones still to be visited.
                    for (int i=childCount-1; i>=0; i--)
                    {
                        if (parent != null)
                        {
                            var child = parent.GetChild(i);
                            if(Application.isPlaying)
                            {
                                Destroy(child.gameObject);
                            }
                            else
                            {
                                DestroyImmediate(child.gameObject);
                            }
                            if(canWorkInBackground) yield return null;
                        }
                    }
                }

                // Clearing this forces the array rebuild below, so every layer is instantiated
                // under the new slot.
                currentLayerGOs = null;
            }

            // The root may have been kept while parent is null, so the slot is looked up again
            // from the cached root or from this object's first child.
            if (parent == null)
            {
                GameObject root = null;
                if (currentRootGO != null)
                {
                    root = currentRootGO;
                }
                else if (this.transform.childCount > 0)
                {
                    root = this.transform.GetChild(0).gameObject;
                }
                else
                {
                    Logging.LogError("1 failure setting parent for ", bd.uid);
                }

                if (root != null)
                {
                    if (root.GetComponentInChildren<SkinController>() != null)
                    {
                        if (root.GetComponentInChildren<SkinController>().slots[0] != null)
                        {
                            parent = this.transform.GetChild(0).GetComponentInChildren<SkinController>().slots[0].gameObject.transform;
                        }
                        else
                        {
                            Logging.LogError("3 failure setting parent for ", bd.uid);
                        }
                    }
                    else
                    {
                        Logging.LogError("2 failure setting parent for ", bd.uid);
                    }
                }
            }

            // The arrays are rebuilt when missing or when their sizes no longer match the layer
            // count. Old layer objects are destroyed and the root animator is carried over to
            // index 0. The all-null prefab array makes SetAnimLayer instantiate every non-null
            // layer.
            if (currentLayerPrefabs == null || currentLayerGOs == null
                                            || currentLayerPrefabs.Count() != bd.animLayers.Count
                                            || currentLayerGOs.Count() != bd.animLayers.Count
                                            || animators.Count() != bd.animLayers.Count + 1)
            {
                currentLayerPrefabs = new GameObject[bd.animLayers.Count];

                if(currentLayerGOs != null)
                {
                    foreach(var go in currentLayerGOs)
                    {
                        if (go != null)
                        {
                            if(Application.isPlaying)
                            {
                                Destroy(go);
                            }
                            else
                            {
                                DestroyImmediate(go);
                            }
                        }
                        if(canWorkInBackground) yield return null;
                    }
                }

                currentLayerGOs = new GameObject[bd.animLayers.Count];
                var anim0 = animators[0];
                this.animators = new Animator[bd.animLayers.Count+1];
                this.animators[0] = anim0;
            }


            for (int i = 0; i < bd.animLayers.Count; i++)
            {
                // The fabulous variant is used only when fabulousAnimLayers is non-empty; it then
                // needs an entry for every index that IsLayerFab accepts.
                var layer = IsLayerFab(i, fabulousness, snapFabulousness, bd,  anim: true) && bd.fabulousAnimLayers.Any() ? bd.fabulousAnimLayers[i] : bd.animLayers[i];
                // Yields only when a layer was actually instantiated, so unchanged layers cost no
                // frame.
                bool neededChanging = SetAnimLayer(bd, layer, i, onChangedLayer);
                if(neededChanging && canWorkInBackground) yield return null;
            }
        }
        else
        {
            // Non-animated path: animator objects are destroyed and caches dropped, then Clear
            // removes the remaining children, so each build starts from an empty transform.
            if(animators != null)
            {
                foreach (var animator in animators)
                {
                    if (animator != null)
                    {
                        if(Application.isPlaying)
                        {
                            Destroy(animator.gameObject);
                        }
                        else
                        {
                            DestroyImmediate(animator.gameObject);
                        }
                    }
                }
            }

            animators = null;
            currentRootPrefab = null;
            currentLayerPrefabs = null;

            renderers.Clear();
            Clear();

            for (int i = 0; i < bd.layers.Count; i++)
            {
            Logging.LogInfo($"instantiate layer {i} at {Time.renderedFrameCount}", this);

                // Below fabulousness 20 IsLayerFab is always false here, so fabulousLayers is
                // indexed only at 20 or more.
                var layer = IsLayerFab(i, fabulousness, snapFabulousness, bd, anim: false) ? bd.fabulousLayers[i] : bd.layers[i];
                // A null layer is skipped but still uses up its index, leaving a depth gap.
                if(layer == null) continue;

                var imageGO = Instantiate(svgLayerPrefab);

                imageGO.transform.SetParent(this.transform);
                // Later layers sit nearer the camera: layer 0 at z 0, layer 3 at z -0.3.
                imageGO.transform.localPosition = new Vector3(0, 0, i * -0.1f);
                imageGO.transform.localScale = Vector3.one;
                imageGO.name = layer.name;

                var renderer = imageGO.GetComponent<SVGImage>();

                renderer.vectorGraphics = layer;

                renderers.Add(renderer);

                // Zero offsets stretch the image rect to fill its parent.
                imageGO.GetRectTransform().offsetMax = Vector2.zero;
                imageGO.GetRectTransform().offsetMin = Vector2.zero;
                if(canWorkInBackground) yield return null;
            }
        }


        // Runs only after a full build; the null-definition branch returns before this.
        if(onSet != null)
        {
            onSet();
        }
    }

    /// <summary>
    /// Null or inactive animators are skipped. Speed 1 undoes SetAnimatorSpeedZero, and layer -1
    /// with normalizedTime 0 restarts the named state from its beginning.
    /// </summary>
    void PlayAnimation(Animator animator, string stateName)
    {
        if (animator != null && animator.gameObject.activeInHierarchy)
        {
            animator.speed = 1;
            if(animator.runtimeAnimatorController == null)
            {
                Logging.LogWarning("trying to play ", stateName, " on ", name, " but no controller assigned");
            }

            animator.Play(stateName, layer: -1, normalizedTime: 0.0f);
        }
    }

    /// <summary>
    /// Returns true only when a new instance was created. A layer whose prefab is unchanged is left
    /// alone, and a null prefab destroys the old instance and leaves the slot empty.
    /// </summary>
    bool SetAnimLayer(BeastDefinition bd, GameObject layer, int i, Action<Animator> onChangedLayer = null)
    {
        if (currentLayerPrefabs[i] != layer)
        {
            currentLayerPrefabs[i] = layer;
            if (currentLayerGOs[i] != null)
            {
                if(Application.isPlaying)
                {
                    Destroy(currentLayerGOs[i].gameObject);
                }
                else
                {
                    DestroyImmediate(currentLayerGOs[i].gameObject);
                }
            }
            if (layer == null)
            {
                return false;
            }

            var layerGO = Instantiate(layer);
            currentLayerGOs[i] = layerGO;

            layerGO.transform.SetParent(parent);
            layerGO.transform.localPosition = new Vector3(0, 0, i * -0.1f);
            layerGO.transform.localScale = Vector3.one;
            // Orders layer instances under the slot by their index.
            layerGO.transform.SetSiblingIndex(i + 1);

            if (cursed)
            {
                // Inactive images are included, so parts shown later are tinted too.
                foreach (var image in layerGO.GetComponentsInChildren<SVGImage>(true))
                {
                    image.color = new Color(0.5f, 1f, 0.5f);
                }
            }

            var anim               = layerGO.GetComponentInChildren<Animator>();
            animators[i + 1] = anim;

            // Receives the new layer's animator, which is null if the prefab has none.
            if (onChangedLayer != null)
            {
                Logging.LogInfo("changed layer " + layer + ", running Action");
                onChangedLayer(anim);
            }

            return true;
        }

        return false;
    }

    void Clear()
    {
        // Walks backwards so removing children does not shift the indices still to visit; in play
        // mode Destroy is deferred to the end of the frame.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            if(Application.isPlaying)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
            else
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Context-menu handlers that feed the inspector debug fields into the public methods.
    /// </summary>
    void DebugCreateFromBeastDefinition()
    {
        SetParts(debugCreateFromBeastDefinition, beastStackFab);
    }

    void DebugPlayAnimation()
    {
        PlayAnimation(debugPlayAnimationName);
    }

    void DebugPlayAnimationThenIdle()
    {
        PlayAnimationThenIdle(debugPlayAnimationName);
    }

}
