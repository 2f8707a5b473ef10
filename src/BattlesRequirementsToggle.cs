/*
 * On/off toggle button for one of two settings, cards or legendary requirements. Start seeds
 * _active from the matching GameManager setting, and each press flips it. Toggle then redraws the
 * icon, the localized label, the colour and the particle dots from the current _active. The value
 * is exposed through Active, and nothing here writes it back to the GameManager.
 */
using TMPro;
using UnityEngine;

public class BattlesRequirementsToggle : MonoBehaviour
{
    public ToggleType _toggleType;
    public SVGImporter.SVGAsset _onAsset;
    public SVGImporter.SVGAsset _offAsset;
    public SVGImporter.SVGImage _toggleRenderer;
    public TextMeshProUGUI _toggleText;
    public ParticleSystem _dots;
    public Color _onColour;
    public Color _offColour;

    [Header("Internal")]
    public bool _active;
    
    public bool Active { get { return _active; } }
    
    public void OnPressToggleButton()
    {
        _active = !_active;
        Toggle();
    }

    void Start()
    {
        switch (_toggleType)
        {
            case ToggleType.cards:
                InitCards();
                break;

            case ToggleType.legendaryRequirements:
                InitLegendaryRequirements();
                break;
        }
    }

    void OnEnable()
    {
        // Unity runs OnEnable before Start on the first activation. The first redraw therefore
        // uses the serialized _active, and Start then redraws using the setting's value.
        Toggle();
    }

    private void InitCards()
    {
        if (GameManager.instance.withCards)
            _active = true;
        else
            _active = false;

        Toggle();
    }

    private void InitLegendaryRequirements()
    {
        // A setting other than these two leaves _active as it was.
        if (GameManager.instance.legendaryRequirements == GameManager.LegendaryRequirements.RequirementsOn)
            _active = true;
        else if (GameManager.instance.legendaryRequirements == GameManager.LegendaryRequirements.RequirementsOff)
            _active = false;
        
        Toggle();
    }

    private void Toggle()
    {
        if (_active)
        {
            _toggleRenderer.vectorGraphics = _onAsset;
            _toggleText.text = Localizer.Value("menu.appSettings.on");
            _dots.Play();
            _toggleText.color = _onColour;
        }
        else
        {
            _toggleRenderer.vectorGraphics = _offAsset;
            _toggleText.text = Localizer.Value("menu.appSettings.off");
            _dots.Stop();
            _toggleText.color = _offColour;
        }
    }

    public enum ToggleType
    {
        cards,
        legendaryRequirements
    }
}
