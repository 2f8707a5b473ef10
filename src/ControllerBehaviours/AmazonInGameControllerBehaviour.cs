/*
 * Runs in-game beast selection on the Amazon remote as three states: not selecting, selecting, and
 * showing a beast's name. Update does nothing between OnGameStart and OnGameOver. While entering
 * selection is allowed, it tries each state's handler in turn and stops at the first one that
 * consumes input. When entering is not allowed, it closes any open selection. An idle timeout
 * coroutine, hosted on InGameBeastNavigation, ends the selection. Starting it restarts it, and
 * showing a name stops it.
 */
using UnityEngine;
using UINavigation;

namespace ControllerBehaviours
{
    public class AmazonInGameControllerBehaviour:InGameControllerBehaviour
    {
        /// <summary>
        /// Holds the handle of the running idle timeout so StopTimeout can cancel it. StartTimeout
        /// replaces it each time.
        /// </summary>
        private Coroutine timeoutCoroutine;
        private AmazonRemote m_amazonRemote;

        public AmazonInGameControllerBehaviour(AmazonRemote m_amazonRemote)
        {
            this.m_amazonRemote = m_amazonRemote;
        }

        /// <summary>
        /// OnGameStart sets this and OnGameOver clears it. Update ignores all input while it is
        /// false.
        /// </summary>
        bool isInGame;
        private bool CanEnterSelect
        {
            // True only with no tutorial overlay shown, the game state before a piece or with a
            // piece presented, no distraction miracle active, and no collapse.
            get
            {
                return !GameManager.instance.uiManager.tutorialOverlay.visible && (GameManager.instance.state == GameManager.State.GameBeforePiece || GameManager.instance.state == GameManager.State.GamePiecePresented) && !GameManager.instance.miracleManager.HaveDistractionMiracleActive && !GameManager.instance.collapseManager.collapsed;
            }
        }

        private bool IsNotSelecting
        {
            get { return !InGameBeastNavigation.IsSelecting; }
        }

        private bool IsSelecting
        {
            // Leaves out the showing-name state, so the main button there is handled by
            // HandleInputInShowingNameState and not by the selecting handler.
            get
            {
                return InGameBeastNavigation.IsSelecting && !InGameBeastNavigation.CurrentlySelectedBeast.IsShowingName;
            }
        }

        private bool IsShowingName
        {
            // Checks for null first, so this is false when no beast is selected.
            get
            {
                return InGameBeastNavigation.CurrentlySelectedBeast != null && InGameBeastNavigation.CurrentlySelectedBeast.IsShowingName;
            }
        }

        public override void OnGameStart()
        {
            isInGame = true;
        }

        public override void OnGameOver()
        {
            // Hides the name before ending the selection, so the next game starts with nothing
            // open.
            InGameBeastNavigation.HideName();
            InGameBeastNavigation.EndSelection();
            isInGame = false;
        }

        bool SelectionPossible
        {
            get
            {
                return !(GameManager.instance.state == GameManager.State.GameBeforePiece || GameManager.instance.state == GameManager.State.GamePiecePresented);
            }
        }

        public override void Update()
        {
            if (isInGame)
            {
                if (CanEnterSelect)
                {

                    // The order matters because each handler returns true once it has acted, so at
                    // most one transition happens per frame. For example, pressing main while not
                    // selecting opens the selection and returns before the selecting handler could
                    // also show a name in the same frame.
                    bool inputHandled = HandleInputInNotSelectingState();
                    if (inputHandled)
                    { 
                        return;
                    }
                    inputHandled = HandleInputInSelectingState();
                    if (inputHandled)
                    {                        
                        return;
                    }
                    inputHandled = HandleInputInShowingNameState();
                    if (inputHandled)
                    {
                        return;
                    }
                }
                else
                {
                    // A state change (for example, a piece leaving the presented state) closes an
                    // open selection on the next frame.
                    if (InGameBeastNavigation.IsSelecting)
                    {
                        EndSelection();
                    }
                }
            }
            
        }

        private bool HandleInputInShowingNameState()
        {
            if (IsShowingName)
            {
                // Releasing the main button also hides the name, so a name stays up only while
                // main is held.
                if (m_amazonRemote.GetBackButtonDown() || m_amazonRemote.GetXButtonDown() || !m_amazonRemote.GetMainButton())
                {
                    HideName();
                    // Back in the selecting state, the idle timeout runs again.
                    StartTimeout();
                    return true;
                }
            }
            return false;
        }
        private bool HandleInputInSelectingState()
        {
            if (IsSelecting)
            {
                if (m_amazonRemote.GetMainButtonDown())
                {
                    ShowName();
                    // The timeout is stopped so the selection is not closed while the player reads
                    // a name.
                    StopTimeout();
                    return true;
                }
                // Back, X or menu closes the selection entirely instead of only moving it.
                if (m_amazonRemote.GetBackButtonDown() || m_amazonRemote.GetXButtonDown() || m_amazonRemote.GetMenuButtonDown())
                {
                    EndSelection();
                    StopTimeout();
                    return true;
                }
                if (m_amazonRemote.ArrowKeyDown())
                {
                    // Each arrow press restarts the idle timeout, so steady navigation keeps the
                    // selection open.
                    StartTimeout();

                    // A starting beast is chosen first, so the directional search has a current
                    // beast to move from.
                    if (InGameBeastNavigation.CurrentlySelectedBeast == null)
                    {
                        SelectStartingBeast();
                    }
                        
                    // The direction comes from the active D-pad or stick. The second argument is
                    // true when the input is not analog.
                    var furthestBeast = SelectClosestBeast(m_amazonRemote.GetVectorDirection(), !m_amazonRemote.IsAnalogInput());

                    // A null result keeps the current selection.
                    if (furthestBeast != null)
                    {
                        InGameBeastNavigation.NewSelectedBeastie(furthestBeast);
                    }
                    return true;
                }
            }
            return false;
        }

        private bool HandleInputInNotSelectingState()
        {
            if (IsNotSelecting)
            {
                // Either the main button or an arrow opens the selection.
                if (m_amazonRemote.GetMainButtonDown() || m_amazonRemote.ArrowKeyDown())
                {
                    ShowSelection();
                    StartTimeout();
                    return true;
                }
            }
            return false;
        }


        private void StartTimeout()
        {
            // The old timeout is stopped first, so only one timeout coroutine runs at a time.
            StopTimeout();
            timeoutCoroutine = InGameBeastNavigation.StartCoroutine(InGameBeastNavigation.TimeoutCoroutine(EndSelection));
        }

        private void StopTimeout()
        {
            if (timeoutCoroutine != null)
            {
                InGameBeastNavigation.StopCoroutine(timeoutCoroutine);
            }
        }
    }
}
