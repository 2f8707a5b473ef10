using UnityEngine;
using UINavigation;

namespace ControllerBehaviours
{
    /// <summary>
    /// Siri remote beast selection: touching the pad opens it, lifting closes it, swipe ticks
    /// change the beast.
    /// </summary>
    public class SiriInGameControllerBehaviour : InGameControllerBehaviour
    {
        private SiriRemote m_siriRemote;
        /// <summary>
        /// ChangeBeast ignores ticks until unscaled time passes this value.
        /// </summary>
        private float m_blockNavigationTimer = 0f; // seconds to prevent scroll navigation beast selection

        public SiriInGameControllerBehaviour(SiriRemote m_siriRemote)
        {
            this.m_siriRemote = m_siriRemote;
        }

        public override void OnGameStart()
        {
            // Removing first keeps the listener from being added twice when games restart.
            m_siriRemote.onDistanceTick.RemoveListener(ChangeBeast);
            m_siriRemote.onDistanceTick.AddListener(ChangeBeast);
        }

        public override void OnGameOver()
        {
            m_siriRemote.onDistanceTick.RemoveListener(ChangeBeast);
        }

        public override void Update()
        {
            //handle enabling and ending the controller
            if (!InGameBeastNavigation.IsSelecting && m_siriRemote.TouchingTouchpad() && GameManager.instance.state == GameManager.State.GameBeforePiece && !GameManager.instance.miracleManager.HaveDistractionMiracleActive)
            {
                ShowSelection();
            }
            else if (InGameBeastNavigation.IsSelecting && !m_siriRemote.TouchingTouchpad())
            {
                EndSelection();
            }

            //manage interaction with piece if piece selector is up. This happens when finger is on pad.
            if (InGameBeastNavigation.IsSelecting && m_siriRemote.TouchingTouchpad())
            {

                //this is done here, because EndSelect and SelectStartingBeast cannot be reliable called on state changes
                //in the sense, that it cannot be ensured to be in a calculated state at all times.
                //This way it works, since it will usually be updated as necessary
                if (GameManager.instance.uiManager.tutorialOverlay.visible || GameManager.instance.miracleManager.HaveDistractionMiracleActive || GameManager.instance.state != GameManager.State.GameBeforePiece)
                {
                    EndSelection();
                }
                else
                {
                    if (InGameBeastNavigation.CurrentlySelectedBeast == null)
                    {
                        SelectStartingBeast();
                    }
                    else
                    {
                        // The name shows only while the main button is held.
                        if (m_siriRemote.GetMainButton())
                        {
                            ShowName();
                        }
                        else
                        {
                            HideName();
                        }
                    }
                }


            }    


        }

        private void ChangeBeast()
        {
            // Needs at least one beast and an elapsed cooldown; unscaled time keeps it working
            // when time scale is zero.
            if (InGameBeastNavigation.IsSelecting && m_siriRemote.TouchingTouchpad() && InGameBeastNavigation.CanChangeBeast &&
                 InGameBeastNavigation.World.beasts.Count > 0 &&
                 m_blockNavigationTimer < Time.unscaledTime)
            {

            //scrolling tick behaviour
            //determine direction
            var swipeDirection = Input.GetTouch(0).deltaPosition;
            // Swipes under 20 units a frame are ignored as jitter.
            if (swipeDirection.magnitude >= 20f)
            {
                var closestBeast = SelectClosestBeast(swipeDirection, false);
                if (closestBeast != null)
                {
                    NewSelectedBeastie(closestBeast);
                    m_siriRemote.ResetOffset();
                }
                // Half-second cooldown after any strong swipe, found beast or not.
                m_blockNavigationTimer = Time.unscaledTime + 0.5f;


            }
        }
    }
}
}
