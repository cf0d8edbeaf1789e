/*
 * Generic pool of component instances kept in a queue under a parent transform and filled in the
 * constructor. Get always returns an active object, creating one when the queue is empty. Return
 * deactivates the object and queues it again.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pool<T> where T : Component
{
    private readonly T _prefab;
    private readonly Transform _parent;
    private readonly Queue<T> _pool = new Queue<T>();

    public Pool(T prefab, int initialSize, Transform parent) {
        _prefab = prefab;
        _parent = parent;

        for (int i = 0; i < initialSize; i++) {
            _pool.Enqueue(Create());
        }
    }

    private T Create() {
        // Instantiate on a component clones its whole GameObject and returns the matching
        // component on the copy.
        T obj = Object.Instantiate(_prefab, _parent);
        obj.gameObject.SetActive(false);
        return obj;
    }

    public T Get() {
        if (_pool.Count == 0) {
            T created = Create();
            created.gameObject.SetActive(true);
            return created;
        }
        else {
            T obj = _pool.Dequeue();
            obj.gameObject.SetActive(true);
            return obj;
        }
    }

    public void Return(T obj) {
        obj.gameObject.SetActive(false);
        _pool.Enqueue(obj);
    }
}
