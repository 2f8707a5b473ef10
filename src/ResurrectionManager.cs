/*
 * Keeps a list of pending resurrections for extinct beasts and turns due entries into new beasts
 * as turns advance. On each game reset it clears the list and re-subscribes to the beast model's
 * extinction, resurrection and migration events. An extinction queues an entry when the beast's
 * definition names a resurrection target. A resurrection drops the entries sourced from that
 * beast. A beast created by migration takes over its origin's entries and keeps their turn count,
 * or drops them if it has no target. Before the first reset, no beast events are handled.
 */
using System.Linq;
using System.Collections.Generic;

public class ResurrectionManager : UnityEngine.MonoBehaviour
{
    public int _turnsBeforeResurrection;
    public List<QueuedResurrection> _queuedResurrections;

    public void AdvanceTurns()
    {
        foreach (var queuedResurrection in _queuedResurrections)
        {
            queuedResurrection.IncrementTurnsEllapsed();
        }

        // The query is lazy, so Except below evaluates it again. The counts do not change in
        // between, so both passes select the same entries. For example, with
        // _turnsBeforeResurrection at 3, an entry queued at 0 becomes due on the third call.
        var resurrections = _queuedResurrections.Where((qr) => qr.turnsEllapsed >= _turnsBeforeResurrection);

        foreach (var readyForResurrection in resurrections)
        {
            GameManager.instance.beastModel.AddBeastFromResurrection(readyForResurrection.resurrectionSource, readyForResurrection.resurrectionTarget);
        }

        // QueuedResurrection does not override equality, so Except removes the due entries by
        // reference and keeps the rest in a new list.
        _queuedResurrections = _queuedResurrections.Except(resurrections).ToList();
    }

    private void Start()
    {
        // Only the reset is hooked here; the beast events are attached inside OnResetGame.
        GameManager.instance.onResetGame += OnResetGame;
    }

    private void OnDestroy()
    {
        GameManager.instance.onResetGame -= OnResetGame;
        ClearEventHandlers();
    }

    private void OnResetGame()
    {
        // Detaching first keeps repeated resets from adding duplicate handlers, since removing a
        // handler that is absent does nothing.
        ClearEventHandlers();

        GameManager.instance.beastModel.onBeastExtinction += OnBeastExtinction;
        GameManager.instance.beastModel.onBeastResurrection += OnBeastResurrection;
        GameManager.instance.beastModel.onBeastCreatedFromMigrate += OnBeastCreatedFromMigrate;

        _queuedResurrections.Clear();
    }

    private void OnBeastExtinction(Beast beast)
    {
        if (beast.definition.maybeResurrectionTarget != null)
        {
            // A new entry starts at zero turns elapsed.
            _queuedResurrections.Add(QueuedResurrection.CreateNewQueuedResurrection(beast, beast.definition.maybeResurrectionTarget));
        }
    }

    private void OnBeastResurrection(Beast beast, UIBeast uiBeast)
    {
        // Drops every entry whose source is the resurrected beast, so the same extinction is not
        // resurrected twice.
        _queuedResurrections = _queuedResurrections.Where(qr => (qr.resurrectionSource != beast)).ToList();
    }

    private void OnBeastCreatedFromMigrate(Beast beast, UIBeast uiBeast)
    {
        _queuedResurrections = _queuedResurrections
            .Select((qr) =>
            {
                QueuedResurrection replacement = null;
                // This entry belonged to the beast this one migrated from.
                if (qr.resurrectionSource == beast.fromMigrate)
                {
                    if (beast.definition.maybeResurrectionTarget != null)
                    {
                        // The replacement keeps the old turn count, so migration does not restart
                        // the countdown.
                        replacement = QueuedResurrection.CreateReplacementQueuedResurrection(beast, beast.definition.maybeResurrectionTarget, qr);
                    }
                    else {
                        // These nulls are filtered out below, removing the entry.
                        replacement = null;
                    }
                }
                else
                {
                    replacement = qr;
                }
                return replacement;
            })
            .Where(qr => (qr != null))
            .ToList();
    }

    private void ClearEventHandlers()
    {
        GameManager.instance.beastModel.onBeastExtinction -= OnBeastExtinction;
        GameManager.instance.beastModel.onBeastResurrection -= OnBeastResurrection;
        GameManager.instance.beastModel.onBeastCreatedFromMigrate -= OnBeastCreatedFromMigrate;
    }
}

/// <summary>
/// The fields are public so Unity can serialize them. The private constructor means entries come
/// only from the two factory methods.
/// </summary>
[System.Serializable]
public class QueuedResurrection
{
    public Beast _resurrectionSource;
    public BeastDefinition _resurrectionTarget;
    public int _turnsEllapsed;

    private QueuedResurrection(Beast resurrectionSource, BeastDefinition resurrectionTarget, int turnsEllapsed)
    {
        _resurrectionSource = resurrectionSource;
        _resurrectionTarget = resurrectionTarget;
        _turnsEllapsed = turnsEllapsed;
    }

    public Beast resurrectionSource
    {
        get { return _resurrectionSource; }
    }

    public BeastDefinition resurrectionTarget
    {
        get { return _resurrectionTarget; }
    }

    public int turnsEllapsed
    {
        get { return _turnsEllapsed; }
    }

    public static QueuedResurrection CreateNewQueuedResurrection(Beast resurrectionSource, BeastDefinition resurrectionTarget)
    {
        return new QueuedResurrection(resurrectionSource, resurrectionTarget, 0);
    }

    public static QueuedResurrection CreateReplacementQueuedResurrection(Beast resurrectionSource, BeastDefinition resurrectionTarget, QueuedResurrection replacedQueuedResurrection)
    {
        return new QueuedResurrection(resurrectionSource, resurrectionTarget, replacedQueuedResurrection.turnsEllapsed);
    }

    public void IncrementTurnsEllapsed()
    {
        _turnsEllapsed++;
    }
}
