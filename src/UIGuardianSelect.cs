/*
 * Lets players pick two or three of the air, land and sea guardians before a competitive game.
 * Each toggle's onToggleGuardian event runs OnToggleChanged. That method rechecks validity,
 * switches between the prompt layout and the ready layout, and then raises onSelectionsChanged.
 * RegionsSelected rebuilds the element list and the bit flag on every call, and it also sets the
 * play button art and the player-count text. Because of this, IsValid has those side effects too.
 * Disabling the component clears the toggles and restores the prompt layout.
 */
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using TMPro;
using UnityEngine;

public class UIGuardianSelect : MonoBehaviour
{
    public UIGuardianToggle _airToggle;
    public UIGuardianToggle _landToggle;
    public UIGuardianToggle _seaToggle;

    public SVGImage _startButton;

    public GameObject _solidBackground;
    public GameObject _nonSolidBackground;

    public GameObject _titleText;
    public GameObject _subText;

    public TMP_Text _numberOfPlayersText;

    public SVGAsset _threePlayerPlayButton;
    public SVGAsset _airLandPlayButton;
    public SVGAsset _airSeaPlayButton;
    public SVGAsset _landSeaPlayButton;

    public BattlesRequirementsToggle _cardRequirementsButton;
    public BattlesRequirementsToggle _legendaryRequirementsButton;

    /// <summary>
    /// Distinct bits give each region combination one switch value, e.g. Air and Sea is 1 | 4 = 5.
    /// </summary>
    [System.Flags]
    private enum RegionSelectedFlag
    {
        None = 0,
        Air = 1,
        Land = 2,
        Sea = 4
    };

    /// <summary>
    /// Cleared and rebuilt in each RegionsSelected call just before SetPlayButton reads it.
    /// </summary>
    private RegionSelectedFlag _regionsSelectBitFlag;

    public delegate void OnSelectionsChanged();

    public event OnSelectionsChanged onSelectionsChanged;

    /// <summary>
    /// Passes a rising value to each toggle's AnimateShow, in the order air, sea, land.
    /// </summary>
    public void ShowGuardians()
    {
        _airToggle.AnimateShow(0.8f);
        _seaToggle.AnimateShow(1.0f);
        _landToggle.AnimateShow(1.2f);
    }

    public bool IsValid()
    {
        var regionsSelected = RegionsSelected();
        // Zero or one selected region is invalid, which keeps the start button hidden.
        if (regionsSelected.Count() != 2 && regionsSelected.Count() != 3)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Subscribes before Reset so that every later toggle change updates the layout; OnDestroy
    /// removes the same three handlers.
    /// </summary>
    private void Start()
    {
        _airToggle.onToggleGuardian += OnToggleChanged;
        _landToggle.onToggleGuardian += OnToggleChanged;
        _seaToggle.onToggleGuardian += OnToggleChanged;

        Reset();
    }

    /// <summary>
    /// Clearing on disable means the screen starts with nothing selected each time it is shown
    /// again.
    /// </summary>
    private void OnDisable()
    {
        Reset();
    }

    private void OnDestroy()
    {
        _airToggle.onToggleGuardian -= OnToggleChanged;
        _landToggle.onToggleGuardian -= OnToggleChanged;
        _seaToggle.onToggleGuardian -= OnToggleChanged;
    }

    private void OnToggleChanged()
    {
        // Each IsValid call rebuilds the selection, but the toggles do not change within this
        // method, so all the calls agree.
        _startButton.gameObject.SetActive(IsValid());
        _nonSolidBackground.gameObject.SetActive(IsValid());
        _solidBackground.gameObject.SetActive(!IsValid());

        _titleText.gameObject.SetActive(!IsValid());
        _subText.gameObject.SetActive(!IsValid());

        _cardRequirementsButton.gameObject.SetActive(IsValid());
        _legendaryRequirementsButton.gameObject.SetActive(IsValid());

        // Null when nothing has subscribed.
        if (onSelectionsChanged != null)
        {
            onSelectionsChanged();
        }
    }

    private void OnPressStart()
    {
        if (IsValid())
        {
            // The elements arrive in air, land, sea order, along with the Active state of both
            // requirement toggles.
            GameManager.instance.ActuallyStartCompetitiveGame(RegionsSelected(), _cardRequirementsButton.Active, _legendaryRequirementsButton.Active);
        }
    }

    private void ReturnToMainMenu()
    {
        GameManager.instance.uiManager.ShowMainMenu();
    }


    /// <summary>
    /// The fixed check order makes the list order air, land, sea, whatever order the toggles were
    /// clicked in.
    /// </summary>
    private List<BeastModel.Element> RegionsSelected()
    {
        List<BeastModel.Element> selected = new List<BeastModel.Element>();
        _regionsSelectBitFlag = RegionSelectedFlag.None;

        if (_airToggle.active)
        {
            selected.Add(BeastModel.Element.Air);
            _regionsSelectBitFlag |= RegionSelectedFlag.Air;
        }
        if (_landToggle.active)
        {
            selected.Add(BeastModel.Element.Land);
            _regionsSelectBitFlag |= RegionSelectedFlag.Land;
        }
        if (_seaToggle.active)
        {
            selected.Add(BeastModel.Element.Sea);
            _regionsSelectBitFlag |= RegionSelectedFlag.Sea;
        }

        SetPlayButton(selected.Count);

        return selected;
    }

    private void SetPlayButton(int regionCount)
    {
        //show the right play button and set the number of players
        switch (_regionsSelectBitFlag)
        {
            case RegionSelectedFlag.Air | RegionSelectedFlag.Land:
                _startButton.vectorGraphics = _airLandPlayButton;
                break;
            case RegionSelectedFlag.Air | RegionSelectedFlag.Sea:
                _startButton.vectorGraphics = _airSeaPlayButton;
                break;
            case RegionSelectedFlag.Land | RegionSelectedFlag.Sea:
                _startButton.vectorGraphics = _landSeaPlayButton;
                break;
            case RegionSelectedFlag.Air | RegionSelectedFlag.Land | RegionSelectedFlag.Sea:
                _startButton.vectorGraphics = _threePlayerPlayButton;
                break;
            // Covers no selection and single regions; these are invalid, so the button is hidden
            // anyway.
            default:
                _startButton.vectorGraphics = _threePlayerPlayButton;
                break;
        }

        // Replaces each '%' with the count's first digit, which is the whole count for 2 or 3,
        // e.g. "%" becomes "3".
        _numberOfPlayersText.text = Localizer.Value("menu.guardianSelect.playButton").Replace('%', regionCount.ToString().ToCharArray()[0]);
    }

    /// <summary>
    /// Matches the layout that OnToggleChanged shows for an invalid selection.
    /// </summary>
    private void Reset()
    {
        _airToggle.Reset();
        _landToggle.Reset();
        _seaToggle.Reset();

        _startButton.gameObject.SetActive(false);
        _nonSolidBackground.gameObject.SetActive(false);
        _solidBackground.gameObject.SetActive(true);

        _titleText.gameObject.SetActive(true);
        _subText.gameObject.SetActive(true);
    }
}
