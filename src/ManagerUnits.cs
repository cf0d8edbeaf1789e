/*
 * Owns every unit by UnitId and reacts to PlayerComandEvent messages from the EventBus. It creates
 * or respawns units, sends them to attack, or destroys them. For an attack it asks ManagerTowers
 * for a tower slot and snaps it onto the NavMesh. It then releases any slot the unit held before
 * and records the new one in _unitsTarget. Die, called back by the unit, frees and forgets that
 * slot. Units stay in _units after dying, so a later create order reuses them through respawn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class ManagerUnits : MonoBehaviour
{
    private Dictionary<UnitId, ControllerUnit> _units = new Dictionary<UnitId, ControllerUnit>();
    /// <summary>
    /// Holds the tower and slot each unit currently occupies, so the slot can be released on a new
    /// order or on death.
    /// </summary>
    private Dictionary<UnitId, SettingTargetMove> _unitsTarget = new Dictionary<UnitId, SettingTargetMove>();
    /// <summary>
    /// Farthest distance, in world units, at which a slot position may be snapped onto the NavMesh.
    /// </summary>
    private float _maxDistance = 5f;

    [SerializeField] private Transform _positionToCreateUnit;
    [SerializeField] private UnitSpawner _unitSpawner;

    public static ManagerUnits Instance { get; private set; }
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Subscribing in OnEnable and unsubscribing in OnDisable keeps disabled managers from handling
    /// commands.
    /// </summary>
    private void OnEnable()
    {
        EventBus.Subscribe<PlayerComandEvent>(ChangeState);
    }

    private void OnDisable()
    {
        EventBus.Unsubscribe<PlayerComandEvent>(ChangeState);
    }

    private void ChangeState(PlayerComandEvent obj)
    {
        switch (obj.LifeCycleUnit)
        {
            case UnitAction.Cooldown:
                WaitCoolDown(obj.UnitId);
                break;
            case UnitAction.Creat:
                CreatUnit(obj.UnitId);
                break;
            case UnitAction.Attack:
                StartAttack(obj.UnitId);
                break;
            // Ready and Destroy are handled the same way, by destroying the unit.
            case UnitAction.Ready:
                HandleDestroy(obj.UnitId);
                break;
            case UnitAction.Destroy:
                HandleDestroy(obj.UnitId);
                break;
        }
    }

    private void HandleDestroy(UnitId unitId)
    {
        if (_units.ContainsKey(unitId) == false)
        {
            Debug.Log("вы пытаетесь уничтожить не существующего юнита");
            return;
        }

        // The unit's HandleDestroy runs its death step, which calls back Die here to release its
        // slot.
        _units[unitId].HandleDestroy();
    }

    private void StartAttack(UnitId unitId)
    {
        if (_units.ContainsKey(unitId))
        {
            // ManagerTowers.Instance must already exist, or this call throws.
            if (ManagerTowers.Instance.GetPositionToMove(_units[unitId].transform.position, out var settingTargetMove, out var tower) == false)
                return; 
            // в результат получаем ближчайший слот на навмеш поверхности
            if (TryGetClosestPoint(settingTargetMove.slot.position, out Vector3 result) == false)
                return;
            // The previous slot is released after the new one is obtained, so a repeated attack
            // order leaves the unit holding only one slot.
            if (_unitsTarget.TryGetValue(unitId, out var oldTarget))
                oldTarget.currentTower.ReleaseSlot(oldTarget.slot);
            _unitsTarget[unitId] = settingTargetMove;
            
            _units[unitId].MoveToTarget(result, tower);
        }
    }

    public void Die(UnitId unitId)
    {
        if (_unitsTarget.TryGetValue(unitId, out var target))
            target.currentTower.ReleaseSlot(target.slot);
        _unitsTarget.Remove(unitId);
    }

    private void CreatUnit(UnitId unitId)
    {
        if (_units.ContainsKey(unitId) == false)
        {
            // Spawn returns null when no free point is found, and then nothing is stored or
            // initialized.
            ControllerUnit controllerUnit = _unitSpawner.Spawn();
            if (controllerUnit != null)
                _units.Add(unitId, controllerUnit);
            else
                return;
        }
        else
        {
            _unitSpawner.Respawn(_units[unitId]);
        }
        // Init restores full HP and the manager reference for both new and respawned units.
        _units[unitId].Init(unitId, this);
    }

    private void WaitCoolDown(UnitId unitId)
    {

    }

    public bool TryGetClosestPoint(Vector3 target, out Vector3 result)
    {
        // Searches for the nearest NavMesh point within 5 units in any area; on failure result is
        // the zero vector.
        if (NavMesh.SamplePosition(target, out NavMeshHit hit, _maxDistance, NavMesh.AllAreas))
        {
            result = hit.position;
            return true;
        }

        result = Vector3.zero;
        return false;
    }   
}
