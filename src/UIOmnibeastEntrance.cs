/*
 * Creates the crown and logo objects for an omnibeast entrance and fades in the world's piece name
 * and type texts. Init must be called first: it binds the UI manager, subscribes to UI cancel and
 * takes the two text fields from the world.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIOmnibeastEntrance : MonoBehaviour
{
  public UIOmnibeastEntranceCrown _omnibeastEntranceCrownPrefab;
  public UIOmnibeastLogo _omnibeastLogoPrefab;
  public ManualTween _fadePieceTextTween;

  [Header("Internal")]
  public UIManager _uiManager;
  public TextMeshProUGUI _pieceName;
  public TextMeshProUGUI _pieceType;

  public void Init(UIManager uiManager)
  {
    _uiManager = uiManager;

    _uiManager.onCancelUI += OnCancelUI;

    _pieceName = _uiManager.uiWorld.pieceName;
    _pieceType = _uiManager.uiWorld.pieceType;
  }

  public UIOmnibeastEntranceCrown CreateEntranceCrown(Transform parent)
  {
    return Instantiate(_omnibeastEntranceCrownPrefab, parent);
  }

  public UIOmnibeastLogo CreateLogo(Transform parent)
  {
    return Instantiate(_omnibeastLogoPrefab, parent);
  }

  public void FadePlacingText(BaseDurational.Duration duration)
  {
    _fadePieceTextTween.Start(duration, 0, 1);
  }

  void Update()
  {
    if (_fadePieceTextTween.running)
    {
      var t = _fadePieceTextTween.Update();
      _pieceName.SetAlpha(t);
      _pieceType.SetAlpha(t);
    }
  }

  void OnDestroy()
  {
    // Alpha is restored to 1 on destroy, so the shared texts stay visible even if the fade was cut
    // short.
    _pieceName.SetAlpha(1);
    _pieceType.SetAlpha(1);
    _uiManager.onCancelUI -= OnCancelUI;
  }

  void OnCancelUI()
  {
    _uiManager.ChangeDuration(_fadePieceTextTween);
  }
}
