/*
 * One carousel entry showing a beast's base name on a background tinted by its element, with two
 * alpha levels for highlighted and plain states.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIRotateTextItem : MonoBehaviour
{
    public Beast beast;
    public Text text;
    public Image image;

    public Color airColor;
    public Color landColor;
    public Color seaColor;

    public float unhighlightAlpha;
    public float highlightAlpha;

    void Start()
    {
    }


    void Update()
    {
    }

    public void Init(Beast beast)
    {
        this.beast = beast;
        text.text = beast.definition.baseName;
        // Any element other than Air, Land or Sea throws ArgumentOutOfRangeException.
        switch (beast.element)
        {
            case BeastModel.Element.Air:
                image.color = airColor;
                // Alpha is set after the colour because assigning the colour also replaces alpha.
                image.SetAlpha(unhighlightAlpha);
                break;
            case BeastModel.Element.Land:
                image.color = landColor;
                image.SetAlpha(unhighlightAlpha);
                break;
            case BeastModel.Element.Sea:
                image.color = seaColor;
                image.SetAlpha(unhighlightAlpha);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void Highlight()
    {
        // Only alpha changes, and the element tint stays.
        image.SetAlpha(highlightAlpha);
    }

    public void Unhighlight()
    {
        image.SetAlpha(unhighlightAlpha);
    }
}
