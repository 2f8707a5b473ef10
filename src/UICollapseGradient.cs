/*
 * Fades an SVG gradient in when a competitive collapse starts for its region, or for any region
 * when showOnAll is set, and fades it out on any cancel. Handlers are hooked in OnEnable and
 * unhooked in OnDisable, and the gradient is made fully transparent on enable and on game reset.
 * Update writes the tween value as the alpha each frame while the tween runs.
 */
using UnityEngine;

public class UICollapseGradient : MonoBehaviour
{
    public SVGImporter.SVGRenderer gradient;
    public ManualTween tween;
    public bool showOnAll;
    public BeastModel.Element region;
    public float targetAlpha = 1;

    private void OnEnable()
    {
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
        gradient.SetAlpha(0);
    }

    /// <summary>
    /// Starting from the current alpha lets a fade that is still running turn round without a jump.
    /// </summary>
    void OnCollapse(CompetitivePlayer player, WeightManager.CollapseType type)
    {
        if (player.region == region || showOnAll)
        {
            tween.Start(0.3f, gradient.GetAlpha(), targetAlpha);
        }
    }
    
    /// <summary>
    /// No region check here: any cancelled collapse fades the gradient out.
    /// </summary>
    void OnUnCollapse()
    {
        tween.Start(0.3f, gradient.GetAlpha(), 0);
    }

    private void Update()
    {
        if(tween.running)
        {
            gradient.SetAlpha(tween.Update());
        }
    }
}
