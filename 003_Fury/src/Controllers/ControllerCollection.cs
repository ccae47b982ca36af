/*
 * Keeps an entity's controllers in the order they were added, and each typed property searches
 * that list on every read. Enumeration hands out the list's own enumerator, so Add must not run
 * during a foreach over the collection.
 */
using System.Collections;
using System.Collections.Generic;

namespace Fury.Controllers
{
	/// <summary>
	/// An entity's controllers in the order they were added, with a getter for each kind.
	/// </summary>
	public sealed class ControllerCollection : IEnumerable<Controller>
	{
		private List<Controller> Items = new List<Controller>();

		public TagController TagController { get { return Get<TagController>(); } }
		public TokenController TokenController { get { return Get<TokenController>(); } }
		public StatusController StatusController { get { return Get<StatusController>(); } }
		public AbilityController AbilityController { get { return Get<AbilityController>(); } }
		public VitalityController VitalityController { get { return Get<VitalityController>(); } }
		public MovementController MovementController { get { return Get<MovementController>(); } }
		public WeaponController WeaponController { get { return Get<WeaponController>(); } }

		internal void Add(Controller controller)
		{
			Items.Add(controller);
		}

		/// <summary>
		/// Linear search for the first controller that is a T or derives from it, with null when
		/// none was added; a second controller of one kind is never returned.
		/// </summary>
		private T Get<T>() where T : Controller
		{
			foreach (Controller controller in Items)
			{
				if (controller is T)
				{
					return (T)controller;
				}
			}

			return null;
		}

		public IEnumerator<Controller> GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Items.GetEnumerator();
		}
	}
}
