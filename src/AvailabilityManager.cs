/*
 * Blocks pieces and card actions listed in inspector-set exclusion lists, and shows a localized
 * overlay message when one is blocked. The Check methods decide availability, with the piece check
 * depending on whether the game is competitive; on refusal they set _visible and open the tutorial
 * overlay. OnEnable routes game state, game type, collapse and card-presentation events to
 * HideUnavailability, which animates the overlay out only when _visible is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvailabilityManager : MonoBehaviour
{
    public List<PieceManager.Piece> _unavailableInCooperativePieces;
    public List<PieceManager.Piece> _unavailableInCompetitivePieces;

    public List<CardDefinition.CardAction> _unavailableCardActions;

    [Header("Internal")]
    public bool _visible = false;

    /// <summary>
    /// Returns false when the piece is listed for the current mode; in the editor it always returns
    /// true and shows nothing.
    /// </summary>
    public bool CheckPieceAvailability(PieceManager.Piece piece)
    {
        bool isAvailable = false;
        // Despite the name, true here means the piece is absent from the cooperative list, so it
        // is usable in cooperative play; the next line does the same for competitive.
        bool unavailable = !_unavailableInCooperativePieces.Contains(piece);
        bool unavailableInCompetitiveOnly = !_unavailableInCompetitivePieces.Contains(piece);

        if (GameManager.instance.competitive)
        {
            isAvailable = unavailableInCompetitiveOnly;
        }
        else
        {
            isAvailable = unavailable;
        }

        //Editor bypass
        if (Application.isEditor)
        {
            isAvailable = true;
        }

        if (isAvailable == false)
        {
            // Key choice, traced: absent from the cooperative list gives
            // unavailableInCompetitiveOnly; absent only from the competitive list gives
            // unavailableInCooperativeOnly; listed in both gives unavailable.
            string localizationKey = "game.availability.artefact." + (unavailable ? "unavailableInCompetitiveOnly" : (unavailableInCompetitiveOnly ? "unavailableInCooperativeOnly" : "unavailable"));
            ShowUnavailability(localizationKey, "artefact", piece.GetName());
        }

        return isAvailable;
    }

    public bool CheckCardActionAvailability(CardDefinition.CardAction cardAction)
    {
        bool isAvailable = IsCardActionAvailable(cardAction);

        //Editor bypass
        if (Application.isEditor)
        {
            isAvailable = true;
        }

        if (isAvailable == false)
        {
            string localizationKey = "game.availability.card.unavailable";
            ShowUnavailability(localizationKey, "card", cardAction.GetName());
        }

        return isAvailable;
    }

    /// <summary>
    /// Plain list check with no editor bypass and no overlay, for callers that only need to query.
    /// </summary>
    public bool IsCardActionAvailable(CardDefinition.CardAction cardAction)
    {
        return !_unavailableCardActions.Contains(cardAction);
    }

    public void ShowCompetitiveBetaWarning()
    {
        _visible = true;
        string localge = Localizer.Value("menu.competitiveBetaWarning");
        GameManager.instance.uiManager.tutorialOverlay.Setup(UITutorialOverlay.Layout.Text, localge, null, OnOverlayClicked, null, null);
    }

    private void OnEnable()
    {
        // GameManager and its managers must already exist when this enables; OnDisable checks the
        // instance because it may be gone first during teardown.
        GameManager.instance.onSetState += OnStateChanged;
        GameManager.instance.collapseManager.cooperativeCollapseManager.onStartCollapseTimer += OnStartCooperativeCollapse;
        GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse += OnStartCompetitiveCollapse;
        GameManager.instance.onGameTypeChanged += OnGameTypeChanged;
        GameManager.instance.cardManager.onCardPresented += OnCardPresented;
    }

    private void OnDisable()
    {
        if (GameManager.instance != null)
        {
            GameManager.instance.onSetState -= OnStateChanged;
            GameManager.instance.collapseManager.cooperativeCollapseManager.onStartCollapseTimer -= OnStartCooperativeCollapse;
            GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse -= OnStartCompetitiveCollapse;
            GameManager.instance.onGameTypeChanged -= OnGameTypeChanged;
            GameManager.instance.cardManager.onCardPresented -= OnCardPresented;
        }
    }

    private void OnOverlayClicked()
    {
        HideUnavailability();
    }

    private void OnStateChanged(GameManager.State state)
    {
        HideUnavailability();
    }

    private void OnStartCooperativeCollapse(WeightManager.CollapseType collapseType)
    {
        HideUnavailability();
    }

    private void OnStartCompetitiveCollapse(CompetitivePlayer player, WeightManager.CollapseType type)
    {
        HideUnavailability();
    }

    void OnGameTypeChanged()
    {
        HideUnavailability();
    }

    private void OnCardPresented(CardDefinition cardDefinition)
    {
        HideUnavailability();
    }

    private void ShowUnavailability(string textKey, string substitutionKey, string substitutionValue)
    {
        _visible = true;

        // One token replaces the placeholder named substitutionKey (artefact or card) in the
        // localized text with the item's name.
        Dictionary<string, string> tokens = new Dictionary<string, string>()
        {
            { substitutionKey, substitutionValue }
        };

        string localge = Localizer.Value(textKey, tokens);
        GameManager.instance.uiManager.tutorialOverlay.SetupForSelmevoOverlay(UITutorialOverlay.Layout.Text, localge, OnOverlayClicked);
    }

    private void HideUnavailability()
    {
        // Skipped when no message was shown, so unrelated events do not animate the shared overlay
        // out.
        if(_visible)
        {
            GameManager.instance.uiManager.tutorialOverlay.AnimateOut();
        }
    }

}
