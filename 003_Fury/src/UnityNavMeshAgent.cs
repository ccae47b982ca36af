/*
 * Adapts Unity's NavMeshAgent to INavMeshAgent. Awake adds a real agent to the same GameObject
 * with no base offset, and every interface member reads or writes that agent. Both OnDestroy and
 * Destroy remove it along with this component.
 */
using System.Reflection;
using UnityEngine;
using UnityAI = UnityEngine.AI;

namespace Fury
{
	[Obfuscation(Feature = "renaming", Exclude = true)]
	internal sealed class UnityNavMeshAgent : MonoBehaviour, INavMeshAgent
	{
		private UnityAI.NavMeshAgent Agent;

		Vector3 INavMeshAgent.velocity { get { return Agent.velocity; } }
		
		float INavMeshAgent.radius { get { return Agent.radius; } set { Agent.radius = value; } }
		float INavMeshAgent.acceleration { get { return Agent.acceleration; } set { Agent.acceleration = value; } }
		float INavMeshAgent.angularSpeed { get { return Agent.angularSpeed; } set { Agent.angularSpeed = value; } }
		float INavMeshAgent.speed { get { return Agent.speed; } set { Agent.speed = value; } }
		Vector3 INavMeshAgent.nextPosition { get { return Agent.nextPosition; } set { Agent.nextPosition = value; } }
		Vector3 INavMeshAgent.destination { get { return Agent.destination; } }
		bool INavMeshAgent.updatePosition { get { return Agent.updatePosition; } set { Agent.updatePosition = value; } }
		bool INavMeshAgent.updateRotation { get { return Agent.updateRotation; } set { Agent.updateRotation = value; } }
		/// <summary>
		/// this == null uses Unity's object equality, which reports true once the component has
		/// been destroyed, so this turns true when either object is gone.
		/// </summary>
		bool INavMeshAgent.isDestroyed { get { return this == null || Agent == null; } }

		private void Awake()
		{
			Agent = gameObject.AddComponent<UnityAI.NavMeshAgent>();
			Agent.baseOffset = 0f;
		}

		/// <summary>
		/// Destroying this component also removes the agent it added, so that agent is not left
		/// behind on the GameObject.
		/// </summary>
		private void OnDestroy()
		{
			Object.Destroy(Agent);
		}

		
		void INavMeshAgent.Stop()
		{
			Agent.Stop();
		}

		void INavMeshAgent.Destroy()
		{
			Object.Destroy(Agent);
			Object.Destroy(this);
		}

		void INavMeshAgent.SetDestination(Vector3 d)
		{
			Agent.SetDestination(d);
		}
	}
}
