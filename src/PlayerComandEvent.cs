/*
 * Player command sent over the bus, naming a unit and an action for it. ControllerUI publishes the
 * Creat and Attack actions.
 */
using UnityEngine;

public class PlayerComandEvent : GameEvent
{
    public UnitId UnitId;
    public UnitAction LifeCycleUnit;
    public PlayerComandEvent(UnitId unitId = UnitId.none, UnitAction lifeCycleUnit = UnitAction.Cooldown) : base("PlayerComand") {
        UnitId = unitId;
        LifeCycleUnit = lifeCycleUnit;
    }
}
public enum UnitId
{
    none,
    Unit0,
    Unit1,
    Unit2,
    Unit3,
    Unit4
}
public enum UnitAction
{
    Cooldown,
    Creat,
    Attack,
    Ready,
    Destroy
}
