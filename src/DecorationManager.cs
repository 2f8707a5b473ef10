/*
 * Turns three region scores, land, air and sea, into how far each listed decoration is shown.
 * SetDecoration stores the scores and walks each region's list. For each item it computes a
 * proportion from the item's start and span, then calls Set on the decoration to animate over a
 * duration, or SetImmediate when the duration is null. Change offsets one region's score and
 * returns a Delay of the same duration for a coroutine to yield on. On enable the lists are
 * checked, the component subscribes to the game's reset event, and every region is set to zero; a
 * reset zeros them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class DecorationManager : MonoBehaviour
{
    /// <summary>
    /// One decoration bound to a score window: with the formula in SendDecorationMessages it first
    /// appears at score start and is fully on at start + span - 1, so start 10 and span 5 covers
    /// scores 10 through 14.
    /// </summary>
    [Serializable]
    public class DecorationItem
    {
        [Tooltip("Decoration Script")]
        public DecorationBase decoration;
        [Tooltip("Start score in region")]
        public int start;
        [Tooltip("Score range")]
        public int span;
    }

    public int debugLand;
    public int debugAir;
    public int debugSea;
    public float debugDuration;
    /// <summary>
    /// Last scores passed to SetDecoration; GetDisplayedScore reads them and Change adds to them.
    /// </summary>
    public int currentLand;
    public int currentAir;
    public int currentSea;
    public List<DecorationItem> landDecorations;
    public List<DecorationItem> airDecorations;
    public List<DecorationItem> seaDecorations;

    public int GetDisplayedScore(BeastModel.Element region)
    {
        if (region == BeastModel.Element.Air)
        {
            return currentAir;
        }
        if (region == BeastModel.Element.Land)
        {
            return currentLand;
        }
        if (region == BeastModel.Element.Sea)
        {
            return currentSea;
        }
        // Any element value other than the three regions throws.
        throw new Exception();
    }

    /// <summary>
    /// Only logs warnings for duplicate decoration references, null decorations and negative spans;
    /// the list itself is left unchanged and used as is.
    /// </summary>
    public void VerifyList(string listName, List<DecorationItem> list)
    {
        var repeatedItems = list
            .GroupBy(x => x.decoration)
            .Where(g => g.Count() > 1);
        foreach (var repeatedItem in repeatedItems)
        {
            Logging.LogWarning(repeatedItem.ToString() + " appears multiple times in " + listName, repeatedItem.Key);
        }
        foreach (var decoration in list)
        {
            if (decoration.decoration == null)
            {
                Logging.LogWarning(listName + " decoratiom item is null");
            }
            if (decoration.span < 0)
            {
                Logging.LogWarning(listName + " decoratiom item span is < 0");
            }
        }
    }

    public YieldInstruction Change(BeastModel.Element element, int pop, float duration)
    {
        // Only the named region gets the offset; the other two pass through unchanged, so every
        // call re-sends all three lists.
        var newPop = element == BeastModel.Element.Land ? currentLand + pop : currentLand;
        var newPopAir = element == BeastModel.Element.Air ? currentAir + pop : currentAir;
        var newPopSea = element == BeastModel.Element.Sea ? currentSea + pop : currentSea;
        SetDecoration(newPop, newPopAir, newPopSea, duration);
        // The returned Delay only carries the duration; the decorations animate on their own while
        // the caller waits on it.
        return new Delay(duration);
    }

    [ContextMenu("Set Debug Immediate")]
    public void DebugSetDecorationImmediate()
    {
        // A null duration selects SetImmediate for every item.
        SetDecoration(debugLand, debugAir, debugSea, null);
    }

    [ContextMenu("Set Debug")]
    public void DebugSetDecoration()
    {
        SetDecoration(debugLand, debugAir, debugSea, debugDuration);
    }

    public void SetDecoration(int land, int air, int sea, float? duration)
    {
        currentAir = air;
        currentLand = land;
        currentSea = sea;

        SendDecorationMessages(landDecorations, land, duration);
        SendDecorationMessages(airDecorations, air, duration);
        SendDecorationMessages(seaDecorations, sea, duration);
    }

    void OnEnable()
    {
        VerifyList("land", landDecorations);
        VerifyList("air", airDecorations);
        VerifyList("sea", seaDecorations);
        GameManager.instance.onResetGame += OnReset;
        // A duration of 0, not null, so this goes through Set rather than SetImmediate.
        SetDecoration(0, 0, 0, 0);
    }

    void OnDisable()
    {
        // Checks the instance before unsubscribing, whereas OnEnable uses it without a check.
        if (GameManager.instance != null)
        {
            GameManager.instance.onResetGame -= OnReset;
        }
    }

    private void OnReset()
    {
        SetDecoration(0, 0, 0, 0);
    }

    private static void SendDecorationMessages(List<DecorationItem> decorationItems, int newScore, float? duration)
    {
        foreach (var item in decorationItems)
        {
            // Worked values for start 10 and span 5: score 9 gives 0/5 = 0 (Off), score 12 gives
            // 3/5 = 0.6 (Semi at 0.6), score 14 gives 5/5 = 1 (On). The +1 makes a score equal to
            // start already partly shown, at 1/5.
            var proportion = (float)(newScore - (item.start)+1) / item.span;
            if (item.decoration == null)
            {
                continue;
            }
            else if (proportion <= 0)
            {
                if (duration == null)
                {
                    item.decoration.SetImmediate(DecorationBase.State.Off, 0);
                }
                else
                {
                    item.decoration.Set(DecorationBase.State.Off, 0, duration.Value);
                }
            }
            else if (proportion >= 1)
            {
                if (duration == null)
                {
                    item.decoration.SetImmediate(DecorationBase.State.On, 1);
                }
                else
                {
                    item.decoration.Set(DecorationBase.State.On, 1, duration.Value);
                }
            }
            else
            {
                if (duration == null)
                {
                    item.decoration.SetImmediate(DecorationBase.State.Semi, proportion);
                }
                else
                {
                    item.decoration.Set(DecorationBase.State.Semi, proportion, duration.Value);
                }
            }
        }
    }
}
