/*
 * Plays the Animator state named animName each time this component is enabled.
 */
using UnityEngine;

public class PlayAnim : MonoBehaviour
{

    public Animator _a;
    public Animator a { get {
            // Falls back to this GameObject's own Animator if none is assigned, then caches it.
            if (_a == null) {
                _a = GetComponent<Animator>();
            }
            return _a;
        } }
    void OnEnable()
    {
        a.Play(animName);
    }
    public string animName;
}
