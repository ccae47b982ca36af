/*
 * Keeps an entity's token stacks and lets the list be saved and restored through GetState and
 * SetState.
 */
using Fury.Behaviors;
using Fury.General;

namespace Fury.Controllers
{
	/// <summary>
	/// This controller manages an entity's tokens (buffs).
	/// </summary>
	public sealed class TokenController : Controller
	{
		public ReadOnlyList<Stack> Stacks { get; private set; }

		internal TokenController()
		{
			Stacks = new ReadOnlyList<Stack>();
		}

		/// <summary>
		/// Pads the stack's states with zeros up to index, writes val, and returns the previous
		/// value. For example, index 3 on a one-entry list adds three zeros and returns 0. An
		/// unknown stack ID also returns 0.
		/// </summary>
		internal byte SetStackState(int stackID, byte index, byte val)
		{
			foreach (var stack in Stacks)
			{
				if (stack.Identifier == stackID)
				{
					while (index >= stack.States.Count)
					{
						stack.States.Add(0);
					}

					var last = stack.States[index];

					stack.States[index] = val;

					return last;
				}
			}

			return 0;
		}

		internal override object GetState()
		{
			return Stacks;
		}

		internal override void SetState(object state)
		{
			Stacks = state as ReadOnlyList<Behaviors.Stack>;
		}
	}
}
