/*
 * Sizes a three-part SVG speech bubble to its text. The section count is one, plus however many
 * middle-section widths the text's preferred width exceeds the width measured in Awake. Text
 * needing more than four sections is split onto two lines near its midpoint and measured again.
 * Clones of the middle section are laid out side by side, and the end cap goes after them. Hide
 * destroys the clones so the next Show starts from none.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SVGImporter;
using TMPro;
using UnityEngine;

public class UIGuardianSpeechBubble : MonoBehaviour
{
    public TMP_Text _text;
    public SVGImage _startSection;
    public SVGImage _middleSection;
    public SVGImage _endSection;
    
    [Header("Internal")]
    public List<SVGImage> _dynamicMiddleSections;
    /// <summary>
    /// This is the text box width captured in Awake, before any speech is set, and is the baseline
    /// that GetSectionCount compares against.
    /// </summary>
    public float _originalTextWidth;
    
    public void Show(string speech)
    {
        gameObject.SetActive(true);
        
        _text.text = speech;
        
        int numSections = GetSectionCount();
        if (numSections > 4)
        {
            // Reset the text to force a line-break
            int numTextChars = Regex.Replace(speech, "<.*?>", string.Empty).Count();
            // Characters are counted with anything matching <.*?> removed, so rich-text tags do
            // not count; "<b>hi</b> there" counts 8.
            string[] words = speech.Split(" ".ToCharArray());
            int numCurrentChars = 0;
            string editedSpeech = string.Empty;

            bool lineBreakAdded = false;
            for (int i = 0; i < words.Length; ++i)
            {
                string word = words[i];
                int numWordChars = Regex.Replace(word, "<.*?>", string.Empty).Count();
                if (i != 0)
                {
                    // Each word adds its visible length plus one for the space. The single line
                    // break goes before the first word reached once that total is half the text
                    // length. With 20 characters and 4-letter words, the count is 10 after two
                    // words, so the break comes before the third.
                    if (numCurrentChars >= numTextChars * 0.5f && !lineBreakAdded)
                    {
                        editedSpeech += "\n";
                        lineBreakAdded = true;
                    }
                    else
                    {
                        editedSpeech += " ";
                    }
                }
                editedSpeech += word;
                numCurrentChars += numWordChars + 1;
            }
            _text.text = editedSpeech;
            numSections = GetSectionCount();
        }
        SetNumMiddleSections(numSections);
    }
    
    public void Hide()
    {
        gameObject.SetActive(false);
        
        foreach (SVGImage dynamicMiddleSection in _dynamicMiddleSections)
        {
            Destroy(dynamicMiddleSection.gameObject);
        }
        _dynamicMiddleSections.Clear();
    }
    
    private void Awake()
    {
        _originalTextWidth = _text.rectTransform.sizeDelta.x;
    }
    
    /// <summary>
    /// The template is hidden, and count clones are placed one middle width apart, starting at its
    /// position.
    /// </summary>
    private void SetNumMiddleSections(int count)
    {
        _middleSection.enabled = false;
        
        float middleSectionWidth = _middleSection.rectTransform.rect.width;
        float endSectionWidth = _endSection.rectTransform.rect.width;
        
        for (int i = 0; i < count; ++i)
        {
            SVGImage dynamicMiddleSection = UnityEngine.Object.Instantiate(_middleSection.gameObject, _middleSection.transform.parent).GetComponent<SVGImage>();
            dynamicMiddleSection.enabled = true;
            _dynamicMiddleSections.Add(dynamicMiddleSection);
            dynamicMiddleSection.transform.localPosition = _middleSection.transform.localPosition + new Vector3(middleSectionWidth * i, 0f, 0f);
            
        }
        
        // The end cap sits half a middle width past the last clone plus half its own width. With
        // count 3, middle width 10 and end width 6, it lands 28 right of the template.
        _endSection.transform.transform.localPosition = _middleSection.transform.localPosition + new Vector3(middleSectionWidth * (count - 0.5f) + endSectionWidth * 0.5f, 0f, 0f);
        
        // For centered text, the section parent is moved left by half the extra sections' width; 3
        // sections of width 10 put it at x = -10.
        if (_text.alignment == TextAlignmentOptions.Center)
        {
            Vector3 position = _middleSection.transform.parent.localPosition;
            position.x = -((count - 1) * middleSectionWidth * 0.5f);
            _middleSection.transform.parent.localPosition = position;
        }
    }
    
    private void DestroyDynamicMiddleSections()
    {
        foreach (SVGImage dynamicMiddleSection in _dynamicMiddleSections)
        {
            Destroy(dynamicMiddleSection.gameObject);
        }
    }
    
    /// <summary>
    /// With a text width of 250, a baseline of 200 and a section width of 30, this gives 1 +
    /// ceil(50 / 30) = 3. Text no wider than the baseline gives 1.
    /// </summary>
    private int GetSectionCount()
    {
        float textWidth = _text.GetPreferredValues().x;
        float middleSectionWidth = _middleSection.rectTransform.rect.width;
        
        int count = 1 + Mathf.Max(0, Mathf.CeilToInt((textWidth - _originalTextWidth) / middleSectionWidth));
        return count;
    }
}
