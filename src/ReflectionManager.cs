/*
 * Fades a list of UI images along one opacity curve, each offset by an equal share of the cycle,
 * so the fade travels across them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ReflectionManager : MonoBehaviour
{

    public List<Image> reflections;
    public AnimationCurve opacityCurve;
    public float speed = 1f;
    float pos;

    void OnEnable()
    {
        Update();
    }

    void Update()
    {
        pos += Time.deltaTime * speed;
        for (int i = 0; i < reflections.Count; i++)
        {
            var reflection = reflections[i];
            // With four images, image 2 reads the curve at pos plus 0.5, wrapped into 0 to 1.
            var p = (pos + (float)i / reflections.Count) % 1f;
            reflection.SetAlpha(opacityCurve.Evaluate(p));
        }
    }
}
