/*
 * Tints a score text with _targetColor when a competitive collapse starts for its region, or for
 * any region when _showOnAll is set. The color goes back to the one read at enable time when a
 * collapse is cancelled or the game resets. Handlers are hooked in OnEnable and unhooked in
 * OnDisable.
 */
using TMPro;
using UnityEngine;

public class UICollapseScoreColor : MonoBehaviour
{
    public TextMeshProUGUI _text;
    public bool _showOnAll;
    public BeastModel.Element _region;
    public Color _targetColor;
    
    Color _originalColor;

    private void OnEnable()
    {
        // Captured before Reset runs, because Reset and OnUnCollapse both restore this value.
        _originalColor = _text.color;
        
        Reset();

        if (GameManager.instance != null)
        {
            GameManager.instance.onResetGame += Reset;
            GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse += OnCollapse;
            GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse += OnUnCollapse;
        }
    }

    private void OnDisable()
    {
        if (GameManager.instance != null)
        {
            GameManager.instance.onResetGame -= Reset;
            GameManager.instance.collapseManager.competitiveCollapseManager.onStartCompetitiveCollapse -= OnCollapse;
            GameManager.instance.collapseManager.competitiveCollapseManager.onCancelCompetitiveCollapse -= OnUnCollapse;
        }
    }

    void Reset()
    {
        _text.color = _originalColor;
    }

    void OnCollapse(CompetitivePlayer player, WeightManager.CollapseType type)
    {
        if (player.region == _region || _showOnAll)
        {
            _text.color = _targetColor;
        }
    }
    
    /// <summary>
    /// No region check here: any cancelled collapse restores the original color.
    /// </summary>
    void OnUnCollapse()
    {
        _text.color = _originalColor;
    }
}
