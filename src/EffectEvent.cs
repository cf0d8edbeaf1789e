/*
 * Requests a pooled visual effect of a given type at a world position. ControllerEffectsPool acts
 * on it only when IsActive is true.
 */
using UnityEngine;

public class EffectEvent : GameEvent
{
    public Vector3 TransformPositionPlacement;
    public bool IsActive;
    public float ScaleMultiplier;

    public EffectType Type;
    public string TextScore;

    /// <summary>
    /// Every effect type gets the same base name; EventBus routes by class, not by this name.
    /// </summary>
    public EffectEvent(Vector3 positionCreate, EffectType type, float scaleMultiplier = 1, bool isActive = true, string textScore = "") : base("ExplosionBall") {
        TransformPositionPlacement = positionCreate;
        IsActive = isActive;
        ScaleMultiplier = scaleMultiplier;

        Type = type;
        TextScore = textScore;
    }
}
public enum EffectType
{
    CrashObstacle,
    Coin,
    CoinMagnet,
    CreatTower,
    PlayerJump,
    Clone,
    PlayerDestroy,
    Buble,
    HitUnit,
}
