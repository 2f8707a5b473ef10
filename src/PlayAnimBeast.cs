/*
 * On enable, sets up a beast image stack from a definition, plays one named animation followed by
 * endangered or idle, and syncs its timing.
 */
using UnityEngine;

public class PlayAnimBeast : MonoBehaviour
{
    public BeastImageStack bis;
    public bool playEndangeredAfter;
    public string anim;
    public BeastDefinition beastDef;
    public bool fab;
    
    private void OnEnable()
    {
        if (fab)
        {
            // fab uses a fixed 20 instead of the definition's startChangeAfterPop.
            bis.SetParts(beastDef, 20);
        }
        else
        {
            bis.SetParts(beastDef, beastDef.startChangeAfterPop);   
        }
        
        if (playEndangeredAfter)
        {
            bis.PlayAnimationThenEndangered(anim);    
        }
        else
        {
            bis.PlayAnimationThenIdle(anim);    
        }
        
        bis.SyncTime();
    }
}
