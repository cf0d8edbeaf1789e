/*
 * Replays the effect's particle system and VFX graph from the start. After the given lifetime it
 * hands itself back through the callback set by Init. Init must come before Play, or the return
 * does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.VFX;

public class PooledEffect : MonoBehaviour
{
    [SerializeField] private ParticleSystem _particle;
    [SerializeField] private VisualEffect _vfx;
    private Action<PooledEffect> _return;
    private float _lifeTime;

    public void Init(Action<PooledEffect> returnAction) {
        _return = returnAction;
    }

    public void Play(float lifeTime) {
        _lifeTime = lifeTime;

        if (_particle != null) {
            _particle.Clear(true);
            _particle.Play(true);
        }

        if (_vfx != null) {
            _vfx.Reinit();
            _vfx.Play();
        }
        // CancelInvoke drops a pending return from an earlier Play, so replaying restarts the
        // timer.
        CancelInvoke();
        Invoke(nameof(Return), _lifeTime);
    }

    private void Return() {

        _return?.Invoke(this);
    }
}
