// Stand-in for the Unity engine (not the real engine): NavMeshAgent as a straight-line mover (no navmesh).
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// Each frame moves its object straight toward the destination by at most speed * deltaTime,
    /// landing exactly on it when closer. Stop() halts it until the next SetDestination.
    /// </summary>
    public sealed class NavMeshAgent : Behaviour
    {
        float _radius = 0.5f;
        float _acceleration = 8f;
        float _angularSpeed = 120f;
        float _speed = 3.5f;
        float _baseOffset;
        bool _updatePosition = true;
        bool _updateRotation = true;

        [NonSerialized] Vector3 _velocity;
        [NonSerialized] Vector3 _destination;
        [NonSerialized] bool hasDestination;
        [NonSerialized] bool stopped;
        /// <summary>The agent's own position while updatePosition is off.</summary>
        [NonSerialized] Vector3 simulated;
        [NonSerialized] bool hasSimulated;

        public Vector3 velocity { get { return _velocity; } }

        /// <summary>The last destination set, or the agent's position when none was set.</summary>
        public Vector3 destination { get { return hasDestination ? _destination : Current; } }

        public float radius { get { return _radius; } set { _radius = value; } }
        public float acceleration { get { return _acceleration; } set { _acceleration = value; } }
        public float angularSpeed { get { return _angularSpeed; } set { _angularSpeed = value; } }
        public float speed { get { return _speed; } set { _speed = value; } }
        public float baseOffset { get { return _baseOffset; } set { _baseOffset = value; } }

        /// <summary>The agent's position; setting it moves the transform too when updatePosition is on.</summary>
        public Vector3 nextPosition
        {
            get { return Current; }
            set
            {
                simulated = value;
                hasSimulated = true;
                if (_updatePosition)
                    transform.position = value;
            }
        }

        /// <summary>When off, the agent moves only its nextPosition, not the transform.</summary>
        public bool updatePosition
        {
            get { return _updatePosition; }
            set
            {
                if (_updatePosition && !value)
                {
                    simulated = transform.position;
                    hasSimulated = true;
                }
                _updatePosition = value;
            }
        }

        /// <summary>When on, the transform turns (about Y) to face the way it moves.</summary>
        public bool updateRotation { get { return _updateRotation; } set { _updateRotation = value; } }

        Vector3 Current
        {
            get { return _updatePosition || !hasSimulated ? transform.position : simulated; }
        }

        public bool SetDestination(Vector3 target)
        {
            _destination = target;
            hasDestination = true;
            stopped = false;
            return true;
        }

        public void Stop()
        {
            stopped = true;
            _velocity = Vector3.zero;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            if (!hasDestination || stopped || dt <= 0f)
            {
                _velocity = Vector3.zero;
                return;
            }
            var from = Current;
            var toGoal = _destination - from;
            float dist = toGoal.magnitude;
            float step = _speed * dt;
            var to = dist <= step ? _destination : from + toGoal * (step / dist);
            var motion = to - from;
            _velocity = motion / dt;
            simulated = to;
            hasSimulated = true;
            if (_updatePosition)
                transform.position = to;
            if (_updateRotation && (motion.x * motion.x + motion.z * motion.z) > 1e-12f)
                transform.rotation = Quaternion.Euler(0f, (float)(Math.Atan2(motion.x, motion.z) * 180.0 / Math.PI), 0f);
        }
    }
}
