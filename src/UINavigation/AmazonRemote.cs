/*
 * Reads an Amazon Fire TV remote or gamepad as a NavigationController. CreateToolInstance builds a
 * persistent object. Buttons come straight from Unity Input, and direction comes from a
 * DirectionInputComposite updated in Update. The first frame of an arrow press fires
 * onDistanceTick at once and starts a repeat coroutine: after 0.5 s of holding it ticks every 0.1
 * s, and releasing stops it. The factory methods create Amazon-specific controller behaviours
 * bound to this remote.
 */
using System.Collections;
using UnityEngine;

namespace UINavigation
{
	public class AmazonRemote : NavigationController
	{
        /// <summary>
        /// Because this is readonly and false, the OnGUI debug overlay stays off unless this value
        /// is changed in code.
        /// </summary>
        private readonly bool showDebug = false;
        /// <summary>
        /// The running hold-repeat coroutine, kept so a new press or a release can stop it.
        /// </summary>
        private Coroutine currentTickCoroutine;

        public static NavigationController CreateToolInstance()
        {
            var go = new GameObject("AmazonRemote");
            var remote = go.AddComponent<AmazonRemote>();

            // The remote survives scene loads, so one instance serves every screen.
            DontDestroyOnLoad(go);
			
            AmazonRemoteInput.Init();

            return remote;
        }

        private readonly string mainButtonString = "AmazonFireTV_Select";
        /// <summary>
        /// This is the delay before repeats begin and the gap between repeats. Holding for 1 s
        /// ticks at about 0, 0.5, 0.6, 0.7, 0.8, 0.9 and 1.0 s, seven ticks.
        /// </summary>
        private readonly float initialHoldTime = 0.5f;
        private readonly float tickIntervalTime = 0.1f;

		public bool GetXButtonDown()
        {
            return Input.GetKeyDown(KeyCode.JoystickButton2);
        }

		public bool GetPlayButtonDown()
		{
            return Input.GetKeyDown(KeyCode.F11);
		}
        public bool GetBackButtonDown()
        {
            return Input.GetKeyDown(KeyCode.Escape);
        }

        public bool GetBackButton()
        {
            return Input.GetKey(KeyCode.Escape);
        }

        private DirectionInputComposite directionInput = new DirectionInputComposite();

        public bool ArrowKeyDown()
        {
            return directionInput.GetKeyDown();
        }

        public bool ArrowKeyHold()
        {
            return directionInput.GetKeyHold();
        }

        public override float GetOffsetAngle()
        {
            return directionInput.GetAngle();
        }

        public Vector2 GetVectorDirection()
        {
            return directionInput.GetInput();
        }

        public NavigationDirection GetDirection()
        {
            var vecDir = GetVectorDirection();
            return GetDirection(vecDir);
        }
        
        private IEnumerator ArrowPressed()
        {
            yield return new WaitForSeconds(initialHoldTime);
            // The loop ends at the first check where no arrow is held.
            while (NavigateIfArrowPressed())
            {
                yield return new WaitForSeconds(tickIntervalTime);

            }

        }

        private bool NavigateIfArrowPressed()
        {
            // The local notNavigable is true while an arrow is held. In that case a tick fires and
            // the repeat loop continues.
            var notNavigable = ArrowKeyHold();
            if (notNavigable)
            { onDistanceTick.Invoke(); }

            return notNavigable;
        }

        private void StopCurrentCoroutine()
        {
            if (currentTickCoroutine != null)
            {
                StopCoroutine(currentTickCoroutine);
            }
        }

		public override string GetControllerName()
		{
			return "AmazonRemote";
		}

		public override Vector2 GetInput()
		{
            return directionInput.GetInput();
		}

		public override bool GetMainButton()
		{
			return Input.GetButton(mainButtonString);
		}

		public override bool GetMainButtonDown()
		{
			return Input.GetButtonDown(mainButtonString);
		}

        public override bool GetMenuButtonDown ()
        {
            return Input.GetKeyDown (KeyCode.Menu);
        }

        
        /// <summary>
        /// Each factory passes this remote, so the behaviour reads the same input state that Update
        /// refreshes.
        /// </summary>
        public override ControllerBehaviours.BestiaryControllerBehaviour CreateBestiaryControllerBehaviour()
        {
            return new ControllerBehaviours.AmazonBestiaryControllerBehaviour(this);
        }

        public override ControllerBehaviours.CreditsControllerBehaviour CreateCreditsControllerBehaviour()
        {
            return new ControllerBehaviours.AmazonCreditsControllerBehaviour(this);
        }
        public override ControllerBehaviours.InGameControllerBehaviour CreateInGameControllerBehaviour()
        {
            return new ControllerBehaviours.AmazonInGameControllerBehaviour(this);
        }
        public override ControllerBehaviours.ReturnToMainMenuControllerBehaviour CreateReturnToMainMenuControllerBehaviour()
        {
            return new ControllerBehaviours.AmazonReturnToMainMenuControllerBehaviour(this);
        }
        public override ControllerBehaviours.MainMenuControllerBehaviour CreateMainMenuControllerBehaviour()
        {
            return new ControllerBehaviours.AmazonMainMenuControllerBehaviour(this);
        }

        void Update()
        {
            // This must run first, so the press and hold checks below reflect this frame.
            directionInput.Update();
            if (ArrowKeyDown())
            {
                // The tick fires immediately on the press frame. The coroutine is then restarted,
                // so every new press waits the full initial hold time again.
                NavigateIfArrowPressed();
                StopCurrentCoroutine();
                currentTickCoroutine = StartCoroutine(ArrowPressed());
            }

            // Releasing the arrow cancels pending repeats.
            if (!ArrowKeyHold())
            {
                StopCurrentCoroutine();
            }
        }

        void OnGUI()
        {
            if (showDebug)
            {
                GUI.Label(new Rect(0, 0, 500, 200),
                   "test - amazon remote" +
                   "\nInput:" + GetInput() +
                   "\nMainButton: " + GetMainButton() +
                   "\nMainButtonDown: " + GetMainButtonDown() +
                   "\nXButtonDown: " + GetXButtonDown() +
                   "\nD-Pad: " + GetXButtonDown() + 
                   "\nPlayButton: " + GetPlayButtonDown() +
                   "\nF11: " + Input.GetKeyDown(KeyCode.F11) +
                   "\nDirection input:\n" + directionInput.ToString()
               );

            }
        }

        /// <summary>
        /// True while the active direction source is the left stick, and false for the D-pad.
        /// </summary>
        public override bool IsAnalogInput()
        {
            return directionInput.IsAnalogInput;
        }
    }
}
