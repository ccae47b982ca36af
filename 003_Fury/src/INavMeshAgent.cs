using UnityEngine;

namespace Fury
{
	/// <summary>
	/// The component that moves a unit; Manager.NavMeshAgentType names its type.
	/// </summary>
	public interface INavMeshAgent
	{
		Vector3 velocity { get; }

		float radius { get; set; }

		float acceleration { get; set; }

		float angularSpeed { get; set; }

		float speed { get; set; }

		Vector3 nextPosition { get; set; }

		Vector3 destination { get; }

		bool updatePosition { get; set; }

		bool updateRotation { get; set; }

		bool isDestroyed { get; }

		void Stop();

		void Destroy();

		void SetDestination(Vector3 destination);
	}
}
