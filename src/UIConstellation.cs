/*
 * Hosts one instantiated constellation at a time. Setup replaces it and places it according to
 * miracle state, SetLinesFill maps a progress value through curves onto the lines and background
 * alpha, and FadeOutSockets starts a socket fade that Update applies each frame.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIConstellation : MonoBehaviour
{
    public ConstellationPrefab constellation;
    public AnimationCurve lineFillCurve;
    public AnimationCurve bgImageAlphaCurve;    
    public GameObject starPrefab;
    
    public Transform withoutMiraclesParent;
    public Transform withMiraclesParent;

    public Transform parent;
    public Transform bgStars;

    public ManualTween fadeSockets;

    /// <summary>
    /// Forces the with-miracles placement for the next Setup only; Setup clears it.
    /// </summary>
    public bool onetimeHigh;
    
	public void Setup(ConstellationPrefab prefab)
	{
		ClearSockets();
		
        // Cancelling a running fade drops its end handler, so a pending ClearSockets cannot hide
        // the new constellation's sockets.
        if (fadeSockets.running)
        {
            fadeSockets.ClearTweenEndEvents();
            fadeSockets.running = false;
        }
        
        if(constellation != null)
        {
            Destroy(constellation.gameObject);
        }
        
        bool withMiracles = GameManager.instance.miracleManager.currentMiracles.Any() || GameManager.instance.IsInTutorialForCurrentGameType() || onetimeHigh;
        onetimeHigh = false;
        transform.position = (withMiracles ? withMiraclesParent : withoutMiraclesParent).position;

		constellation = Instantiate(prefab, parent);
        bgStars.position = (withMiracles ? withMiraclesParent : withoutMiraclesParent).position;
	}

    /// <summary>
    /// The value is passed through both curves. Null entries in lines are skipped, and nothing
    /// happens before Setup has created a constellation.
    /// </summary>
    public void SetLinesFill(float value)
    {
        if(constellation != null)
        {
            float fillAmount = lineFillCurve.Evaluate(value);
            foreach(ConstellationLine l in constellation.lines )
            {
                if( l != null )
                {
                    l.SetShrinkPos(fillAmount);
                }
            }

            float imageValue = bgImageAlphaCurve.Evaluate(value);
            constellation.bgImage.SetAlpha(imageValue);
        }
    }

    public void Update()
	{
        if(fadeSockets.running)
        {
            float alpha = fadeSockets.Update();
            if(constellation != null)
            {
                foreach(StarSocket s in constellation.starSockets )
                {
                    s.SetAlpha(alpha);
                }
            }
        }
	}

    /// <summary>
    /// Fades socket alpha from 1 to 0 over duration, then ClearSockets deactivates the sockets.
    /// </summary>
    public void FadeOutSockets(float duration)
    {
        fadeSockets.Start(duration, 1.0f, 0.0f);
        fadeSockets.onTweenEndOnce += ClearSockets;
    }

    public void ClearSockets()
    {
        if(constellation != null)
        {
            foreach(StarSocket s in constellation.starSockets )
            {
                s.gameObject.SetActive(false);
            }
        }
    }
}
