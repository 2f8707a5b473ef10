/*
 * Evaluates an ordered list of serializable count conditions, such as how many beasts or placed
 * pieces match a filter, against fixed numbers. EvaluateConditions walks the list, asks
 * EvaluateCondition for each count and compares it with the condition's operator.
 * EvaluateCondition picks the enum for the category and calls one of two GetCollectionCount
 * overloads. Those overloads filter either the game's beast collections or the placed tower
 * pieces. The last filtered sequence and its enum type are kept in fields, so a FilterByAbove
 * condition narrows the result of the condition before it. Both fields keep their values between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class PrerequisiteActions
{
    /// <summary>
    /// Order matters: a FilterByAbove entry filters whatever the entry before it produced, so
    /// reordering entries changes the counts.
    /// </summary>
    [SerializeField] private List<Condition> _listOfConditions = new List<Condition>();
    
    /// <summary>
    /// Counts only the first condition, which also overwrites both caches. LINQ First throws
    /// InvalidOperationException when the list is empty.
    /// </summary>
    public int TotalTowardsRequirementsMet()
    {
        return EvaluateCondition(_listOfConditions.First());
    }

    /// <summary>
    /// The first condition's comparison value, which TotalTowardsRequirementsMet is set against
    /// without applying op.
    /// </summary>
    public int TotalRequired()
    {
        return _listOfConditions.First().comparison;
    }

    /// <summary>
    /// Holds the last filtered sequence from either overload, as object because it is either
    /// IEnumerable&lt;Beast&gt; or IEnumerable&lt;PieceData&gt;. The Where chain is lazy, so each
    /// later Count re-runs the whole chain.
    /// </summary>
    object _cachedList = null;
    /// <summary>
    /// Enum type of the last evaluated condition, which a following FilterByAbove condition
    /// inherits.
    /// </summary>
    Type _cachedEnumType = null;
    /// <summary>
    /// Returns true when requirements are not RequirementsOn or the list is empty. Otherwise it
    /// returns false at the first comparison that fails.
    /// </summary>
    public bool EvaluateConditions()
    {
        if (GameManager.instance.persistenceManager.respectLegendaryRequirements == GameManager.LegendaryRequirements.RequirementsOn)
        {
            foreach (Condition condition in _listOfConditions)
            {
                // The count is taken before the category check, so the caches are updated even for
                // a SpecialAddOn condition.
                int count = EvaluateCondition(condition);
                // A SpecialAddOn condition decides the result at once: the MobyBrick value returns
                // the player's flag and any other value returns false. Conditions after it are not
                // evaluated.
                if (condition.category == Category.SpecialAddOn)
                {
                    switch ((SpecialAddOnConditions) condition.condition)
                    {
                        case SpecialAddOnConditions.MobyBrick:
                            return GameManager.instance.playerManager.currentPlayer.metMobyBrickRequirement;
                        default:
                            return false;
                    }
                }

                // Count is the left operand: count 4 with GreaterEqual and comparison 3 gives 4 >=
                // 3, which is true.
                bool met = sOperatorDictionary[condition.op](count, condition.comparison);
                
                if (!met)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns 0 for an enum type with no branch here, such as SpecialAddOnConditions. Example:
    /// BeastsCurrentPlayer/TypeLand gives the player's land beasts, and a following
    /// FilterByAbove/ExtinctAny counts only the extinct ones among them.
    /// </summary>
    public int EvaluateCondition(Condition condition)
    {
        Type enumType = condition.category == Category.FilterByAbove ? _cachedEnumType : null;
        int result = 0;
        bool useCachedList = true;

        // enumType carries the previous condition's type only for FilterByAbove; otherwise this
        // branch runs and useCachedList ends up false.
        if (enumType == null || condition.category != Category.FilterByAbove)
        {
            enumType = GetConditionEnum(condition.category);
            useCachedList = false;
        }
        // Stored so the next condition can inherit it if that condition is FilterByAbove.
        _cachedEnumType = enumType;

        if (enumType == typeof(TowerConditions))
        {   
            result = GetCollectionCount((TowerConditions) condition.condition, useCachedList);
        }
        else if (enumType == typeof(BeastConditions))
        {
            // Only BeastsAny counts all beasts. Other categories use the current player's beasts,
            // unless a cached list replaces that source.
            bool currentPlayer = !(condition.category == Category.BeastsAny);

            result = GetCollectionCount((BeastConditions) condition.condition, currentPlayer, useCachedList);
        }
        
        return result;
        
    }

    private int GetCollectionCount(BeastConditions condition, bool currentPlayer, bool useCached = false)
    {
        // With nothing cached, the count falls back to the fresh source even when filtering was
        // asked for.
        useCached = useCached && _cachedList != null;

        IEnumerable<Beast> collectionToCheck = !currentPlayer
            ? GameManager.instance.beastModel.beasts
            : GameManager.instance.playerManager.currentPlayer.GetBeasts();

        if (useCached)
        {
            collectionToCheck = (IEnumerable<Beast>) _cachedList;
        }
        
        // Any, and any value without a case, leave the sequence unfiltered.
        switch (condition)
        {
            case BeastConditions.Any:
                break;
            
            case BeastConditions.TypeLand:
                collectionToCheck = collectionToCheck.Where(b => b.element == BeastModel.Element.Land);
                break;
            case BeastConditions.TypeSea:
                collectionToCheck = collectionToCheck.Where(b => b.element == BeastModel.Element.Sea);
                break;
            case BeastConditions.TypeAir:
                collectionToCheck = collectionToCheck.Where(b => b.element == BeastModel.Element.Air);
                break;
            case BeastConditions.ExtinctAny:
                collectionToCheck = collectionToCheck.Where(b => b.extinct);
                break;
            case BeastConditions.ExtinctJealous:
                collectionToCheck = collectionToCheck.Where(b => b.extinctReason == Beast.ExtinctReason.Jealousy);
                break;
            case BeastConditions.ExtinctVolcano:
                collectionToCheck = collectionToCheck.Where(b => b.extinctReason == Beast.ExtinctReason.Fireball);
                break;
            case BeastConditions.Jealous:
                collectionToCheck = collectionToCheck.Where(b => b.pop == 1);
                break;
        }

        // Keeps the filtered, still lazy sequence for a following FilterByAbove condition.
        _cachedList = collectionToCheck;
        
        return collectionToCheck.Count();
    }
    
    /// <summary>
    /// Starts from every placed piece, or from the previous filtered pieces when a cached list is
    /// available.
    /// </summary>
    private int GetCollectionCount(TowerConditions condition, bool useCached = false)
    {
        useCached = useCached && _cachedList != null;

        IEnumerable<PieceManager.PieceData> collectionToCheck =
            !useCached ? GameManager.instance.pieceManager.piecesPlaced : (IEnumerable<PieceManager.PieceData>) _cachedList;
        
        switch (condition)
        {
            case TowerConditions.Any:
                break;
            
            case TowerConditions.BeastAny:
                // Matches on the text of the piece type's name: any type whose name contains
                // "Creature" counts.
                collectionToCheck = collectionToCheck.Where(pd => pd.type.ToString().Contains("Creature"));
                break;
            case TowerConditions.BeastLand:
                throw new NotImplementedException();
            case TowerConditions.BeastSea:
                throw new NotImplementedException();
            case TowerConditions.BeastAir:
                throw new NotImplementedException();
            case TowerConditions.ElementAny:
                // Any piece type whose name contains "Element" counts.
                collectionToCheck = collectionToCheck.Where(pd => pd.type.ToString().Contains("Element"));
                break;
            case TowerConditions.ElementLand:
                collectionToCheck = collectionToCheck.Where(pd => pd.IsElementOfType(BeastModel.ElementEffect.Land));
                break;
            case TowerConditions.ElementSea:
                collectionToCheck = collectionToCheck.Where(pd => pd.IsElementOfType(BeastModel.ElementEffect.Sea));
                break;
            case TowerConditions.ElementAir:
                collectionToCheck = collectionToCheck.Where(pd => pd.IsElementOfType(BeastModel.ElementEffect.Air));
                break;
            case TowerConditions.ElementFire:
                collectionToCheck = collectionToCheck.Where(pd => pd.IsElementOfType(BeastModel.ElementEffect.Fire));
                break;
            case TowerConditions.ElementCurrentPlayer:
                // The player's region is read once here. The lambda converts it with
                // AsElementEffect each time the sequence is enumerated.
                var currentPlayerElement = GameManager.instance.playerManager.currentPlayer.region;
                collectionToCheck = collectionToCheck.Where(pd => pd.IsElementOfType(currentPlayerElement.AsElementEffect()));
                break;
            case TowerConditions.SpecialAny:
                throw new NotImplementedException();
        }

        _cachedList = collectionToCheck;

        return collectionToCheck.Count();
    }
    
    #region Operator Dictionary

    public enum Operator
    {
        Equal,
        NotEqual,
        GreaterThan,
        GreaterEqual,
        LessThan,
        LessEqual
    }

    public static bool Equal(int a, int b) => a == b;
    public static bool NotEqual(int a, int b) => a != b;
    public static bool GreaterThan(int a, int b) => a > b;
    public static bool GreaterEqual(int a, int b) => a >= b;
    public static bool LessThan(int a, int b) => a < b;
    public static bool LessEqual(int a, int b) => a <= b;

    /// <summary>
    /// Every Operator value has an entry, so the lookup in EvaluateConditions finds a function for
    /// each serialized op.
    /// </summary>
    private static Dictionary<Operator,Func<int,int,bool>> sOperatorDictionary =
        new Dictionary<Operator, Func<int, int, bool>>()
        {
            {Operator.Equal, Equal},
            {Operator.NotEqual, NotEqual},
            {Operator.GreaterThan, GreaterThan},
            {Operator.GreaterEqual, GreaterEqual},
            {Operator.LessThan, LessThan},
            {Operator.LessEqual, LessEqual},
        };
    
    #endregion
    
    public enum Category
    {
        Tower,
        BeastsCurrentPlayer,
        BeastsAny,
        FilterByAbove,
        SpecialAddOn,
    }

    public enum TowerConditions
    {
        Any,
        BeastAny,
        BeastLand,
        BeastSea,
        BeastAir,
        ElementAny,
        ElementLand,
        ElementSea,
        ElementAir,
        ElementFire,
        ElementCurrentPlayer,
        SpecialAny,
    }

    public enum BeastConditions
    {
        Any,
        TypeLand,
        TypeSea,
        TypeAir,
        ExtinctAny,
        ExtinctJealous,
        ExtinctVolcano,
        Jealous,
    }

    public enum SpecialAddOnConditions
    {
        MobyBrick,
    }
    
    /// <summary>
    /// The int field condition is read as the enum that category selects. Comparison is the
    /// right-hand operand of op.
    /// </summary>
    [Serializable]
    public struct Condition
    {
        [SerializeField]
        public Category category;

        [SerializeField]
        public int condition;

        [SerializeField]
        public Operator op;

        [SerializeField]
        public int comparison;
    }
    
    /// <summary>
    /// FilterByAbove, Tower and any unlisted value all map to TowerConditions. EvaluateCondition
    /// calls this for FilterByAbove only when there is no previous type to inherit.
    /// </summary>
    public static Type GetConditionEnum(Category category)
    {
        switch (category)
        {
            case Category.BeastsCurrentPlayer:
            case Category.BeastsAny:
                return typeof(BeastConditions);
            case Category.SpecialAddOn:
                return typeof(SpecialAddOnConditions);
            case Category.Tower:
            default:
                return typeof(TowerConditions);
        }
    }
    
}
