/*
 * Forwards a particle system's stop message to an assignable callback.
 */
using System;
using UnityEngine;

public class ParticleCallback : MonoBehaviour
{
    public System.Action OnStopped;

    void OnParticleSystemStopped() {
        OnStopped?.Invoke();
    }
}
