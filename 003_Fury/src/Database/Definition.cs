using System;
using UnityEngine;
using Fury.Behaviors;

namespace Fury.Database
{
	/// <summary>
	/// Provides a serializable base class for basic descriptors.
	/// </summary>
	public class Definition : ScriptableObject
	{
		/// <summary>
		/// Gets a unique identifier based on the Name, Namespace and Type Qualifier of this descriptor.
		/// </summary>
		public int DefinitionID
		{
			get
			{
				// Zero marks "not yet computed", so a name whose hash is zero is recomputed on
				// every read.
				if (_DefinitionID == 0)
				{
					// Stable only while type name and asset name stay the same; renaming either
					// changes the ID.
					_DefinitionID = (GetType().FullName + Name).GetHashCode();
				}
				return _DefinitionID;
			}
		}
		/// <summary>
		/// Gets the name of this descriptor.
		/// </summary>
		public string Name { get { return name; } }

		int _DefinitionID;

		public override int GetHashCode()
		{
			return DefinitionID;
		}
		/// <summary>
		/// Lets a definition be used directly as its integer ID; a null definition throws here.
		/// </summary>
		public static implicit operator Int32(Definition definition)
		{
			return definition.DefinitionID;
		}
	}
}
