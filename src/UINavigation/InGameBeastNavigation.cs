/*
 * Keeps the in-play beast selection and drives it from a controller behaviour that the current
 * remote creates. InitInGameBeast builds that behaviour, hands it this instance and subscribes it
 * to game start and end; Update then forwards every frame to it. Each change of selection moves
 * the scan-select particles from the old beast to the new one and stamps the time that
 * CanChangeBeast measures from.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using ControllerBehaviours;

namespace UINavigation
{
    /// <summary>
    /// In-game choice of a beast with a TV remote: the remote's behaviour moves the selection,
    /// this keeps it and shows it. Only started on a TV (GameManager).
    /// </summary>
    public class InGameBeastNavigation : MonoBehaviour
    {
        /// <summary>
        /// Seconds TimeoutCoroutine waits before it calls its callback.
        /// </summary>
        private const float SelectionTimeout = 5f;
        /// <summary>
        /// Minimum seconds between two selection changes, as CanChangeBeast reads them.
        /// </summary>
        private const float ChangeInterval = 0.3f;

        private static InGameBeastNavigation _instance;

        /// <summary>
        /// The first access creates a new GameObject carrying this component, and later accesses
        /// return it until it is destroyed.
        /// </summary>
        public static InGameBeastNavigation Instance {
            get {
                if (_instance == null) {
                    _instance = new GameObject("InGameBeastNavigation").AddComponent<InGameBeastNavigation>();
                }
                return _instance;
            }
        }

        private InGameControllerBehaviour _controllerBehaviour;
        /// <summary>
        /// Starting at float.MinValue makes CanChangeBeast true before any change.
        /// </summary>
        private float _lastChangeTime = float.MinValue;

        public UIWorld World => GameManager.instance.uiManager.uiWorld;

        public UIBeast CurrentlySelectedBeast { get; private set; }

        public bool IsSelecting { get; private set; }

        /// <summary>
        /// For example, with the last change at 10.0 s this is false at 10.2 s and true from 10.3 s
        /// on.
        /// </summary>
        public bool CanChangeBeast => Time.time - _lastChangeTime >= ChangeInterval;

        public void InitInGameBeast()
        {
            // With no remote (off a TV) no behaviour is made, and Update does nothing.
            if (UINavigationManager.Instance.CurrentController == null) {
                return;
            }
            _controllerBehaviour = UINavigationManager.Instance.CurrentController.CreateInGameControllerBehaviour();
            _controllerBehaviour.Init(this);
            GameManager.instance.onGameStart += _controllerBehaviour.OnGameStart;
            GameManager.instance.onGameEnd += _controllerBehaviour.OnGameOver;
        }

        void Update()
        {
            // Null until InitInGameBeast has found a controller.
            _controllerBehaviour?.Update();
        }

        public void NewSelectedBeastie(UIBeast beast)
        {
            // The old beast's particles stop first, so at most one beast shows them.
            if (CurrentlySelectedBeast != null) {
                CurrentlySelectedBeast.StopScanSelectParticlesSelected();
            }
            CurrentlySelectedBeast = beast;
            // A null beast, as from EndSelection, still stamps the time.
            _lastChangeTime = Time.time;
            if (beast != null) {
                beast.PlayScanSelectParticlesSelected();
            }
        }

        /// <summary>
        /// Selecting always has a beast selected; with no beast on the world there is nothing to select.
        /// </summary>
        public void ShowSelection()
        {
            SelectStartingBeast();
            // An existing selection is kept; IsSelecting is true only if a beast ends up selected.
            IsSelecting = CurrentlySelectedBeast != null;
        }

        public void EndSelection()
        {
            // The name is hidden before the selection is cleared, because HideName acts on
            // CurrentlySelectedBeast.
            HideName();
            NewSelectedBeastie(null);
            IsSelecting = false;
        }

        public void ShowName()
        {
            if (CurrentlySelectedBeast != null) {
                CurrentlySelectedBeast.ShowName();
            }
        }

        public void HideName()
        {
            if (CurrentlySelectedBeast != null && CurrentlySelectedBeast.IsShowingName) {
                CurrentlySelectedBeast.HideName();
            }
        }

        /// <summary>
        /// The beast nearest the middle of the world, when none is selected yet.
        /// </summary>
        public void SelectStartingBeast()
        {
            if (CurrentlySelectedBeast == null && World.beasts.Count > 0) {
                // Orders beasts by squared distance from the world origin; ties keep list order
                // because OrderBy is stable.
                NewSelectedBeastie(World.beasts.OrderBy(b => b.transform.position.sqrMagnitude).First());
            }
        }

        /// <summary>
        /// Runs only once a caller starts it as a coroutine, and waits in scaled time; stopping it
        /// before it finishes means onTimeout is never called.
        /// </summary>
        public IEnumerator TimeoutCoroutine(Action onTimeout)
        {
            yield return new WaitForSeconds(SelectionTimeout);
            onTimeout();
        }
    }
}
