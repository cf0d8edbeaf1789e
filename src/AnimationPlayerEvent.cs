/*
 * Carries a request over the event bus to play a player animation, with an activation flag and an
 * optional callback to run after the animation.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;


public class AnimationPlayerEvent : GameEvent
{
    public TypeAnimation TypeAnimation;
    public bool IsActivate;
    public System.Action ActionAfterAnimation;

    public AnimationPlayerEvent(TypeAnimation typeAnimation, bool isActivate = false, System.Action action = null) : base("AnimationPlayer") {
        ActionAfterAnimation = action;
        TypeAnimation = typeAnimation;
        IsActivate = isActivate;
    }
}
public enum TypeAnimation
{
}
