using UnityEngine;

public class PlayerComandEvent : GameEvent
{
    public UnitId UnitId;
    public UnitAction LifeCycleUnit;
    /// <summary>
    /// Command sent from a UI button, naming a unit and an action.
    /// </summary>
    public PlayerComandEvent(UnitId unitId = UnitId.none, UnitAction lifeCycleUnit = UnitAction.Cooldown) : base("PlayerComand") {
        UnitId = unitId;
        LifeCycleUnit = lifeCycleUnit;
    }
}
