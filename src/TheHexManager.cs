/*
 * Tracks hex countdowns on beasts. ApplyEffect adds one with _turns remaining and queues a UI
 * event. Each AdvanceTurns call counts every effect down and detonates those reaching zero, so
 * every beast sharing the target's element takes _damage; it then drops finished effects and
 * checks extinction. In competitive games, handlers attached on each reset move effects onto
 * beasts created from a migrated or resurrected source. They also cancel effects on beasts that go
 * extinct or are debug-removed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TheHexManager : MonoBehaviour
{
    #region fields

    /// <summary>
    /// Unity serializes public fields, so these defaults can be overridden per instance. _turns is
    /// each new effect's countdown length.
    /// </summary>
    public int _turns = 6;
    /// <summary>
    /// On detonation, dealt through ApplyModifiedDamage to each beast sharing the target's element.
    /// </summary>
    public int _damage = 10;

    #endregion

    #region unity fields

    public UITheHexAppearance theHexAppearancePrefab;

    #endregion

    #region fields

    public List<TheHexEffect> _theHexEffects;

    #endregion

    #region public methods

    /// <summary>
    /// A beast can receive several hexes, and each is tracked and counted down separately.
    /// </summary>
    public void ApplyEffect(CompetitivePlayer player, Beast beast)
    {
        UIBeast uiBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast);

        _theHexEffects.Add(new TheHexEffect(player, beast, _turns));

        GameManager.instance.uiManager.AddShowableEvent(new ApplyTheHexShowableEvent(
            player,
            uiBeast,
            beast.Clone(), // beast before the effect
            _turns
        ));
    }

    public void AdvanceTurns()
    {
        foreach (TheHexEffect theHexEffect in _theHexEffects)
        {
            theHexEffect.DecrementTurns();
            // A countdown UI event is queued for every effect, including one about to detonate.
            Decrement(theHexEffect);

            if (theHexEffect.remainingTurns == 0)
            {
                Detonate(theHexEffect);
            }
        }

        // Finished effects are removed only after the loop, since changing the list during foreach
        // would throw.
        _theHexEffects = _theHexEffects.Where(e => e.remainingTurns > 0).ToList();
        GameManager.instance.beastModel.CheckExtinction();
    }

    public bool DoesBeastHaveTheHex(Beast beast)
    {
        return _theHexEffects.Any(e => e.beast == beast);
    }

    /// <summary>
    /// When a beast carries several hexes, the one later in the list overwrites the earlier count.
    /// </summary>
    public Dictionary<Beast, int> GetAffectedBeastsAndRemainingTurns()
    {
        Dictionary<Beast, int> dict = new Dictionary<Beast, int>();
        foreach (TheHexEffect effect in _theHexEffects)
        {
            dict[effect.beast] = effect.remainingTurns;
        }
        return dict;
    }

    public UITheHexAppearance CreateTheHexAppearance(Transform parent)
    {
        return Instantiate(theHexAppearancePrefab, parent);
    }

    #endregion

    #region private methods

    private void Start()
    {
        GameManager.instance.onResetGame += OnResetGame;
    }

    private void OnDestroy()
    {
        GameManager.instance.onResetGame -= OnResetGame;
        ClearEventHandlers();
    }

    /// <summary>
    /// Handlers are removed before being re-added, so repeated resets do not stack subscriptions.
    /// Non-competitive games get none.
    /// </summary>
    private void OnResetGame()
    {
        _theHexEffects.Clear();
        ClearEventHandlers();
        if (GameManager.instance.competitive)
        {
            GameManager.instance.beastModel.onBeastCreatedFromMigrate += OnBeastCreatedFromMigrate;
            GameManager.instance.beastModel.onBeastCreatedFromResurrect += OnBeastCreatedFromResurrect;
            GameManager.instance.beastModel.onBeastExtinction += OnBeastExtinction;
            GameManager.instance.beastModel.onDebugBeastRemoved += OnDebugBeastRemoved;
        }
    }

    private void ClearEventHandlers()
    {
        GameManager.instance.beastModel.onBeastCreatedFromMigrate -= OnBeastCreatedFromMigrate;
        GameManager.instance.beastModel.onBeastCreatedFromResurrect -= OnBeastCreatedFromResurrect;
        GameManager.instance.beastModel.onBeastExtinction -= OnBeastExtinction;
        GameManager.instance.beastModel.onDebugBeastRemoved -= OnDebugBeastRemoved;
    }

    /// <summary>
    /// Drops every hex on the beast without detonating it.
    /// </summary>
    private void CancelEffect(Beast beast)
    {
        _theHexEffects = _theHexEffects.Where(e => !(e.beast == beast)).ToList();
    }

    private void Decrement(TheHexEffect effect)
    {
        UIBeast uiBeast = GameManager
            .instance
            .uiManager
            .uiWorld
            .GetUIBeastForBeast(effect.beast);

        GameManager.instance.uiManager.AddShowableEvent(new DecrementTheHexCountdownShowableEvent(uiBeast));
    }

    /// <summary>
    /// The target itself is hit only if it is among beastModel.beasts. Damages line up by index
    /// with uiAffectedBeasts and affectedBeastsBefore.
    /// </summary>
    private void Detonate(TheHexEffect effect)
    {
        Beast targetBeast = effect.beast;

        // This query is lazy and runs again for each Select below. The clones are taken before the
        // damage is applied.
        IEnumerable<Beast> affectedBeasts = GameManager
            .instance
            .beastModel
            .beasts
            .Where(b => b.element == targetBeast.element);

        List<UIBeast> uiAffectedBeasts = affectedBeasts
            .Select(b => GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(b))
            .ToList();

        Beast targetBeastBefore = targetBeast.Clone();
        List<Beast> affectedBeastsBefore = affectedBeasts.Select(b => b.Clone()).ToList();

        List<int> damages = affectedBeasts
            .Select(b => GameManager.instance.beastModel.ApplyModifiedDamage(b, _damage))
            .ToList();

        GameManager.instance.uiManager.AddShowableEvent(new DetonateTheHexShowableEvent(
            effect.player,
            GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(targetBeast),
            targetBeastBefore,
            uiAffectedBeasts,
            affectedBeastsBefore,
            damages
        ));
    }

    private void OnBeastCreatedFromResurrect(Beast beast, UIBeast uiBeast, Beast sourceBeast)
    {
        OnBeastCreatedFromSourceBeast(beast, uiBeast, sourceBeast);
    }

    private void OnBeastCreatedFromMigrate(Beast beast, UIBeast uiBeast)
    {
        OnBeastCreatedFromSourceBeast(beast, uiBeast, beast.fromMigrate);
    }

    private void OnDebugBeastRemoved(Beast beast)
    {
        CancelEffect(beast);
    }

    /// <summary>
    /// Every hex on the source beast moves to the new beast, and the passed uiBeast shows its
    /// remaining count.
    /// </summary>
    private void OnBeastCreatedFromSourceBeast(Beast beast, UIBeast uiBeast, Beast sourceBeast)
    {
        foreach (TheHexEffect effect in _theHexEffects)
        {
            if (effect.beast == sourceBeast)
            {
                effect.beast = beast;
                uiBeast.theHexCountdown.SetCountdown(effect.remainingTurns);
                uiBeast.theHexCountdown.Show();
            }
        }
    }

    /// <summary>
    /// Extinction cancels the hex rather than detonating it.
    /// </summary>
    private void OnBeastExtinction(Beast beast)
    {
        CancelEffect(beast);
    }

    #endregion
}
