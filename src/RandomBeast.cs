/*
 * Shows one random beast definition with its parts, animation and shadow. The animation state
 * comes from the beast's element, and the speed is randomised.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RandomBeast : MonoBehaviour
{
    public List<BeastDefinition> defns;
    public BeastImageStack imageStack;
    public Animator animator;

    public Image shadow;
    public float shadowHeightLand;
    public float shadowHeightAir;

    void Start()
    {
        SetBeast(defns.PickRandom());
    }

    void SetBeast(BeastDefinition defn)
    {
        // The parts are drawn at the definition's starting pop value.
        imageStack.SetParts(defn, defn.startPop);
        var beast = defn;
        animator.SetInteger("state", (int)beast.element);
        // The speed ranges from 0.8 to 1.3, so beasts on screen do not animate in step.
        animator.speed = Random.Range(0.8f, 1.3f);

        // Land beasts get a full-size, darker shadow. Air beasts get a smaller, fainter one at
        // their own height. Sea beasts show none, and any other element leaves the shadow
        // unchanged.
        if (beast.element == BeastModel.Element.Land)
        {
            shadow.gameObject.SetActive(true);
            shadow.GetRectTransform().localPosition = new Vector3(0, shadowHeightLand, 0);
            shadow.GetRectTransform().localScale = new Vector3(1, 1, 1);
            shadow.SetAlpha(0.4f);
        }
        else if (beast.element == BeastModel.Element.Air)
        {
            shadow.gameObject.SetActive(true);
            shadow.GetRectTransform().localPosition = new Vector3(0, shadowHeightAir, 0);
            shadow.GetRectTransform().localScale = new Vector3(0.8f, 0.8f, 1);
            shadow.SetAlpha(0.2f);
        }
        else if (beast.element == BeastModel.Element.Sea)
        {
            shadow.gameObject.SetActive(false);
        }

    }

    void Update()
    {

    }
}
