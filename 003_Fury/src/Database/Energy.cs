/*
 * Empty Definition subtype, identified only by its inherited DefinitionID and Name.
 */
using UnityEngine;
using Fury.Behaviors;

namespace Fury.Database
{
	public class Energy : Definition
	{
	}
}
