/*
 * Tracks a tower's health and hands out attack positions around it to units. Awake builds eight
 * slots in a ring at ConfigDynamic.DistanceToAttackUnit, moving each to the nearest NavMesh point
 * when one is found. TryGetSlot reserves the nearest free slot and ReleaseSlot frees it.
 * TryDestroy applies damage and updates the health bar; at zero health it frees every slot and
 * marks the tower dead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ControllerTower : MonoBehaviour
{
    [SerializeField] private TowerId _towerId;
    [SerializeField] private bool _isAlive = true;
    [SerializeField] private Image _hpFill;
    [SerializeField] private float _hpTower = 100;
    /// <summary>
    /// Start copies this into _hpTower, replacing the serialized starting value.
    /// </summary>
    private float _maxHp = 100;
    private List<TargetSlot> _slots;

    public TowerId GetTowerId => _towerId;
    public bool GetIsAlive => _isAlive;

    private void Start() {
        _hpTower = _maxHp;
    }

    /// <summary>
    /// Scans every slot, comparing squared distances so no square root is needed; on a tie the
    /// lower index wins. The chosen slot is marked occupied before returning, so callers must call
    /// ReleaseSlot when they are done with it.
    /// </summary>
    public bool TryGetSlot(Vector3 unitPos, out TargetSlot slot) {
        slot = null;
        float minSqrDistance = float.MaxValue;
        float sqrDistance;
        int nearestSlot = -1;
        for (int i = 0; i < _slots.Count; i++) {
            if (!_slots[i].IsOccupied) {
                sqrDistance = (_slots[i].position - unitPos).sqrMagnitude;
                if (sqrDistance < minSqrDistance) {
                    nearestSlot = i;
                    minSqrDistance = sqrDistance;
                }
            }
        }

        // When every slot is occupied, the method returns false and slot stays null.
        if (nearestSlot == -1) {
            return false;
        }

        _slots[nearestSlot].IsOccupied = true;
        slot = _slots[nearestSlot];
        return true;
    }

    public void ReleaseSlot(TargetSlot slot) {
        slot.IsOccupied = false;
    }

    private void CreatPositionForAttack() {
        _slots = new List<TargetSlot>();
        int count = 8;
        float radius = ConfigDynamic.DistanceToAttackUnit;
        for (int i = 0; i < count; i++) {
            // Angles step by 45 degrees: i = 2 gives PI/2, so dir is (0, 0, 1) and the slot sits
            // radius units along +Z from the tower.
            float angle = (i / (float)count) * Mathf.PI * 2f;
            Vector3 dir = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));

            Vector3 worldPos = transform.position + dir * radius;

            // If no NavMesh point lies within 5.5 units, the raw ring position is kept.
            if (UnityEngine.AI.NavMesh.SamplePosition(worldPos, out UnityEngine.AI.NavMeshHit hit,
                    5.5f, UnityEngine.AI.NavMesh.AllAreas)) {
                worldPos = hit.position;
            }

            _slots.Add(new TargetSlot { position = worldPos });
        }
    }

    private void Awake() {
        CreatPositionForAttack();
    }

    public bool TryDestroy(float damageUnit) {
        _hpTower -= damageUnit;
        // Clamped at zero so the fill never goes negative: a tower at 30 hp taking 50 damage ends
        // at 0 hp with fill 0.
        _hpTower = Mathf.Max(0, _hpTower);
        _hpFill.fillAmount = _hpTower / _maxHp;

        // Once the tower is at zero, every further call also returns true.
        if (_hpTower <= 0f) {
            foreach (TargetSlot slot in _slots) {
                slot.IsOccupied = false;
            }

            _isAlive = false;
            return true;
        }

        return false;
    }
}

/// <summary>
/// Attack position around a tower; position is set when the slot is created, and IsOccupied is
/// toggled by the tower.
/// </summary>
public class TargetSlot
{
    public Vector3 position = Vector3.zero;
    public bool IsOccupied;
}
public enum TowerId
{
    Tower0,
    Tower1
}
