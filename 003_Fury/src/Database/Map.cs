using System.Reflection;
using UnityEngine;
using Fury.Behaviors;
using Fury.General;

namespace Fury.Database
{
	/// <summary>
	/// Map asset listing the scene and the commander slots available on it.
	/// </summary>
	public sealed class Map : Definition
	{
		/// <summary>
		/// Gets a collection of the available commander indices and their default weights.
		/// </summary>
		public ReadOnlyList<Commander> Commanders { get; private set; }
		/// <summary>
		/// Gets the scene this map is using.
		/// </summary>
		public string Scene { get { return _Scene; } }

		#region Field Inspector
		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		Commander[] _Commanders = new Commander[0];

		[Obfuscation(Feature = "renaming", Exclude = true)]
		[SerializeField]
		string _Scene = "";
		#endregion

		[Obfuscation(Feature = "renaming", Exclude = true)]
		void OnEnable()
		{
			// Each commander's default index follows its position in the serialized array.
			for (int i = 0; i < _Commanders.Length; i++)
			{
				_Commanders[i].DefaultIndex = (CommanderIndices)i;
			}

			Commanders = new ReadOnlyList<Commander>(_Commanders, true);
		}
	}
}
