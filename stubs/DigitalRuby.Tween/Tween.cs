// Replacement of the Tween asset, written from its callers: tweens advanced each frame by a
// behaviour that the factory makes on first use.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.Tween
{
    public interface ITween<T>
    {
        T CurrentValue { get; }
    }

    public static class TweenScaleFunctions
    {
        public static readonly Func<float, float> Linear = progress => progress;
    }

    public static class TweenFactory
    {
        private static TweenRunner runner;

        /// <summary>
        /// The key is ignored here, so tweens given the same key run side by side; the asset uses
        /// the key to stop a running tween with that key when a new one is added.
        /// </summary>
        public static ITween<float> Tween(object key, float start, float end, float duration, Func<float, float> scaleFunc,
            Action<ITween<float>> progress, Action<ITween<float>> completion = null) =>
            Run(start, end, duration, scaleFunc, (a, b, t) => a + (b - a) * t, progress, completion);

        public static ITween<Vector3> Tween(object key, Vector3 start, Vector3 end, float duration, Func<float, float> scaleFunc,
            Action<ITween<Vector3>> progress, Action<ITween<Vector3>> completion = null) =>
            Run(start, end, duration, scaleFunc, (a, b, t) => a + (b - a) * t, progress, completion);

        private static ITween<T> Run<T>(T start, T end, float duration, Func<float, float> scaleFunc, Func<T, T, float, T> lerp,
            Action<ITween<T>> progress, Action<ITween<T>> completion)
        {
            var tween = new Tweener<T>();
            var elapsed = 0f;
            runner ??= new GameObject("TweenFactory").AddComponent<TweenRunner>();
            runner.Tweens.Add(() =>
            {
                elapsed += Time.deltaTime;
                var done = elapsed >= duration;
                tween.CurrentValue = done ? end : lerp(start, end, scaleFunc(elapsed / duration));
                progress?.Invoke(tween);
                if (done)
                {
                    completion?.Invoke(tween);
                }

                return done;
            });
            return tween;
        }

        private class Tweener<T> : ITween<T>
        {
            public T CurrentValue { get; set; }
        }

        private class TweenRunner : MonoBehaviour
        {
            /// <summary>Each returns true once its tween is complete.</summary>
            public readonly List<Func<bool>> Tweens = new List<Func<bool>>();

            private void Update()
            {
                foreach (var step in Tweens.ToArray())
                {
                    if (step())
                    {
                        Tweens.Remove(step);
                    }
                }
            }
        }
    }
}
