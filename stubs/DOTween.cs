// Stand-in for DOTween (DG.Tweening), written for this project: DOTween runs only inside Unity.
// Tweens run in the engine's frames, in scaled time.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        OutSine
    }

    public class Tween
    {
        readonly Func<Action<float>> _start;
        readonly float _duration;
        Action<float> _apply;
        float _elapsed;
        int _loops = 1, _loopsDone;
        /// <summary>
        /// Unset, the ease is Linear here, unlike DOTween, whose default ease is OutQuad.
        /// </summary>
        Ease _ease;
        Action _onComplete;
        internal bool killed;

        // start reads the start value when the tween starts and gives back how to apply progress 0..1.
        internal Tween(Func<Action<float>> start, float duration) {
            _start = start;
            _duration = duration;
            Engine.Tweens.Add(this);
        }

        public void Kill() => killed = true;

        public Tween SetEase(Ease ease) {
            _ease = ease;
            return this;
        }

        // -1 loops forever; each loop starts from the start value again.
        public Tween SetLoops(int loops) {
            _loops = loops;
            return this;
        }

        public Tween OnComplete(Action action) {
            _onComplete = action;
            return this;
        }

        internal void Step(float deltaTime) {
            if (killed)
                return;
            _apply ??= _start();
            _elapsed += deltaTime;
            float progress = MathF.Min(_elapsed / _duration, 1);
            _apply(_ease == Ease.OutSine ? MathF.Sin(progress * MathF.PI / 2) : progress);
            if (progress < 1)
                return;
            _elapsed = 0;
            if (_loops < 0 || ++_loopsDone < _loops)
                return;
            killed = true;
            _onComplete?.Invoke();
        }
    }

    public static class DOTween
    {
        public static Tween To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            new Tween(() => {
                float start = getter();
                return progress => setter(start + (endValue - start) * progress);
            }, duration);
    }

    public static class ShortcutExtensions
    {
        public static Tween DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            new Tween(() => {
                Quaternion start = target.rotation;
                return progress => target.rotation = Quaternion.Slerp(start, endValue, progress);
            }, duration);

        public static Tween DOFade(this AudioSource target, float endValue, float duration) =>
            DOTween.To(() => target.volume, volume => target.volume = volume, endValue, duration);
    }
}
