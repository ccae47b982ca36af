using Fury.Database;
using System.Collections.Generic;
using UnityEngine;

namespace Fury.Behaviors
{
	/// <summary>
	/// Handles relating <see cref="Fury.Behaviors.Unit"/> animations and states.
	/// </summary>
	/// <remarks>
	/// <para>
	/// You can also determine the current state using <seealso cref="Animator.CurrentState"/>.
	/// </para>
	/// </remarks>
	[RequireComponent(typeof(Animation))]
	[AddComponentMenu("Fury/Animator")]
	public class Animator : MonoBehaviour
	{
		private Dictionary<AnimationClip, string> CachedNames;

		/// <summary>
		/// This <see cref="Fury.Behaviors.Unit"/>'s parent.
		/// </summary>
		public Unit Parent
		{
			get;
			internal set;
		}

		/// <summary>
		/// Velocity thresholds; a velocity below a limit selects the matching animation.
		/// </summary>
		public float LimitIdle = 1f, LimitWalk = 2f, LimitRun = 3.5f;

		/// <summary>
		/// Animation to use when Unit is idle.
		/// See also: <seealso cref="LimitIdle"/>.
		/// </summary>
		public AnimationClip Idle;

		/// <summary>
		/// Animation to use when Unit is moving at walk speed.
		/// See also: <seealso cref="LimitWalk"/>.
		/// </summary>
		public AnimationClip Walk;

		/// <summary>
		/// Animation to use when Unit is moving at run speed.
		/// See also: <seealso cref="LimitRun"/>.
		/// </summary>
		public AnimationClip Run;

		/// <summary>
		/// Animation to use when Unit is moving at (or above) sprint speed.
		/// This is any velocity exceeding the maximum <seealso cref="LimitRun"/> value.
		/// </summary>
		public AnimationClip Sprint;

		/// <summary>
		/// Animations to use when a Unit is idle.
		/// See also: <seealso cref="LimitIdle"/>.
		/// </summary>
		public AnimationClip[] IdleBreaks;

		/// <summary>
		/// Animation to use when a Unit dies.
		/// Death animations will be randomly selected.
		/// </summary>
		public AnimationClip[] Death;

		/// <summary>
		/// Animation to use when the Unit is attacking.
		/// Attack animations will be randomly selected.
		/// </summary>
		public AnimationClip[] Attack;

		/// <summary>
		/// Represents the current <see cref="AnimationStates">State</see> of this Unit.
		/// </summary>
		public AnimationStates CurrentState
		{
			get;
			private set;
		}


		/// <summary>
		/// Priority of the current state; a new state with a higher priority replaces it at once.
		/// Not used externally.
		/// </summary>
		private int CurrentStatePriority = 0;

		/// <summary>
		/// Duration of the current state; once it has expired, any new state replaces it.
		/// Not used externally.
		/// </summary>
		private float CurrentStateDuration = 0;

		/// <summary>
		/// Time stamp of the last animation state change; this helps track animation durations.
		/// Not used externally.
		/// </summary>
		private float CurrentStateChangedAt = 0;


		/// <summary>
		/// Returns default(T), which is null for clips, when the array is null or empty. CrossFade
		/// then ignores a null clip.
		/// </summary>
		protected T Random<T>(T[] arr)
		{
			if(arr == null || arr.Length == 0)
			{
				return default(T);
			}
			// With integers, Random.Range excludes the upper bound, so every index is valid.
			return arr[UnityEngine.Random.Range(0, arr.Length)];
		}

		/// <summary>
		/// Performs a crossfade to a <see cref="AnimationClip">clip</see>, or overrides the current playing clip.
		/// </summary>
		/// <param name="name">Clip's name to use.</param>
		/// <param name="priority">Priority of the new state.</param>
		/// <param name="duration">Length of this action; in seconds.</param>
		/// <param name="mode">Wrap mode to use.</param>
		public void CrossFade(string name, int priority, float duration, WrapMode mode = WrapMode.Loop)
		{
			var anim = GetComponent<Animation>()[name];
			var time = Time.realtimeSinceStartup;

			if (anim != null)
			{
				// A new state replaces the current one only if its priority is higher, or if the
				// current state has outlived its duration. For example, priority 1 set at 10s for
				// 2s blocks another priority-1 request until 12s.
				if (priority > CurrentStatePriority || CurrentStateChangedAt + CurrentStateDuration < time)
				{
					CurrentStatePriority = priority;
					CurrentStateDuration = duration;
					CurrentStateChangedAt = time;
					// Named clips put the state into Custom, so Move, Attack and Death no longer
					// describe what is playing.
					CurrentState = AnimationStates.Custom;
					anim.wrapMode = mode;

					GetComponent<Animation>().CrossFade(name, 0.25f);
				}
			}
		}

		protected void CrossFade(AnimationClip clip, WrapMode mode = WrapMode.Loop)
		{
			if (clip == null)
			{
				return;
			}

			if (CachedNames == null)
			{
				CachedNames = new Dictionary<AnimationClip, string>();
			}

			string clipName;

			// Clip names are cached per clip, so the name is read only once.
			if (!CachedNames.TryGetValue(clip, out clipName))
			{
				clipName = clip.name;

				CachedNames.Add(clip, clipName);
			}

			// Clips not yet on the Animation component are added at runtime under their own name.
			if (GetComponent<Animation>().GetClip(clipName) != clip)
			{
				GetComponent<Animation>().AddClip(clip, clipName);
			}

			GetComponent<Animation>()[clipName].wrapMode = mode;
			GetComponent<Animation>().CrossFade(clipName, 0.25f);
		}

		/// <summary>
		/// Change the <see cref="AnimationStates">state</see> of a Unit based on the given priority and duration arguments.
		/// Similar to <seealso cref="CrossFade(string, int, float, WrapMode)" />.
		/// </summary>
		/// <param name="newState">Child's new state.</param>
		/// <param name="priority">Priority of the new state.</param>
		/// <param name="duration">Length of this action; in seconds.</param>
		internal void ChangeState(AnimationStates newState, int priority, float duration)
		{
			var time = Time.realtimeSinceStartup;

			// Uses the same priority and expiry rule as CrossFade. A request that is refused does
			// not call OnStateChanged.
			if (priority > CurrentStatePriority || CurrentStateChangedAt + CurrentStateDuration < time)
			{
				var oldState = CurrentState;
				CurrentStatePriority = priority;
				CurrentStateDuration = duration;
				CurrentStateChangedAt = time;
				CurrentState = newState;

				OnStateChanged(oldState, newState);
			}
		}

		/// <summary>
		/// Called when a <see cref="AnimationStates">state</see> has changed.
		/// </summary>
		/// <param name="oldState">The Unit's previous state.</param>
		/// <param name="newState">The Unit's new, current state.</param>
		public virtual void OnStateChanged(AnimationStates oldState, AnimationStates newState)
		{
			switch (newState)
			{
				case AnimationStates.Move:
					// The speed is read only when the state changes, so the chosen clip stays
					// until the next state change. With no movement controller, the speed counts
					// as idle.
					float velocity = Parent.Controllers.MovementController == null ? 0f : Parent.Controllers.MovementController.Velocity.magnitude;

					if (velocity < LimitIdle)
					{
						CrossFade(Idle, WrapMode.Loop);
					}
					else if (velocity < LimitWalk)
					{
						CrossFade(Walk, WrapMode.Loop);
					}
					else if (velocity < LimitRun)
					{
						CrossFade(Run, WrapMode.Loop);
					}
					else
					{
						// Speeds at or above LimitRun use Sprint. For example, a speed of 2.5 with
						// the default limits plays Run.
						CrossFade(Sprint, WrapMode.Loop);
					}
					break;
				case AnimationStates.Attack:
					// Attack and death clips hold on their last frame instead of looping.
					CrossFade(Random(Attack), WrapMode.ClampForever);
					break;
				case AnimationStates.Death:
					CrossFade(Random(Death), WrapMode.ClampForever);
					break;
			}
		}	
	}
}
