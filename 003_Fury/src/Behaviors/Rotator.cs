/*
 * Unity component that only stores a public float Speed.
 */
using UnityEngine;

namespace Fury.Behaviors
{
    [AddComponentMenu("Fury/Rotator")]
    public sealed class Rotator : MonoBehaviour
    {
        public float Speed;
    }
}
