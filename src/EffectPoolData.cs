/*
 * Inspector entry for one effect type: its prefab, how many to create up front, and its lifetime
 * in seconds.
 */
using UnityEngine;

[System.Serializable]
public class EffectPoolData
{
    public EffectType Type;
    public PooledEffect Prefab;
    [System.NonSerialized]public Pool<PooledEffect> Pool;
    public int InitialSize = 10;
    public float LifeTime = 5;
}
