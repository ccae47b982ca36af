namespace Fury.Controllers
{
	/// <summary>
	/// Controller that holds an entity's raw tag bytes and exposes them as its saved state.
	/// </summary>
	public sealed class TagController : Controller
	{
		/// <summary>
		/// Gets to the tag byte buffer.
		/// </summary>
		public byte[] Tag { get; internal set; }

		internal TagController(byte[] tag)
		{
			Tag = tag;
		}

		internal override object GetState()
		{
			return Tag;
		}
		internal override void SetState(object state)
		{
			// A state that is not a byte array leaves Tag null rather than throwing.
			Tag = state as byte[];
		}
	}
}
