using System.Reflection;
using UnityEngine;
using Fury.Database;
using Fury.Controllers;

namespace Fury.Behaviors
{
	/// <summary>
	/// Class representing a deposit.
	/// </summary>
	[AddComponentMenu("Fury/Deposit")]
	[ExecuteInEditMode]
	public sealed class Deposit : Targetable, IDeposit
	{
		/// <summary>
		/// Returns the properties of the deposit.
		/// </summary>
		public Fury.Database.Deposit Properties { get { return _Properties; } }
		/// <summary>
		/// Throws if Properties has not been assigned.
		/// </summary>
		public override float Radius { get { return Properties.Radius; } }

		#region Field Inspector
		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		internal Fury.Database.Deposit _Properties;
		#endregion

		/// <summary>
		/// Must run before the first Update in the Initializing state, which initializes these
		/// controllers.
		/// </summary>
		internal void Initialize(Fury.Database.Deposit properties, int id, byte[] tag)
		{
			_Properties = properties;

			Identifier = id;
			Controllers = new ControllerCollection();
			Controllers.Add(new TokenController());
			Controllers.Add(new TagController(tag));
			State = UnitStates.Initializing;
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		void Start()
		{
			CheckUnique();
		}
		[Obfuscation(Feature = "renaming", Exclude = true)]
		void Update()
		{
			// Idle, and a deposit never initialized (Destroyed, as in the editor), rerun the
			// editor checks every frame, since this component also runs in edit mode.
			if(State == UnitStates.Idle || State == UnitStates.Destroyed)
			{
				if (Properties != null)
				{
					CheckCollider(Properties.Radius, Properties.Height);
				}
				CheckClamp();
			}
			else if(State == UnitStates.Initializing)
			{
				// Unlike the Idle branch, this assumes Properties is set.
				CheckCollider(Properties.Radius, Properties.Height);

				foreach (Controller c in Controllers)
				{
					c.Initialize();
				}
				// Idle is set before the creation relay so handlers see a ready deposit.
				State = UnitStates.Idle;

				Manager.Instance.RelayDepositCreated(this);
			}
		}

		public override bool IsTeamOrNeutral(Commander other)
		{
			// Deposits are always neutral.
			return true;
		}
		public override void Kill()
		{
			// Removal goes through the manager rather than destroying the object here.
			Manager.Instance.RemoveDeposit(this, Manager.Empty);
		}
	}
}
