using System.Collections.Generic;
using UnityEngine;
using Action = Fury.General.Action;

namespace Fury
{
	/// <summary>
	/// Runs callbacks once a delay of game time has passed; the Manager drives it every frame.
	/// </summary>
	internal static class Timer
	{
		class Entry
		{
			internal double Due;
			internal Action Callback;
		}

		static double Now;

		static List<Entry> Pending = new List<Entry>();

		internal static void Add(float delay, Action callback)
		{
			Pending.Add(new Entry { Due = Now + delay, Callback = callback });
		}

		internal static void Update()
		{
			Now += Time.deltaTime;

			// Callbacks may schedule others, so the due ones are taken out before any runs.
			var due = Pending.FindAll(e => e.Due <= Now);
			Pending.RemoveAll(e => e.Due <= Now);

			foreach (var entry in due)
			{
				entry.Callback();
			}
		}

		internal static void Clear()
		{
			Pending.Clear();
		}
	}
}
