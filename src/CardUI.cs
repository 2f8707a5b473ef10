/*
 * Drives the on-screen panel for the card being played, reading and writing that card's action
 * state through the card manager. Showing the panel fills its texts and reapplies the current
 * state. Beast clicks are recorded while the card waits for picks. Once the state is Selected, the
 * confirm button must be held for confirmHoldTime seconds before the card manager is told the card
 * is confirmed, and releasing early drops back to Selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Image = UnityEngine.UI.Image;

public class CardUI : MonoBehaviour
{
    /// <summary>
    /// Read from the card manager's current card on every access rather than cached, so changes
    /// made elsewhere show up at once.
    /// </summary>
    public CardManager.CardActionState level1State
    {
        get
        {
            return GameManager.instance.cardManager.currentCard.actionState;
        }
    }

    public void ShowCardPanel(PlayedCard playedCard)
    {
        GameManager.instance.sfxManager.PlayDefinitionWithName("CardPlayed", 1f);
        // The parent is activated so this panel can appear, and the stack of played cards is
        // hidden while the panel shows.
        base.gameObject.transform.parent.gameObject.SetActive(true);
        this.stackHolder.gameObject.SetActive(false);
        this.showing = true;
        base.gameObject.SetActive(true);
        this._cardAction = playedCard.card.action;
        this._titleText.text = playedCard.card.localizationID;
        this._bannerText.text = playedCard.card.localizationID;
        this._descriptionText.text = CardDefintion.GetDescription(this._cardAction);
        this._background.SetActive(true);
        this.SetLevel1State(this.level1State);
    }

    public void UpdateStackDisplay(List<PlayedCard> currentCardStack)
    {
        // Destroy is deferred to the end of the frame, so the children being iterated stay in
        // place while the stack is rebuilt with one entry per played card.
        foreach (object obj in this.stackHolder)
        {
            UnityEngine.Object.Destroy(((Transform)obj).gameObject);
        }
        foreach (PlayedCard playedCard in currentCardStack)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.cardInStackPrefab, this.stackHolder);
            gameObject.GetComponent<UICardInStack>().Init(playedCard);
        }
    }

    /// <summary>
    /// Moves straight to Selected when the action needs no beasts; otherwise it enters the
    /// waiting-for-beasts state, which shows the pick prompt.
    /// </summary>
    public void MaybeStartSelectionOrSetSelected()
    {
        CardDefintion.CardAction action = GameManager.instance.cardManager.currentCard.card.action;
        if (CardDefintion.GetRequiredSelectedBeastsCount(action) > 0)
        {
            this.PromptSelectBeast(action);
            return;
        }
        this.SetLevel1State(CardManager.CardActionState.Selected);
    }

    public void StartFlashOutward()
    {
        GameManager.instance.cardManager.BeastPickCleared();
        this._cardConfirmUI.StartFlashOutward();
        this._background.gameObject.SetActive(false);
    }

    public void StartBannerOutward()
    {
        this._cardConfirmUI.StartBannerOutward();
    }

    private void OnGuardianClicked(BeastModel.Element guardian)
    {
        GameManager.instance.uiManager.uiWorld.competitiveProtoUI.onGuardianClicked -= this.OnGuardianClicked;
        GameManager.DebugLog(new object[]
        {
            "OnGuardianClicked ",
            guardian
        });
        GameManager.instance.cardManager.currentCard.selectedPlayer = guardian;
        if (this.level1State == CardManager.CardActionState.SelectedButWaitingForPlayerSelections)
        {
            this.SetLevel1State(CardManager.CardActionState.Selected);
        }
        GameManager.instance.uiManager.uiWorld.uiCardPrompt.Hide();
    }

    public void OnBeastClicked(UIBeast uiBeast)
    {
        if (this.level1State == CardManager.CardActionState.SelectedButWaitingForBeastSelections)
        {
            this.OnBeastClickedForSelection(uiBeast);
        }
    }

    /// <summary>
    /// The button and prompt are refreshed after the pick so they match the state and
    /// selected-beast count the card manager now holds; that count becomes the prompt index.
    /// </summary>
    private void OnBeastClickedForSelection(UIBeast uiBeast)
    {
        GameManager.instance.sfxManager.PlayDefinitionWithName("BeastPickedForCard", 1f);
        GameManager.instance.cardManager.BeastPicked(uiBeast.Beast);
        this.SetConfirmButton();
        this.SetPrompt();
        GameManager.instance.uiManager.uiWorld.uiCardPrompt.Hide();
    }

    public void HideCardPanel()
    {
        Debug.Log("HideCardPanel " + Time.time);
        this.showing = false;
        this.stackHolder.gameObject.SetActive(true);
        base.gameObject.SetActive(false);
        if (GameManager.instance.uiManager.uiWorld.backClouds != null)
        {
            GameManager.instance.uiManager.uiWorld.backClouds.gameObject.SetActive(true);
        }
    }

    public void DoneOutward()
    {
        this.HideCardPanel();
    }

    /// <summary>
    /// Every state change from this panel goes through here, so the confirm button and prompt are
    /// refreshed together with the new state.
    /// </summary>
    private void SetLevel1State(CardManager.CardActionState newState)
    {
        GameManager.DebugLog(new object[]
        {
            "level1 state ",
            newState
        });
        GameManager.instance.cardManager.SetCurrentCardState(newState);
        this.SetConfirmButton();
        this.SetPrompt();
    }

    private void SetConfirmButton()
    {
        // The button stays visible during Confirmed so the hold can continue.
        if (this.level1State == CardManager.CardActionState.Selected || this.level1State == CardManager.CardActionState.Confirmed)
        {
            this._cardConfirmUI.ShowButton();
            return;
        }
        this._cardConfirmUI.HideButton();
    }

    private void SetPrompt()
    {
        if (this.level1State == CardManager.CardActionState.SelectedButWaitingForBeastSelections)
        {
            CardDefintion.CardAction action = GameManager.instance.cardManager.currentCard.card.action;
            this._promptText.gameObject.SetActive(true);
            // The selected-beast count is the prompt index: 0 before the first pick and 1 after
            // it.
            this._promptText.text = CardDefintion.GetBeastSelectionMessage(action, GameManager.instance.cardManager.currentCard.selectedBeasts.Count);
            return;
        }
        if (this.level1State == CardManager.CardActionState.SelectedButWaitingForPlayerSelections)
        {
            CardDefintion.CardAction action2 = GameManager.instance.cardManager.currentCard.card.action;
            this._promptText.gameObject.SetActive(true);
            this._promptText.text = CardDefintion.GetPlayerSelectionMessage(action2);
            return;
        }
        this._promptText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Advances the hold tween each frame. While the game is paused in competitive mode, a showing
    /// panel is hidden, and it is shown again once that condition ends.
    /// </summary>
    public void Update()
    {
        if (this.confirmTween.tweening)
        {
            this.confirmTween.Update();
        }
        if (GameManager.instance.pauseFlow && GameManager.instance.competitive)
        {
            if (this.showing)
            {
                this.panel.SetActive(false);
                return;
            }
        }
        else if (this.showing)
        {
            this.panel.SetActive(true);
        }
    }

    /// <summary>
    /// A hold can only start from Selected. ConfirmDone is registered as a one-shot end handler,
    /// and the state moves to Confirmed immediately so an early release can revert it.
    /// </summary>
    public void ConfirmDown()
    {
        if (this.level1State == CardManager.CardActionState.Selected)
        {
            this._background.SetActive(true);
            this._cardConfirmUI.StartExpand(this.confirmHoldTime);
            this.confirmTween.Start(this.confirmHoldTime, 0f, 1f, null);
            this.confirmTween.onTweenEndOnce += this.ConfirmDone;
            this.SetLevel1State(CardManager.CardActionState.Confirmed);
        }
    }

    /// <summary>
    /// Releasing before the tween ends cancels it and clears its end handlers so ConfirmDone does
    /// not fire later, then returns the state to Selected.
    /// </summary>
    public void ConfirmUp()
    {
        if (this.confirmTween.tweening)
        {
            this._cardConfirmUI.CancelExpand();
            this.confirmTween.Cancel(false);
            this.confirmTween.ClearTweenEndEvents();
            if (this.level1State == CardManager.CardActionState.Confirmed)
            {
                this.SetLevel1State(CardManager.CardActionState.Selected);
            }
        }
    }

    public void ConfirmDone()
    {
        this._background.SetActive(false);
        // The card manager is notified only if the state is still Confirmed when the hold
        // finishes.
        if (this.level1State == CardManager.CardActionState.Confirmed)
        {
            GameManager.instance.cardManager.CardConfirmed();
        }
    }

    private void PromptSelectBeast(CardDefintion.CardAction action)
    {
        this.SetLevel1State(CardManager.CardActionState.SelectedButWaitingForBeastSelections);
    }

    
    public GameObject panel;

    public CardConfirmUI _cardConfirmUI;

    public Transform stackHolder;

    public GameObject cardInStackPrefab;

    public TMP_Text _titleText;

    public TMP_Text _descriptionText;

    public TMP_Text _promptText;

    public TMP_Text _bannerText;

    public GameObject _background;

    public bool showing;

    private CardDefintion.CardAction _cardAction;

    /// <summary>
    /// Runs from 0 to 1 over confirmHoldTime seconds and is advanced only from Update.
    /// </summary>
    private ManualTween confirmTween = new ManualTween();

    public float confirmHoldTime = 3f;
}
