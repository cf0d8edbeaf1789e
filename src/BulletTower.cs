/*
 * Moves a bullet each frame toward a point above its target and ends the flight on arrival or when
 * the target is gone. Init must be called before it moves. Complete clears the active flag, runs
 * the hit callback, then passes the bullet to the return delegate.
 */
using System;
using UnityEngine;

public class BulletTower : MonoBehaviour
{
    /// <summary>
    /// Height added to the target's position so the bullet aims above its pivot.
    /// </summary>
    [SerializeField] private float _upPositionTarget = 1.5f; 
    private Transform _target;

    private float _speed;
    private Action _onComplete;
    private bool _isActive;
    private Action<BulletTower> _returnToPool;

    public void Init(BulletSetting bulletSetting, Action<BulletTower> returnToPool) {
        _target = bulletSetting.TargetTransform;
        _speed = bulletSetting.Speed;
        _onComplete = bulletSetting.Action;
        _returnToPool = returnToPool;
        _isActive = true;

        gameObject.SetActive(true);
        transform.position = bulletSetting.StartPosition;
    }

    private void Update() {
        if (!_isActive)
            return;
        // A target destroyed in flight ends the bullet, so it still goes back to the pool.
        if (_target == null) {
            Complete();
            return;
        }
        Vector3 targetPos = _target.position + Vector3.up * _upPositionTarget;
        Vector3 dir = targetPos - transform.position;
        // Skips rotating when the bullet is nearly at the target, because LookRotation of a
        // near-zero vector gives no usable direction.
        if (dir.sqrMagnitude > 0.0001f) {
            transform.rotation = Quaternion.LookRotation(dir);
        }

        transform.position =
            Vector3.MoveTowards(
                transform.position,
                targetPos,
                _speed * Time.deltaTime);

        // MoveTowards never overshoots, so the bullet stops exactly on targetPos, and this
        // threshold (about 0.03 units) catches arrival.
        if ((transform.position - targetPos).sqrMagnitude < 0.001f) {
            Complete();
        }
    }

    private void Complete() {
        // Cleared first so later Updates do nothing even if the return delegate leaves the object
        // active.
        _isActive = false;

        _onComplete?.Invoke();
        _returnToPool?.Invoke(this);
    }
}
