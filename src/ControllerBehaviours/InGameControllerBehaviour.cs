/*
 * Wraps an InGameBeastNavigation set by Init and forwards selection and name-display calls to it.
 * It also picks the next beast to select from a direction: each beast's offset from the current
 * one is scored by how well it lines up with that direction, optionally weighted toward nearer
 * beasts. Game start and game over are empty hooks for subclasses.
 */
using UnityEngine;
using UnityEngine.UI;
using UINavigation;

namespace ControllerBehaviours
{
    public class InGameControllerBehaviour : ControllerBehaviour
    {
        protected InGameBeastNavigation InGameBeastNavigation { get; private set; }

        public InGameControllerBehaviour()
        {
        }

        public void Init(InGameBeastNavigation InGameBeastNavigation)
        {
            this.InGameBeastNavigation = InGameBeastNavigation;
        }

        protected void NewSelectedBeastie(UIBeast beast)
        {
            InGameBeastNavigation.NewSelectedBeastie(beast);
        }

        protected void ShowSelection()
        {
            InGameBeastNavigation.ShowSelection();
        }

        protected void EndSelection()
        {
            InGameBeastNavigation.EndSelection();
        }

        protected void ShowName()
        {
            InGameBeastNavigation.ShowName();
        }

        protected void HideName()
        {
            InGameBeastNavigation.HideName();
        }

        protected void SelectStartingBeast()
        {
            InGameBeastNavigation.SelectStartingBeast();
        }

        public virtual void OnGameStart()
        {

        }

        public virtual void OnGameOver()
        {

        }

        protected UIBeast SelectClosestBeast(Vector3 deltaposition, bool useDistance)
        {

            int idClosestMatch = SelectClosestBeastID(deltaposition, useDistance);

            return GetBeastByID(idClosestMatch);
        }

        private UIBeast GetBeastByID(int idClosestMatch)
        {
            // A negative ID means no beast lay in the requested direction, so null is returned;
            // the current beast is also rejected here.
            if (idClosestMatch >= 0 && InGameBeastNavigation.World.beasts[idClosestMatch] != InGameBeastNavigation.CurrentlySelectedBeast)
            {
                return InGameBeastNavigation.World.beasts[idClosestMatch];
            }

            return null;
        }

        /// <summary>
        /// Needs a currently selected beast, because every offset is measured from its position.
        /// </summary>
        private int SelectClosestBeastID(Vector3 deltaposition, bool useDistance)
        {
            int idClosestMatch = -1;
            float highestScore = -1;

            for (int x = 0; x < InGameBeastNavigation.World.beasts.Count; x++)
            {
                if (InGameBeastNavigation.CurrentlySelectedBeast == InGameBeastNavigation.World.beasts[x]) { continue; }

                var delta = InGameBeastNavigation.World.beasts[x].transform.position - InGameBeastNavigation.CurrentlySelectedBeast.transform.position;
                var score = Vector3.Dot(deltaposition.normalized, delta.normalized);

                float finalScore;
                if (useDistance)
                {
                    // Adding one to the distance avoids dividing by zero and favours near beasts;
                    // an aligned beast 3 units away scores 1/4 = 0.25, but one 1 unit away at 45
                    // degrees scores about 0.707/2 = 0.354 and wins.
                    finalScore = score / (delta.magnitude + 1);
                }
                else
                {
                    finalScore = score;
                }


                // The raw dot product must be positive, so beasts behind or exactly sideways are
                // never picked; using >= lets a later beast win ties.
                if (score > 0 && finalScore >= highestScore)
                {
                    idClosestMatch = x;
                    highestScore = finalScore;
                }
            }

            return idClosestMatch;
        }
    }

}
