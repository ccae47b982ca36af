namespace Fury.Controllers
{
	/// <summary>
	/// Base for per-entity controllers; every hook is a no-op so subclasses override only what they
	/// need.
	/// </summary>
	public abstract class Controller
	{
		internal virtual void Initialize()
		{
			// Do nothing.
		}
		internal virtual void Update()
		{
			// Do nothing.
		}
		internal virtual void Dispose()
		{
			// Do nothing.
		}
		internal virtual object GetState()
		{
			// Do nothing.
			return null;
		}
		internal virtual void SetState(object state)
		{
			// Do nothing.
		}
	}
}
