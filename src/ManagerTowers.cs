/*
 * Keeps one persistent instance holding the scene's tower list, and picks a move target for units.
 * The target is the first living tower in list order, plus a slot that tower grants for the unit's
 * position. Both are returned together as SettingTargetMove.
 */
using System.Collections.Generic;
using UnityEngine;

public class ManagerTowers : MonoBehaviour
{
    [SerializeField] private List<ControllerTower> _towers;

    public static ManagerTowers Instance { get; private set; }

    private void Awake()
    {
        // A second instance destroys its own object, so the first one stays as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public bool GetPositionToMove(Vector3 positionUnit, out SettingTargetMove settingTargetMove, out ControllerTower currentTower)
    {
        currentTower = null;
        settingTargetMove = null;

        // Towers are tried in list order, and the first living one wins even if it is farther away
        // or has no free slot.
        foreach (var tower in _towers)
        {
            if (tower.GetIsAlive)
            {
                currentTower = tower;
                break;
            }
        }

        if (currentTower == null)
            return false;

        // If that tower grants no slot, the method fails without trying later towers.
        if (!currentTower.TryGetSlot(positionUnit, out TargetSlot slot))
            return false;

        // иначе вычисляем всё заранее
        settingTargetMove = new SettingTargetMove { currentTower = currentTower, slot = slot };
        return true;
    }
}
