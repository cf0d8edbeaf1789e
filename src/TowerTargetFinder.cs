/*
 * Controls a turret's targeting. While nothing is locked, a DOTween radar grows a search radius
 * from zero to _maxRadius, looping by default. Every _scanInterval seconds an overlap sphere of
 * that radius locks the nearest living ControllerUnit. Once locked, the radar stops and each frame
 * the turret is tweened toward the target. When the turret is within _fireAngleThreshold degrees,
 * a coroutine fires pooled bullets every half second. When the target is destroyed or drops to
 * zero HP, firing stops and the radar restarts. _hasTarget, _isFiring and the running coroutine
 * are kept in step by every path that changes them.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TowerTargetFinder : MonoBehaviour
{
    [SerializeField] private LayerMask _targetLayer;
    [Header("Search")]
    [SerializeField] private float _maxRadius = 5f;
    [SerializeField] private float _scanInterval = 0.1f;
    [Header("UI")]
    [SerializeField] private Image _radiusImage;

    [Header("Radar")]
    [SerializeField] private float _expandDuration = 1f;
    [SerializeField] private Ease _ease = Ease.Linear;
    [SerializeField] private bool _loop = true;
    [SerializeField] private float _uiScaleFactor = 1f;

    [SerializeField] private Transform _turret;
    [SerializeField] private Transform _bulletStartPosition;
    [SerializeField] private float _rotateDuration = 0.3f;
    [SerializeField] private float _fireAngleThreshold = 2f;
    [SerializeField] private BulletPool _bulletPool;
    private float _damageTower = 5f;

    /// <summary>
    /// Overlap results beyond 32 colliders are dropped, so in a crowd the nearest unit may be
    /// missed.
    /// </summary>
    private readonly Collider[] _buffer = new Collider[32];

    private bool _hasTarget;
    private bool _isFiring;

    private Tween _rotateTween;
    private Tween _radiusTween;
    /// <summary>
    /// Set only by the radar tween through SetRadius, and used as the live scan radius.
    /// </summary>
    private float _currentRadius;

    private float _timer;
    private ControllerUnit _currentTarget;

    private void OnEnable()
    {
        StartRadar();
    }

    private void OnDisable()
    {
        // Killing tweens and coroutines keeps them from running on a disabled turret. OnEnable
        // starts a fresh radar.
        _radiusTween?.Kill();
        _rotateTween?.Kill();
        StopAllCoroutines();
        _isFiring = false;
    }

    private void Update()
    {
        // The timer keeps running while a target is locked, but scans happen only when none is.
        _timer += Time.deltaTime;

        if (_hasTarget)
        {
            if (IsTargetValid() == false)
                ResetTarget();
            else
                HandleAimAndFire();
        }

        if (_timer >= _scanInterval)
        {
            _timer = 0f;

            if (_hasTarget == false)
                Scan();
        }
    }

    private bool IsTargetValid()
    {
        // The Unity null check also treats a destroyed unit as invalid.
        return _currentTarget != null && _currentTarget.GetHP > 0;
    }

    private void ResetTarget()
    {
        // Does nothing when no target is locked, so the radar is not restarted twice. A destroyed
        // target still counts as locked, so its lock is dropped too.
        if (_hasTarget == false)
            return;

        _currentTarget = null;
        _hasTarget = false;
        StopAllCoroutines();
        _isFiring = false;

        StartRadar();

        if (_radiusImage != null)
            _radiusImage.gameObject.SetActive(true);
    }

    private void StartRadar()
    {
        _currentRadius = 0f;

        // With _loop true the tween repeats without end, and each loop restarts the radius at
        // zero. With _loop false it runs once and stays at _maxRadius.
        _radiusTween = DOTween.To(() => _currentRadius,
                r => SetRadius(r),
                _maxRadius,
                _expandDuration)
            .SetEase(_ease)
            .SetLoops(_loop ? -1 : 1);
    }

    private void SetRadius(float value)
    {
        _currentRadius = value;

        if (_radiusImage != null)
        {
            // For example, a radius of 2.5 with a factor of 1 scales the image to 2.5 on X and Y.
            float scaled = _currentRadius * _uiScaleFactor;
            _radiusImage.transform.localScale = new Vector3(scaled, scaled, 1f);
        }
    }

    private void Scan()
    {
        if (_hasTarget)
            return;

        // The sphere uses the current radar radius, so a unit is found only once the ring reaches
        // it. With radius 5, duration 1 and linear ease, the radius is 2 after 0.4 seconds.
        int count = Physics.OverlapSphereNonAlloc(
            transform.position,
            _currentRadius,
            _buffer,
            _targetLayer);

        float minDist = float.MaxValue;
        ControllerUnit nearestUnit = null;

        for (int i = 0; i < count; i++)
        {
            var unit = _buffer[i].GetComponent<ControllerUnit>();

            if (unit == null)
                continue;

            if (unit.GetHP <= 0)
                continue;

            Vector3 diff = unit.transform.position- transform.position;
            // Squared distances are enough to compare, which avoids a square root per unit.
            float dist = diff.sqrMagnitude;

            if (dist < minDist)
            {
                minDist = dist;
                nearestUnit = unit;
            }
        }

        if (nearestUnit != null)
        {
            _currentTarget = nearestUnit;
            OnTargetFound();
        }
    }

    private void OnTargetFound()
    {
        _hasTarget = true;
        // Killing the radar leaves _currentRadius at the value it had when the target was found.
        _radiusTween?.Kill();

        if (_radiusImage != null)
            _radiusImage.gameObject.SetActive(false);
    }

    private void HandleAimAndFire()
    {
        // The direction keeps its vertical part, so the turret pitches as well as turns.
        Vector3 dir = (_currentTarget.transform.position - _turret.position).normalized;

        var angle = Vector3.Angle(_turret.forward, dir);
        // With a threshold of 2, an angle of 10 degrees keeps the turret turning and stops any
        // firing. At 1 degree firing starts.
        if (angle > _fireAngleThreshold)
        {
            RotateToTarget(dir);
            if (_isFiring)
            {
                StopAllCoroutines();
                _isFiring = false;
            }
        }
        else if (!_isFiring)
        {
            StartCoroutine(AutoFire());
        }
    }

    private void RotateToTarget(Vector3 dir)
    {
        var targetRot = Quaternion.LookRotation(dir);

        // The rotation tween is replaced every frame while the turret is off target, so only the
        // newest aim is followed.
        _rotateTween?.Kill();
        _rotateTween = _turret.DORotateQuaternion(targetRot, _rotateDuration)
            .SetEase(Ease.OutSine);
    }

    private IEnumerator AutoFire()
    {
        _isFiring = true;

        // The first shot is immediate, then one every 0.5 seconds. The loop ends when the target
        // is gone or the coroutine is stopped.
        while (true)
        {
            if (_currentTarget == null)
            {
                _isFiring = false;
                yield break;
            }

            Fire();

            yield return new WaitForSeconds(.5f);
        }
    }

    private void Fire()
    {
        var bullet = _bulletPool.Get();
        // A local copy keeps damage aimed at the unit this bullet was fired at, even if
        // _currentTarget changes before it lands.
        var target = _currentTarget;
        bullet.transform.position = transform.position;
        var bulletSetting = new BulletSetting
        {
            StartPosition = _bulletStartPosition.position,
            TargetTransform = _currentTarget.transform,
            Speed = 15, Action=() =>
            {
                // Damage goes to the unit the bullet was fired at, if it still exists.
                if(target != null)
                    target.TakeDamage(_damageTower);
            }
        };
        // The pool's Return method is handed to the bullet, so the bullet can give itself back to
        // the pool.
        bullet.Init(bulletSetting, _bulletPool.Return);
    }

    public ControllerUnit GetTarget() => _currentTarget;
}
