/*
 * Runs one unit's attack on a tower as a state machine stepped from Update by _actionUnit.
 * MoveToTarget sends the NavMeshAgent to a slot. When the agent has arrived and stopped, the unit
 * turns on the spot to face the tower. It then swings repeatedly, and each swing's animation
 * callback damages the tower. TakeDamage lowers HP and plays either Hit, with short
 * invulnerability, or Die. Die reports to ManagerUnits so the unit's tower slot is freed. The
 * Takedamage and Die states have no per-frame step, so the unit idles in them.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class ControllerUnit : MonoBehaviour
{
    [SerializeField] private NavMeshAgent _agent;
    [SerializeField] private AnimatorControllerUnit _animator;
    [SerializeField] private ParticleSystem _effect;
    [SerializeField] private Transform _shootPoint;  
    [SerializeField] private float _rotateSpeed = 360f;
    [SerializeField] private LayerMask _towerLayer;
    [SerializeField] private Image _hpImageFill;
    [SerializeField] private float _maxDistance = 20f; 
    private UnitAction _unitAction;
    private UnitId _unitId;
    private ManagerUnits _managerUnits;
    private ActionUnit _actionUnit;
    private float _timeToAttack;
    private bool _isAttacking;
    private float _coolDownAttack = 1f;
    private ControllerTower _currentTower;
    private float _hp = 100;
    private float _hpMax= 100f; 
    private float _damageUnit= 1;  

    public float GetHP => _hp;

    public void Init(UnitId unitId, ManagerUnits managerUnits)
    {
        _hp= _hpMax;
        ShowHP();
        _unitId = unitId;
        _managerUnits = managerUnits;
    }

    /// <summary>
    /// True only between a non-lethal hit and the end of its Hit animation; further damage in that
    /// window is ignored.
    /// </summary>
    private bool _isTemporaryInvulnerability;
    private Quaternion _targetRotation;

    public void TakeDamage(float damage)
    {
        if (_isTemporaryInvulnerability || _hp<=0)
            return;
        // The state before the hit is restored when Hit reaches 0.9 of its clip, so a unit that
        // was moving or attacking resumes that step.
        ActionUnit saveActionUnit= _actionUnit;
        _actionUnit = ActionUnit.Takedamage;
        _hp -= damage;
        // Clamping keeps the health bar fill at zero or above.
        _hp = Mathf.Max(0, _hp);
        if (_hp <= 0)
        {
            // Setting the destination to the current position halts the agent while Die plays.
            _agent.SetDestination(transform.position); 
            _animator.StartAnimationAndAction(TypeAnimationUnits.Die, DieUnit);
        }
        else
        {
            _isTemporaryInvulnerability = true;
            _animator.StartAnimationAndAction(TypeAnimationUnits.Hit, () => { _actionUnit = saveActionUnit;_isTemporaryInvulnerability = false; }, 0.9f);
        }
        ShowHP();
    }

    public void ShowHP()
    {
        // Fill is the HP fraction; for example 75 of 100 gives 0.75.
        _hpImageFill.fillAmount =  _hp/_hpMax;
    }

    /// <summary>
    /// ManagerUnits.Die releases the tower slot this unit held. HandleDestroy also runs this,
    /// without the Die animation.
    /// </summary>
    private void DieUnit()
    {
        Debug.Log("unit die");
        _actionUnit = ActionUnit.Die;
        _managerUnits.Die(_unitId);
        _currentTower = null;
    }

    private void Update()
    {
        switch (_actionUnit)
        {
            case ActionUnit.Move:
                CheckDistanceToTargetMove(); break;
            case ActionUnit.Rotate:
                HandleRotate(); break;
            case ActionUnit.Attack:
                Attack(); break;
        }
    }

    enum ActionUnit
    {
        None, Idle, Move, Rotate, Attack, Takedamage, Die
    }

    public void HandleDestroy()
    {
        DieUnit();
    }

    /// <summary>
    /// Arrival needs a finished path calculation, a remaining distance within stoppingDistance and
    /// zero velocity. Only then does the unit switch to turning.
    /// </summary>
    private void CheckDistanceToTargetMove()
    {
        if (_agent.pathPending)
            return;

        if (_agent.remainingDistance > _agent.stoppingDistance)
            return;

        if (_agent.velocity.sqrMagnitude > 0f)
            return;

        _agent.isStopped = true;
        StartRotate();
        _actionUnit = ActionUnit.Rotate;
    }

    private void StartRotate()
    {
        if (_currentTower == null)
            return;

        Vector3 dir = _currentTower.transform.position - transform.position;
        // Flattening the direction makes the unit turn only around the vertical axis.
        dir.y = 0f;

        // With no tower, or a tower straight above, _targetRotation keeps its previous value.
        if (dir.sqrMagnitude < 0.001f)
            return;
        _targetRotation = Quaternion.LookRotation(dir);
    }

    private void HandleRotate()
    {
        // _rotateSpeed is in degrees per second; at 360 and 60 frames per second the unit turns 6
        // degrees per frame.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, _targetRotation, _rotateSpeed * Time.deltaTime);

        // Attacking starts once the unit faces within 1 degree of the target rotation.
        if (Quaternion.Angle(transform.rotation, _targetRotation) < 1f)
            _actionUnit = ActionUnit.Attack;
    }

    private void Attack()
    {
        // Only one swing runs at a time. The next one starts on the first Update after
        // FinishAttack clears _isAttacking.
        if (!_isAttacking)
            DoAttack();
    }

    private void DoAttack()
    {
        _timeToAttack = _coolDownAttack;
        _isAttacking = true;

        // Damage is applied at 90% of the Attack clip. The hit effect is timed separately, 0.7
        // seconds after the swing starts.
        _animator.StartAnimationAndAction(TypeAnimationUnits.Attack, FinishAttack, 0.9f);
        Debug.Log("эффект  удара");
        Invoke(nameof(PlayEffect), 0.7f);
    }

    private void PlayEffect()
    {
        if (_currentTower == null || _shootPoint == null)
            return;

        Vector3 rayOrigin = _shootPoint.position;
        Vector3 direction = (_currentTower.transform.position - rayOrigin).normalized;
      
        // The ray only hits colliders on _towerLayer within _maxDistance, and the effect is
        // published at the hit point.
        if (Physics.Raycast(rayOrigin, direction, out RaycastHit hit, _maxDistance, _towerLayer))
        {
            EventBus.Publish(new EffectEvent(hit.point, EffectType.HitUnit, 1f,true));
        }
    }

    private void FinishAttack()
    {  
        if (_currentTower == null)
            return;

        // A true result from TryDestroy means this damage destroyed the tower, so the unit drops
        // its reference to it.
        if (_currentTower.TryDestroy(_damageUnit))
        {
            CurrentTowerIsDestroy();
        }

        _isAttacking = false;
        _timeToAttack = _coolDownAttack;
    }

    private void CurrentTowerIsDestroy()
    {
        Debug.Log("башня уничтожене " + _currentTower.GetTowerId);
        _currentTower = null;
    }

    /// <summary>
    /// Resets the attack flag and restarts the agent so a new target begins with a fresh move. Walk
    /// is fired as a trigger because isActivate is left false.
    /// </summary>
    public void MoveToTarget(Vector3 position, ControllerTower currentTower)
    {
        _currentTower = currentTower;
        _actionUnit = ActionUnit.Move;
        _isAttacking = false;
        _timeToAttack = 0;
        _agent.isStopped = false;
        _agent.SetDestination(position);
        _animator.SetAnimator(TypeAnimationUnits.Walk);
    }
}
