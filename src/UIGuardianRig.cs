/*
 * Builds a guardian's animated rig by cloning an animator prefab chosen by region and active flag,
 * placed at a hidden placeholder's position. Child transforms attached to the body or score circle
 * are stored in lists, so they can be reparented onto each new clone whenever the region or
 * activeness changes. The current animation name and normalized time are stored too, so a swapped
 * rig resumes where the old one was. Update restarts the stored animation whenever it is not
 * playing. The speech bubble and the score are created lazily, on first use.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class UIGuardianRig : MonoBehaviour
{
    /// <summary>
    /// These are the child names walked from the clone's root to find each attach point. The body
    /// slot sits three levels down, and the score circle slot six levels down.
    /// </summary>
    private static readonly ReadOnlyCollection<string> BODY_PATH = new List<string>{
        "root",
        "body",
        "slot [body]"
    }.AsReadOnly();
    
    private static readonly ReadOnlyCollection<string> SCORE_CIRCLE_PATH = new List<string>{
        "root",
        "body",
        "forehead",
        "crown",
        "scorecircle",
        "slot [scorecircle]"
    }.AsReadOnly();
    
    public GuardianRigConfiguration _configuration;
    public Transform _placeholderGuardian;
    public BeastModel.Element _region;
    
    [Header("Internal")]
    public List<Transform> _bodyAttachments;
    /// <summary>
    /// Together with _bodyAttachments, this list outlives each animator clone and is replayed onto
    /// the new attach points after a rebuild.
    /// </summary>
    public List<Transform> _scoreCircleAttachments;
    public Transform _bodyAttachmentParent;
    public Transform _scoreCircleAttachmentParent;
    
    public Animator _guardianAnimator;
    public bool _active;
    public string _animationName;
    /// <summary>
    /// This is the time at which the stored animation starts, both when it is played and when
    /// Update restarts it.
    /// </summary>
    public float _normalizedTimeOnPlay;
    public UIGuardianTopSpeechBubble _topSpeechBubble;
    public UIGuardianScore _score;
    
    /// <summary>
    /// Keeps the current activeness; the rig is rebuilt only if the region actually differs.
    /// </summary>
    public void SetRegion(BeastModel.Element region)
    {
        SetAnimationPrefab(region, _active);
    }
    
    public void AttachToBody(Transform newChild)
    {
        AttachChild(newChild, _bodyAttachmentParent, _bodyAttachments);
    }
    
    public void DetachFromBody(Transform child)
    {
        DetachChild(child, _bodyAttachments);
    }
    
    public void AttachToScoreCircle(Transform newChild)
    {
        AttachChild(newChild, _scoreCircleAttachmentParent, _scoreCircleAttachments);
    }

    public void DetachFromScoreCicle(Transform child)
    {
        DetachChild(child, _scoreCircleAttachments);
    }

    public void SetActive()
    {
        SetAnimationPrefab(_region, true);
        SetScoreActiveness();
    }
    
    public void SetInactive()
    {
        SetAnimationPrefab(_region, false);
        SetScoreActiveness();
    }
    
    public void PlayAggressiveAnimation()
    {
        PlayAnimationByNameFromStart("aggressive");
    }
    
    public void PlayAwedAnimation()
    {
        PlayAnimationByNameFromStart("awed");
    }
    
    public void PlayCuriousAnimation()
    {
        PlayAnimationByNameFromStart("curious");
    }
    
    public void PlayFocusedAnimation()
    {
        PlayAnimationByNameFromStart("focused");
    }
    
    public void PlayIdleAnimation()
    {
        PlayAnimationByNameFromRandomTime("idle");
    }

    public void PlayInactiveIdleAnimation()
    {
        PlayAnimationByNameFromRandomTime("inactive");
    }
    
    public void PlayPanickedAnimation()
    {
        PlayAnimationByNameFromStart("panicked");
    }
    
    public void PlayPleasedAnimation()
    {
        PlayAnimationByNameFromStart("pleased");
    }
    
    public void PlayPowerUpAnimation()
    {
        PlayAnimationByNameFromStart("powerup");
    }
    
    public void PlayStaticIdleAnimation()
    {
        PlayAnimationByNameFromRandomTime("idlestatic");
    }
    
    public void PlaySadAnimation()
    {
        PlayAnimationByNameFromStart("sad");
    }
    
    public void PlayTalkingAnimation()
    {
        PlayAnimationByNameFromStart("talking");
    }
    
    /// <summary>
    /// The bubble prefab is chosen by region once, at first creation, and the same instance is
    /// reused after later region changes.
    /// </summary>
    public void ShowTopSpeechBubble(string speech)
    {
        if (_topSpeechBubble == null)
        {
            _topSpeechBubble = Instantiate<UIGuardianTopSpeechBubble>(SelectTopSpeechBubblePrefab(), transform, false);
        }
        _topSpeechBubble.Show(speech);
    }
    
    public void HideTopSpeechBubble()
    {
        if (_topSpeechBubble != null)
        {
            _topSpeechBubble.Hide();
        }
    }
    
    /// <summary>
    /// On first call, the score is instantiated, parented to the score circle attach point and
    /// tinted for the current activeness. Every call then updates the number and pulses it.
    /// </summary>
    public void ShowScore(int value)
    {
        if (_score == null)
        {
            _score = Instantiate<UIGuardianScore>(_configuration.guardianScorePrefab, transform, false);
            AttachToScoreCircle(_score.transform);
            SetScoreActiveness();
        }
        _score.Show(value);
        _score.Pulse();
    }
    
    /// <summary>
    /// _guardianAnimator is normally null at this point, so this call builds the first clone and
    /// starts idle at time 0.
    /// </summary>
    private void Awake()
    {
        _placeholderGuardian.gameObject.SetActive(false);
        SetAnimationPrefab(_region, true);
    }
    
    /// <summary>
    /// This restarts the current animation from _normalizedTimeOnPlay whenever the animator reports
    /// that it is not playing.
    /// </summary>
    private void Update()
    {
        if (!_guardianAnimator.IsPlaying(_animationName))
        {
            _guardianAnimator.Play(_animationName);
            _guardianAnimator.SetNormalizedTime(_normalizedTimeOnPlay);
        }
    }
    
    /// <summary>
    /// The rig is rebuilt only when there is no animator yet or the region or activeness differs.
    /// The new clone copies the placeholder's local position, rotation and scale under the same
    /// parent. The attach points are then looked up on the new clone, and the old clone is
    /// destroyed after the new one takes over the animation.
    /// </summary>
    private void SetAnimationPrefab(BeastModel.Element region, bool active)
    {
        if (_guardianAnimator == null || region != _region || active != _active)
        {
            _region = region;
            _active = active;
            Animator oldAnimator = _guardianAnimator;
            _guardianAnimator = Instantiate<Animator>(SelectAnimationPrefab(_region, _active));
            
            Transform guardianAnimatorTransform = _guardianAnimator.transform;
            guardianAnimatorTransform.SetParent(_placeholderGuardian.parent);
            guardianAnimatorTransform.localPosition = _placeholderGuardian.transform.localPosition;
            guardianAnimatorTransform.localRotation = _placeholderGuardian.transform.localRotation;
            guardianAnimatorTransform.localScale = _placeholderGuardian.transform.localScale;
            
            _bodyAttachmentParent = guardianAnimatorTransform.FindChildByPath(BODY_PATH);
            _scoreCircleAttachmentParent = guardianAnimatorTransform.FindChildByPath(SCORE_CIRCLE_PATH);
            
            // The old clone's progress is read before both animators are reset to idle at 0. When
            // the object is inactive, the previously stored time is kept.
            if (oldAnimator != null && gameObject.activeInHierarchy)
            {
                _normalizedTimeOnPlay = oldAnimator.GetNormalizedTime();
                
                _guardianAnimator.Play("idle", 0, 0f);
                _guardianAnimator.SetNormalizedTime(0f);
                
                oldAnimator.Play("idle", 0, 0f);
                oldAnimator.SetNormalizedTime(0f);
            }
            
            // Each stored child is already in its list, so AttachChild adds nothing and the loop
            // does not change the list it walks. It only reparents the child onto the new attach
            // point.
            foreach (Transform attachment in _bodyAttachments)
            {
                AttachToBody(attachment);
            }
            
            foreach (Transform attachment in _scoreCircleAttachments)
            {
                AttachToScoreCircle(attachment);
            }
            
            // With an old clone, the stored animation continues at the captured time. A first
            // build starts idle from 0.
            if (oldAnimator != null)
            {
                PlayAnimationByNameFromNormalizedTime(_animationName, _normalizedTimeOnPlay);
                Destroy(oldAnimator.gameObject);
            }
            else
            {
                PlayAnimationByNameFromNormalizedTime("idle", 0f);
            }
        }
    }
    
    private void PlayAnimationByNameFromStart(string animationName)
    {
        PlayAnimationByNameFromNormalizedTime(animationName, 0f);
    }
    
    private void PlayAnimationByNameFromRandomTime(string animationName)
    {
        PlayAnimationByNameFromNormalizedTime(animationName, UnityEngine.Random.Range(0f, 1f));
    }
    
    /// <summary>
    /// The name and time are stored even while the object is inactive, so Update plays them once it
    /// is active again.
    /// </summary>
    private void PlayAnimationByNameFromNormalizedTime(string animationName, float normalizedTime)
    {
        _animationName = animationName;
        _normalizedTimeOnPlay = normalizedTime;
        
        if (gameObject.activeInHierarchy)
        {
            _guardianAnimator.Play(animationName);
            _guardianAnimator.SetNormalizedTime(normalizedTime);
        }
    }
    
    private void SetScoreActiveness()
    {
        if (_score != null)
        {
            Color color = SelectScoreColor();
            _score.SetColor(color);
        }
    }
    
    /// <summary>
    /// Only Air, Land and Sea have prefabs; any other element throws.
    /// </summary>
    private Animator SelectAnimationPrefab(BeastModel.Element region, bool active)
    {
        switch (region)
        {
            case BeastModel.Element.Air: return active ? _configuration.airActivePrefab : _configuration.airInactivePrefab;
            case BeastModel.Element.Land: return active ? _configuration.landActivePrefab : _configuration.landInactivePrefab;
            case BeastModel.Element.Sea: return active ? _configuration.seaActivePrefab : _configuration.seaInactivePrefab;
            default: throw new System.ArgumentOutOfRangeException("Trying to SelectAnimationPrefab for unsupported Element on UIGuardianRig");
        }
    }
    
    private UIGuardianTopSpeechBubble SelectTopSpeechBubblePrefab()
    {
        switch (_region)
        {
            case BeastModel.Element.Air: return _configuration.airSpeechBubblePrefab;
            case BeastModel.Element.Land: return _configuration.landSpeechBubblePrefab;
            case BeastModel.Element.Sea: return _configuration.seaSpeechBubblePrefab;
            default: throw new System.ArgumentOutOfRangeException("Trying to SelectSpeechBubblePrefab for unsupported Element on UIGuardianRig");
        }
    }
    
    /// <summary>
    /// An active guardian's score is always white. An inactive one uses its region's configured
    /// color.
    /// </summary>
    private Color SelectScoreColor()
    {
        if (_active)
        {
            return Color.white;
        }
        switch (_region)
        {
            case BeastModel.Element.Air: return _configuration.airInactiveGuardianScoreColor;
            case BeastModel.Element.Land: return _configuration.landInactiveGuardianScoreColor;
            case BeastModel.Element.Sea: return _configuration.seaInactiveGuardianScoreColor;
            default: throw new System.ArgumentOutOfRangeException("Trying to SelectScoreColour for unsupported Element on UIGuardianRig");
        }
    }
    
    /// <summary>
    /// The child is recorded once, even if it is attached again.
    /// </summary>
    private void AttachChild(Transform child, Transform parent, List<Transform> attachments)
    {
        if (!attachments.Contains(child))
        {
            attachments.Add(child);
        }
        
        // Without an attach point, the child stays in the list and is reparented on the next
        // rebuild.
        if(parent != null)
        {
            child.SetParent(parent);
        }
    }
    
    /// <summary>
    /// This only stops the child being reparented on later rebuilds; its current parent is left
    /// unchanged.
    /// </summary>
    private void DetachChild(Transform child, List<Transform> attachments)
    {
        if (attachments.Contains(child))
        {
            attachments.Remove(child);
        }
    }
}
