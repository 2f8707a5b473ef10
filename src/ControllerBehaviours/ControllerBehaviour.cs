/*
 * Base for per-screen controller behaviours; Update and OnEnable are empty hooks that subclasses
 * override as needed.
 */
using UnityEngine;
using UnityEngine.UI;
using UINavigation;

namespace ControllerBehaviours
{
    public abstract class ControllerBehaviour
    {
        protected ControllerBehaviour()
        {
        }

        public virtual void Update()
        {

        }

        public virtual void OnEnable()
        {

        }
    }

}
