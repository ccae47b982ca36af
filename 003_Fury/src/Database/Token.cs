using Fury.Behaviors;

namespace Fury.Database
{
	/// <summary>
	/// Definition of a token (buff) that stacks are made of; override the hooks to extend it.
	/// </summary>
	public class Token : Definition
	{
		public virtual void OnTokenStackCreated(Stack stack)
		{

		}

		public virtual void OnTokenStackRemoved(Stack stack)
		{

		}

		public virtual void OnTokenStackStateChanged(Stack stack, byte index, byte oldValue, byte newValue)
		{

		}
	}
}
