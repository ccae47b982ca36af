/*
 * Test definitions derived from the framework's Database types. The Deposit, Token and Status ones
 * log each hook call into a public Calls list, so tests can check which hooks ran, in what order
 * and with what values. RecordingAbility stores each cast target instead and lets a test switch
 * off either use check. Poison, Stun, Root and Curse implement Status interfaces with fixed
 * answers; Poison also keeps a tick count.
 */
using System.Collections.Generic;
using Fury.Behaviors;
using UnityEngine;
using Library = Fury.Database;

namespace Game.Tests
{
	/// <summary>
	/// Definitions that record their hooks, as a game's own definitions extend the framework.
	/// </summary>
	public class RecordingDeposit : Library.Deposit
	{
		public List<string> Calls = new List<string>();
		public override void OnCreated(Deposit created) { Calls.Add("created"); }
		public override void OnRemoved(Deposit removed) { Calls.Add("removed"); }
	}

	public class RecordingToken : Library.Token
	{
		public List<string> Calls = new List<string>();
		public override void OnTokenStackCreated(Stack stack) { Calls.Add("created"); }
		public override void OnTokenStackRemoved(Stack stack) { Calls.Add("removed"); }
		/// <summary>
		/// Byte values print as numbers: index 2 going from 0 to 5 logs "changed 2: 0 -&gt; 5".
		/// </summary>
		public override void OnTokenStackStateChanged(Stack stack, byte index, byte oldValue, byte newValue) { Calls.Add("changed " + index + ": " + oldValue + " -> " + newValue); }
	}

	public class RecordingAbility : Library.Ability
	{
		public List<Targetable> Casts = new List<Targetable>();
		public bool Usable = true, UsableOnTarget = true;
		public override bool OnCheckUse(Unit caster) { return Usable; }
		public override bool OnCheckUseOnTarget(Unit caster, Targetable target, Vector3 position) { return UsableOnTarget; }
		/// <summary>
		/// A point cast with no target records null, which the Quake test relies on.
		/// </summary>
		public override void OnUse(Unit caster, Targetable target, Vector3 position) { Casts.Add(target); }
	}

	public class RecordingStatus : Library.Status
	{
		public List<string> Calls = new List<string>();
		/// <summary>
		/// OnStatusRemoved logs the tag it receives, so a "removed tag" entry shows that the tag
		/// returned here was passed back on removal.
		/// </summary>
		public override object OnStatusAdded(Unit target, Unit from) { Calls.Add("added"); return "tag"; }
		public override void OnStatusRemoved(object tag, Unit target, Unit from) { Calls.Add("removed " + tag); }
	}

	/// <summary>
	/// Damage over time: ten damage every half second, counting its ticks in the tag.
	/// </summary>
	public class Poison : Library.Status, Library.Status.IPeriodic
	{
		public float Period { get { return 0.5f; } }
		/// <summary>
		/// The tag starts as a boxed 0, which OnUpdate's (int) cast depends on. Each period adds
		/// one, so after three ticks the tag is 3 and ModifyHealth(-10) has been called three
		/// times.
		/// </summary>
		public override object OnStatusAdded(Unit target, Unit from) { return 0; }
		public object OnUpdate(object tag, Unit unit, Unit from)
		{
			unit.ModifyHealth(-10, from, this);
			return (int)tag + 1;
		}
	}

	public class Stun : Library.Status, Library.Status.IStun
	{
		public bool IsStunned(Unit from, Unit target) { return true; }
	}

	public class Root : Library.Status, Library.Status.IOrderable
	{
		public bool IsOrderable(Unit from, Unit target) { return false; }
	}

	/// <summary>
	/// Half speed, fifty more health, doubled health changes taken and halved ones caused.
	/// </summary>
	public class Curse : Library.Status, Library.Status.ISpeed, Library.Status.IHealth, Library.Status.IHealthChange, Library.Status.IHealthChangeCaused
	{
		/// <summary>
		/// Explicit implementations are needed here. ISpeed and IHealth both declare
		/// GetModifier(Unit, Unit), with different return types, and one class can't expose both as
		/// public methods.
		/// </summary>
		float Library.Status.ISpeed.GetModifier(Unit from, Unit target) { return 0.5f; }
		int Library.Status.IHealth.GetModifier(Unit from, Unit target) { return 50; }
		float Library.Status.IHealthChange.GetModifier(Unit target, Unit changer, Library.ChangeSource source, int baseAmount) { return 2f; }
		float Library.Status.IHealthChangeCaused.GetModifier(Unit changer, Unit target, Library.ChangeSource source, int baseAmount) { return 0.5f; }
	}
}
