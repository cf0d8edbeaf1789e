/*
 * Spawns visual effects in response to EffectEvent on the bus. Each effect is drawn from a
 * per-type pool that Awake builds from the serialized list. The effect is placed at the event's
 * position, given a way to return to its own pool, and played for its type's configured lifetime.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControllerEffectsPool : MonoBehaviour
{
    [SerializeField] private List<EffectPoolData> _effects;
    private Dictionary<EffectType, EffectPoolData> _map;

    private void OnEnable() {
        EventBus.Subscribe<EffectEvent>(OnEffect);
    }

    private void OnDisable() {
        EventBus.Unsubscribe<EffectEvent>(OnEffect);
    }

    private void Awake() {
        Build();
    }

    private void Build() {
        _map = new Dictionary<EffectType, EffectPoolData>(_effects.Count);

        foreach (EffectPoolData data in _effects) {
            // The first entry for a type wins; later duplicates are logged and get no pool.
            if (_map.ContainsKey(data.Type)) {
                Debug.LogError($"Duplicate EffectType: {data.Type}");
                continue;
            }

            data.Pool = new Pool<PooledEffect>(
                data.Prefab,
                data.InitialSize,
                transform
            );

            _map.Add(data.Type, data);
        }
    }



    private void OnEffect(EffectEvent e) {
        // Events with IsActive false, or with a type that has no pool, are ignored.
        if (!e.IsActive) return;
        if (!_map.TryGetValue(e.Type, out EffectPoolData data)) return;
        PooledEffect eff = data.Pool.Get();

        eff.transform.position = e.TransformPositionPlacement;

        // The closure captures this type's data, so the effect goes back to the pool it came from.
        eff.Init((obj) => data.Pool.Return(obj));
        eff.Play(data.LifeTime);

    }
}
