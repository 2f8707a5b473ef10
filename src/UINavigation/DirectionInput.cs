/*
 * DirectionInput gives a 2D direction plus press-frame and hold flags. The composite holds a D-pad
 * and a left stick and forwards every query to whichever source last reported a press, starting
 * with the D-pad. DPad and LeftStickGamePad turn analog axes into press and hold states in their
 * Update, so callers must call Update once per frame before querying. DPadRemote reads the arrow
 * keys directly.
 */
using UnityEngine;

namespace UINavigation
{
    public abstract class DirectionInput
    {
        public abstract Vector2 GetInput();
        public abstract bool GetKeyDown();
        public abstract bool GetKeyHold();

        public virtual void Update(){}
       
        /// <summary>
        /// Returns the signed angle in degrees from straight up to the input, with counterclockwise
        /// positive. For example, right (1,0) gives -90 and left (-1,0) gives 90.
        /// </summary>
        public float GetAngle()
        {
            var normalized = Vector2.up;
            var input = GetInput();
            return Vector2.SignedAngle(normalized, input);
        }

        public override string ToString()
        {
            return string.Format("Input {0}, input:{1} keyDown: {2}, keyHold: {3}", GetType().Name, GetInput(), GetKeyDown(), GetKeyHold());
        }
    }

    public class DirectionInputComposite : DirectionInput
    {
        /// <summary>
        /// Checked in this order each frame, D-pad first.
        /// </summary>
        DirectionInput[] directionInputs;
        DirectionInput active;

        public DirectionInputComposite()
        {
            directionInputs = new DirectionInput[] {
                new DPad(),
                new LeftStickGamePad()
            };
            // The D-pad is active until some source reports a press.
            active = directionInputs[0];
        }
        public bool IsAnalogInput
        {
            get { return active is LeftStickGamePad; }
        }

        public override Vector2 GetInput()
        {
            return active.GetInput();
        }

        public override bool GetKeyDown()
        {
            return active.GetKeyDown();
        }

        public override bool GetKeyHold()
        {
            return active.GetKeyHold();
        }

        /// <summary>
        /// Every source is updated each frame, even when inactive, so a press on either one is
        /// noticed. If both press in the same frame, the later one in the array (the left stick)
        /// becomes active.
        /// </summary>
        public override void Update()
        {
            foreach (var directionInput in directionInputs)
            {
                directionInput.Update();
                if (directionInput.GetKeyDown())
                {
                    active = directionInput;                    
                }
            }
        }

        public override string ToString()
        {
            string str = string.Format("active: {0}\n", active.GetType().Name);
            foreach (var directionInput in directionInputs)
            {
                str += directionInput.ToString() + '\n';
            }
            return str;
        }
    }
    public class DPad : DirectionInput
    {
        //Amazon DPad
        bool keyPressed;
        /// <summary>
        /// These axis names must exist in Unity's Input Manager, or Input.GetAxis throws.
        /// </summary>
        readonly string leftRightString = "AmazonFireTV_DPad_LeftRight";
        readonly string upDownString = "AmazonFireTV_DPad_UpDown";

        /// <summary>
        /// True only during the frame in which Update detected the press, and cleared at the start
        /// of the next Update.
        /// </summary>
        bool keyPressedFirstFrame;


        public override Vector2 GetInput()
        {
            // Clamping keeps diagonals at unit length. For example, (1,1) with magnitude 1.414
            // becomes (0.707,0.707), so the press test still passes on a diagonal.
            return Vector2.ClampMagnitude(new Vector2
                (
                    Input.GetAxis(leftRightString),
                    Input.GetAxis(upDownString)
                ), 1f);
        }

        public override bool GetKeyDown()
        {
            return keyPressedFirstFrame;
        }

        public override bool GetKeyHold()
        {
            return keyPressed;
        }



        public override void Update()
        {
            keyPressedFirstFrame = false;

            if (!keyPressed)
            {
                // A press needs full deflection, magnitude 1.
                if (GetInput().magnitude >= 1f)
                {
                    keyPressed = true;
                    keyPressedFirstFrame = true;
                }
            }


            if (keyPressed)
            {
                // A release needs the input to return exactly to zero. Any partial value keeps the
                // key held, so the press and release tests can never both fire in one Update.
                if (GetInput().magnitude == 0f)
                {
                    keyPressed = false;
                }
            }

        }
    }

    public class DPadRemote : DirectionInput
    {
        readonly string leftRightString = "AmazonFireTV_LeftRight";
        readonly string upDownString = "AmazonFireTV_UpDown";

        public override Vector2 GetInput()
        {
            return Vector2.ClampMagnitude(new Vector2
                (
                    Input.GetAxis(leftRightString),
                    Input.GetAxis(upDownString)
                ), 1f);
        }

        /// <summary>
        /// Press and hold come straight from the arrow keys, so this class needs no Update. Its
        /// GetInput reads different axes from DPad.
        /// </summary>
        public override bool GetKeyDown()
        {
            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
            {
                return true;
            }
            return false;
        }

        public override bool GetKeyHold()
        {
            if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.RightArrow))
            {
                return true;
            }
            return false;
        }
    }

    public class LeftStickGamePad : DirectionInput
    {
        //Amazon Game Pad
        readonly string leftStickLeftRight = "AmazonFireTV_LeftStick_LeftRight";
        readonly string leftStickUpDown = "AmazonFireTV_LeftStick_UpDown";
        bool stickLeanedFirstFrame;
        bool stickLeaned;
        /// <summary>
        /// These thresholds add hysteresis: a lean registers at magnitude 1 or more and releases
        /// only at 0.2 or less. After a full lean, a stick at 0.5 still counts as held.
        /// </summary>
        readonly float stickThresholdUp = 1f;
        readonly float stickThresholdDown = 0.2f;

        public override Vector2 GetInput()
        {
            // Unlike DPad, this is not clamped, so a diagonal can exceed magnitude 1 and trigger
            // the lean threshold.
            return new Vector2
                (
                    Input.GetAxis(leftStickLeftRight),
                    Input.GetAxis(leftStickUpDown)
                );
        }

        public override bool GetKeyDown()
        {
            return stickLeanedFirstFrame;
        }

        public override bool GetKeyHold()
        {
            return stickLeaned;
        }

        public override void Update()
        {
            stickLeanedFirstFrame = false;

            if (!stickLeaned)
            {
                if (GetInput().magnitude >= stickThresholdUp)
                {
                    stickLeaned = true;
                    stickLeanedFirstFrame = true;
                }
            }


            // Checked after the lean test. With thresholds 1 and 0.2, a lean detected this frame
            // cannot also release in the same frame.
            if (stickLeaned)
            {
                if (GetInput().magnitude <= stickThresholdDown)
                {
                    stickLeaned = false;
                }
            }

        }
    }
}
