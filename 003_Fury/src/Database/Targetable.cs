using System.Reflection;
using UnityEngine;

namespace Fury.Database
{
	/// <summary>
	/// Design-time data shared by deposits and units: prefab, icon and picking size.
	/// </summary>
	public class Targetable : Definition
	{
		/// <summary>
		/// Gets the prefab in the database this definition is responsible for.
		/// </summary>
		public GameObject Prefab { get { return _Prefab; } }
		/// <summary>
		/// Gets the icon used to represent this definition.
		/// </summary>
		public Texture2D Icon { get { return _Icon; } }
		/// <summary>
		/// Gets the radius of this definition.
		/// </summary>
		public float Radius { get { return _Radius; } }
		/// <summary>
		/// Gets the height of this definition.
		/// </summary>
		public float Height { get { return _Height; } }

		#region Field Inspector
		/// <summary>
		/// Excluded from renaming so serialized field names still match saved assets.
		/// </summary>
		[Obfuscation(Feature = "renaming", Exclude = true)]
		[UnityEngine.SerializeField]
		private GameObject _Prefab;

		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private Texture2D _Icon;

		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		float _Radius = 0.5f;

		[Obfuscation(Feature = "renaming", Exclude = true)]
		[SerializeField]
		float _Height = 0.5f;
		#endregion
	}
}
