/*
 * Pairs a tower with the slot a unit has reserved on it, so the slot can be released later.
 */
using UnityEngine;

public class SettingTargetMove
{ 
    public ControllerTower currentTower;
    public TargetSlot slot;
}
