using System.Linq;
using TMPro;
using UINavigation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The DIY mode screen, from which the player writes tags for their own pieces: a row for each artefact, whose tap
/// has the base write that artefact's tag.
/// </summary>
public class UIDIYMode : MonoBehaviour
{
    public GameObject content;
    /// <summary>An artefact's row: a button with its label and its DIYModeUISelectableElement.</summary>
    public GameObject artefactRowPrefab;
    public Transform artefactList;

    public bool showing;

    public void Show()
    {
        showing = true;
        if (content != null) {
            content.SetActive(true);
        }
        if (artefactList.childCount == 0) {
            AddArtefactRows();
        }
    }

    public void Hide()
    {
        showing = false;
        if (content != null) {
            content.SetActive(false);
        }
    }

    /// <summary>
    /// One row for each artefact that has a tag, linked to its neighbours for a TV remote; the first row is selected.
    /// </summary>
    void AddArtefactRows()
    {
        var pieces = GameManager.instance.pieceManager.mappings.Select(m => m.type).Distinct().ToList();
        DIYModeUISelectableElement above = null;
        for (int i = 0; i < pieces.Count; i++) {
            var piece = pieces[i];
            var row = Instantiate(artefactRowPrefab, artefactList);
            row.name = piece.ToString();
            row.GetComponentInChildren<TMP_Text>().text = piece.GetName();
            row.GetComponent<Button>().onClick.AddListener(() => OnClickArtefact(piece));
            var element = row.GetComponent<DIYModeUISelectableElement>();
            element.m_Row = i;
            element.m_NavUp = above;
            if (above != null) {
                above.m_NavDown = element;
            }
            above = element;
        }
        DIYModeUISelectableElement.TotalNumerOfRowsInListOfArtefacts = pieces.Count - 1;
        if (AmazonFireTV.Platform.AnyTV && artefactList.childCount > 0) {
            artefactList.GetChild(0).GetComponent<DIYModeUISelectableElement>().WasSelectedAsFirstNavigationElement();
        }
    }

    public void OnClickArtefact(PieceManager.Piece piece)
    {
        GameManager.instance.diyModeService.WriteTag(piece);
    }

    public void OnClickBack()
    {
        GameManager.instance.SetState(GameManager.State.AppSettings);
    }
}
