/*
 * Keeps a queue of inactive bullet instances parented to this object. Awake fills it, and it grows
 * by one bullet whenever it runs empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletPool : MonoBehaviour
{
    [SerializeField] private BulletTower _prefab;
    [SerializeField] private int _initialSize = 20;

    private readonly Queue<BulletTower> _pool = new();

    private void Awake() {
        for (int i = 0; i < _initialSize; i++)
            CreateBullet();
    }

    private BulletTower CreateBullet() {
        BulletTower bullet = Instantiate(_prefab, transform);
        bullet.gameObject.SetActive(false);
        _pool.Enqueue(bullet);
        return bullet;
    }

    /// <summary>
    /// The returned bullet is still inactive; BulletTower.Init activates it. On an empty queue the
    /// new bullet is enqueued and then immediately dequeued.
    /// </summary>
    public BulletTower Get() {
        if (_pool.Count == 0)
            CreateBullet();

        return _pool.Dequeue();
    }

    public void Return(BulletTower bullet) {
        bullet.gameObject.SetActive(false);
        _pool.Enqueue(bullet);
    }
}
