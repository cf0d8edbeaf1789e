/*
 * Plays a unit's Animator states by enum value. SetAnimator sets a bool or fires a trigger named
 * after the value. StartAnimationAndAction fires the trigger and runs a coroutine that invokes a
 * callback once the new state reaches a chosen normalized time outside a transition. A per-type
 * flag in _processingAnimation stops a second request of the same type from starting while one is
 * still waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimatorControllerUnit : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    private Dictionary<TypeAnimationUnits, bool> _processingAnimation = new Dictionary<TypeAnimationUnits, bool>();
    
    /// <summary>
    /// With isActivate true the name is set as a bool parameter; otherwise it is fired as a
    /// trigger. The Animator therefore needs a parameter with that exact name and kind.
    /// </summary>
    public void SetAnimator(TypeAnimationUnits typeAnimation, bool isActivate = false)
    {
        if (typeAnimation == TypeAnimationUnits.None)
            return;

        if (isActivate)
            _animator.SetBool(typeAnimation.ToString(), isActivate);
        else
            _animator.SetTrigger(typeAnimation.ToString());
    }

    /// <summary>
    /// normalizeTimeDoAction is the fraction of the clip after which the callback runs. For
    /// example, 0.9 fires it at 90% and the default 1 fires it at the clip's end.
    /// </summary>
    public void StartAnimationAndAction(TypeAnimationUnits typeAction, Action action, float normalizeTimeDoAction = 1)
    {
        if(_processingAnimation.ContainsKey(typeAction))
        {
            // A type whose flag is still true is ignored, so a repeated Hit or Attack request
            // during its animation is dropped rather than queued.
            if (_processingAnimation[typeAction])
                return;
        }
        else
        {
            _processingAnimation.Add(typeAction, false);
        }
        StartCoroutine(TriggerAnimationWithCallback(typeAction, action, normalizeTimeDoAction));
    }

    IEnumerator TriggerAnimationWithCallback(TypeAnimationUnits typeAction, Action action, float normalizeTimeDoAction)
    {
        if (_animator == null)
            yield break;

        _processingAnimation[typeAction] = true;
        int layer = 0;
        _animator.SetTrigger(typeAction.ToString());
        // The Animator takes the trigger on its next update and until then reports the previous
        // clip, whose time may be past the end, so the checks start a frame later.
        yield return null;
        // A normalized time above zero means the triggered state has begun playing.
        yield return new WaitUntil(() =>
        {
            return _animator != null && _animator.GetCurrentAnimatorStateInfo(layer).normalizedTime > 0;
        });

        yield return new WaitUntil(() =>
        {
            if (_animator != null)
            {
                // Requiring no transition keeps a blend-out, which can still report a high time,
                // from firing the callback early.
                if (_animator.GetCurrentAnimatorStateInfo(layer).normalizedTime >= normalizeTimeDoAction && _animator.IsInTransition(layer) == false)
                    return true;
            }
            return false;
        });

        // The flag is cleared before the callback, so the callback itself may start the same
        // animation again.
        _processingAnimation[typeAction] = false;
        action?.Invoke();
    }

}
/// <summary>
/// Each name except None must match an Animator parameter, because the value's ToString is used as
/// the parameter name.
/// </summary>
public enum TypeAnimationUnits
{
    None,
    Walk,
    Attack,
    Hit,
    Die
}
