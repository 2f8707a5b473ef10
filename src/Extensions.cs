/*
 * Holds standalone static helpers with no shared state. Enum helpers build localisation keys from
 * the enum's name and convert between Element and ElementEffect by their underlying int. The list
 * helpers use a List as a queue at both ends, or return a shuffled copy or a random pick drawn
 * with UnityEngine.Random. The colour helpers copy the colour, change alpha and assign it back.
 * The animator helpers read or seek the current state of layer 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension methods shared across the game: enum names, list and collection helpers, alpha and colour setters,
/// transform and vector helpers, and animator timing.
/// </summary>
public static class Extensions
{
    // Enums

    public static string GetName(this PieceManager.Piece piece)
    {
        // The key is the prefix plus the enum's ToString, so a piece named X looks up
        // "piece.name.X".
        return Localizer.Value("piece.name." + piece);
    }

    public static string GetName(this BeastModel.Element element)
    {
        return Localizer.Value("element.name." + element);
    }

    public static string GetName(this CardDefinition.CardAction cardAction)
    {
        return Localizer.Value("card.name." + cardAction);
    }

    public static string GetUpperName(this CardDefinition.CardAction cardAction)
    {
        // Upper-casing with the invariant culture keeps the result the same whatever the device's
        // culture is.
        return cardAction.GetName().ToUpperInvariant();
    }

    public static string CollapseSoundEffectDefinitionName(this GameManager.GameType gameType)
    {
        return gameType == GameManager.GameType.Coop ? "CoopCollapse" : "CompetitiveCollapse";
    }

    public static bool IsCoreBeast(this PieceManager.Piece piece)
    {
        // The test compares underlying values, so a piece is core when its value is not above
        // CreatureAir2's. Reordering the enum changes which pieces qualify.
        return piece <= PieceManager.Piece.CreatureAir2;
    }

    public static BeastModel.Element AsElement(this BeastModel.ElementEffect elementEffect)
    {
        // Fire has no Element counterpart, so it throws instead of casting to an unrelated value.
        if (elementEffect == BeastModel.ElementEffect.Fire) {
            throw new ArgumentException("Fire is not an element of the world");
        }
        // The cast keeps the int, so the members the two enums share must have the same numbers.
        return (BeastModel.Element)(int)elementEffect;
    }

    public static BeastModel.ElementEffect AsElementEffect(this BeastModel.Element element)
    {
        // This direction has no check: every Element maps to the ElementEffect with the same int.
        return (BeastModel.ElementEffect)(int)element;
    }

    // Collections

    public static T PickRandom<T>(this IEnumerable<T> source)
    {
        // An IList source is used as it is, and anything else is copied once so it can be counted
        // and indexed. The integer Random.Range excludes its maximum, so the index runs from 0 to
        // Count - 1. An empty source gives default(T).
        var list = source as IList<T> ?? source.ToList();
        return list.Count == 0 ? default(T) : list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static List<T> Shuffle<T>(this List<T> list)
    {
        // This is a Fisher–Yates shuffle on a copy, so the caller's list is left in its order. j
        // runs from 0 to i inclusive, for example 0 to 4 when i is 4.
        var shuffled = new List<T>(list);
        for (int i = shuffled.Count - 1; i > 0; i--) {
            int j = UnityEngine.Random.Range(0, i + 1);
            T swap = shuffled[i];
            shuffled[i] = shuffled[j];
            shuffled[j] = swap;
        }
        return shuffled;
    }

    public static IEnumerable<T> RepeatIndefinitely<T>(this IEnumerable<T> source)
    {
        // The source is read once into a list. An empty source ends at once instead of looping
        // forever. Otherwise the sequence never ends, so callers must bound it, for example with
        // Take.
        var items = source.ToList();
        if (items.Count == 0) {
            yield break;
        }
        while (true) {
            foreach (var item in items) {
                yield return item;
            }
        }
    }

    public static T PopFirst<T>(this List<T> list)
    {
        // On an empty list the indexer throws. RemoveAt(0) shifts every remaining item down.
        T first = list[0];
        list.RemoveAt(0);
        return first;
    }

    public static T PopLast<T>(this List<T> list)
    {
        T last = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
        return last;
    }

    public static void PushFirst<T>(this List<T> list, T item)
    {
        list.Insert(0, item);
    }

    public static void PushLast<T>(this List<T> list, T item)
    {
        list.Add(item);
    }

    // Alpha and colour

    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        // Color is a struct, so changing graphic.color.a directly would only change a copy. The
        // copy is changed and then assigned back.
        var c = graphic.color;
        c.a = alpha;
        graphic.color = c;
    }

    public static void SetAlpha(this SVGRenderer renderer, float alpha)
    {
        var c = renderer.color;
        c.a = alpha;
        renderer.color = c;
    }

    public static void SetAlpha(this SpriteRenderer renderer, float alpha)
    {
        var c = renderer.color;
        c.a = alpha;
        renderer.color = c;
    }

    public static float GetAlpha(this SVGRenderer renderer)
    {
        return renderer.color.a;
    }

    public static void SetAlphas(this SVGRenderer[] renderers, float alpha)
    {
        foreach (var r in renderers) {
            r.SetAlpha(alpha);
        }
    }

    public static void SetAlphas(this SVGImage[] images, float alpha)
    {
        foreach (var i in images) {
            i.SetAlpha(alpha);
        }
    }

    public static void SetColors(this SVGRenderer[] renderers, Color color)
    {
        foreach (var r in renderers) {
            r.color = color;
        }
    }

    public static void SetConstantEmissionRate(this ParticleSystem particles, float rate)
    {
        // The emission module is a struct that writes through to its particle system, so no
        // assignment back is needed.
        var emission = particles.emission;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(rate);
    }

    // Transforms

    public static RectTransform GetRectTransform(this GameObject gameObject)
    {
        // When the transform is a plain Transform and not a RectTransform, the result is null.
        return gameObject.transform as RectTransform;
    }

    public static RectTransform GetRectTransform(this Component component)
    {
        return component.transform as RectTransform;
    }

    /// <summary>
    /// Whether any part of the rect lies within the canvas's rect.
    /// </summary>
    public static bool IsOnScreen(this RectTransform rectTransform, Canvas canvas)
    {
        var canvasRect = canvas.GetRectTransform();
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        // The bottom-left and top-right world corners are brought into the canvas's local space to
        // compare with its rect.
        var min = canvasRect.InverseTransformPoint(corners[0]);
        var max = canvasRect.InverseTransformPoint(corners[2]);
        // Min and Max put the two points in order, so the size is never negative even when the
        // rect is flipped.
        var rect = new Rect(Vector2.Min(min, max), Vector2.Max(min, max) - Vector2.Min(min, max));
        return rect.Overlaps(canvasRect.rect);
    }

    public static void SetScale(this Transform transform, float scale)
    {
        transform.localScale = new Vector3(scale, scale, scale);
    }

    public static void SetXYScale(this Transform transform, float scale)
    {
        transform.localScale = new Vector3(scale, scale, transform.localScale.z);
    }

    public static Transform FindChildByPath(this Transform transform, IEnumerable<string> path)
    {
        foreach (var name in path) {
            // A missing segment returns null instead of calling Find on null. An empty path
            // returns the starting transform.
            if (transform == null) {
                return null;
            }
            transform = transform.Find(name);
        }
        return transform;
    }

    /// <summary>
    /// The nearest component of that type on the transform's parents, not on the transform itself.
    /// </summary>
    public static T GetComponentInAncestors<T>(this Transform transform) where T : Component
    {
        // GetComponentInParent also searches the object it is called on, so starting at the parent
        // leaves out the transform's own components.
        return transform.parent == null ? null : transform.parent.GetComponentInParent<T>();
    }

    // Vectors

    public static Vector3 WithX(this Vector3 v, float x)
    {
        return new Vector3(x, v.y, v.z);
    }

    public static Vector3 WithY(this Vector3 v, float y)
    {
        return new Vector3(v.x, y, v.z);
    }

    public static Vector3 WithZ(this Vector3 v, float z = 0f)
    {
        return new Vector3(v.x, v.y, z);
    }

    public static Vector3 WithXY(this Vector3 v, Vector2 xy)
    {
        return new Vector3(xy.x, xy.y, v.z);
    }

    public static Vector3 WithXY(this Vector3 v, float x, float y)
    {
        return new Vector3(x, y, v.z);
    }

    public static Vector2 xy(this Vector3 v)
    {
        return new Vector2(v.x, v.y);
    }

    // Animators

    public static bool IsPlaying(this Animator animator, string stateName)
    {
        var state = animator.GetCurrentAnimatorStateInfo(0);
        // normalizedTime passes 1 once a state has finished a full cycle. The result is false
        // after a non-looping state ends, and also after a looping one's first pass.
        return state.IsName(stateName) && state.normalizedTime < 1f;
    }

    public static float GetNormalizedTime(this Animator animator)
    {
        return animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
    }

    public static void SetNormalizedTime(this Animator animator, float normalizedTime)
    {
        // Restarts the current state of layer 0 at the given point, found by its short name hash.
        animator.Play(animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, normalizedTime);
    }
}
