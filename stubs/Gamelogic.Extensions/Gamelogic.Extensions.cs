// Replacement of the Gamelogic Extensions asset, written from its callers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gamelogic.Extensions
{
    public class GLMonoBehaviour : MonoBehaviour
    {
    }

    public class PositiveAttribute : Attribute
    {
    }

    public static class GLRandom
    {
        public static bool Bool(float probability) => UnityEngine.Random.value < probability;
    }

    public static class TransformExtensions
    {
        public static void SetZ(this Transform transform, float z) => transform.position = transform.position with { z = z };

        public static void SetLocalX(this Transform transform, float x) =>
            transform.localPosition = transform.localPosition with { x = x };
    }

    public class StateMachine<TLabel>
    {
        private readonly Dictionary<TLabel, (Action onStart, Action onUpdate)> states =
            new Dictionary<TLabel, (Action onStart, Action onUpdate)>();

        private TLabel currentState;

        public void AddState(TLabel label, Action onStart, Action onUpdate = null) => states[label] = (onStart, onUpdate);

        /// <summary>Setting it runs the state's onStart every time; onStart may set another.</summary>
        public TLabel CurrentState
        {
            get => currentState;
            set
            {
                currentState = value;
                states[value].onStart?.Invoke();
            }
        }

        public void Update() => states[currentState].onUpdate?.Invoke();
    }
}
