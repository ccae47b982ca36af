using System;
using Fury;
using Fury.Behaviors;
using UnityEngine;
using Xunit;
using Library = Fury.Database;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Loads the assets and builds a hosted game the way the host would, for the tests.
	/// </summary>
	static class World
	{
		public static Library.Map Map;
		public static Library.Weapon Sword;
		public static Library.Unit Soldier, Worker;
		public static Library.Deposit Gold;
		public static Library.Energy Mana;

		public static Manager Manager { get { return Manager.Instance; } }

		/// <summary>
		/// Empties the engine and the framework's static queues, then loads the assets.
		/// </summary>
		public static void Reset()
		{
			Host.Reset();
			Timer.Clear();
			QueuedRPC.Clear();

			Map = LoadMap("Arena", Slot(CommanderTypes.Player, true, 0), Slot(CommanderTypes.AI, true, 1), Slot(CommanderTypes.Both, false, 0));
			Sword = Host.LoadAsset<Library.Weapon>("Sword", new { _Range = 1f, _Damage = 40, _PreDelay = 0.2f, _PostDelay = 0.2f, _Cooldown = 0.5f });
			Mana = Host.LoadAsset<Library.Energy>("Mana");
			var generator = Host.Deserialize<Library.Generator>(new { _Energy = Mana, _Capacity = 50, _RegenAmount = 5, _RegenPeriod = 1f });
			Soldier = Host.LoadAsset<Library.Unit>("Soldier", new { _Prefab = Host.Prefab("Soldier"), _Weapon = Sword, _Health = 100, _MoveRate = 5f, _Generators = new[] { generator } });
			Worker = Host.LoadAsset<Library.Unit>("Worker", new { _Prefab = Host.Prefab("Worker"), _Health = 50, _RegisterForTriggers = false });
			Gold = Host.LoadAsset<Library.Deposit>("Gold", new { _Prefab = Host.Prefab("Gold"), _Radius = 1f });
		}

		public static Library.Commander Slot(CommanderTypes type, bool required, int team, bool lockedTeams = false)
		{
			return Host.Deserialize<Library.Commander>(new { _CommanderType = type, _IsRequired = required, _DefaultTeam = team, _LockedTeams = lockedTeams });
		}

		public static Library.Map LoadMap(string scene, params Library.Commander[] slots)
		{
			return Host.LoadAsset<Library.Map>(scene, new { _Scene = scene, _Commanders = slots });
		}

		/// <summary>
		/// A scene with a Manager whose AvailableMaps hold the map; the map's level, built by the
		/// given code, is in the build list.
		/// </summary>
		public static Manager Scene(Action level = null)
		{
			Host.AddLevel(Map.Scene, level ?? (() => { }));
			Host.Apply(new GameObject("Manager", typeof(Manager)).GetComponent<Manager>(), new { AvailableMaps = new[] { Map } });
			return Manager;
		}

		/// <summary>
		/// Runs the build code (assets, scene objects), then hosts the map, fills the AI slot and
		/// starts the debug launch, as the Launcher does.
		/// </summary>
		public static Manager Play(Action build = null)
		{
			Reset();
			Scene();
			if (build != null)
			{
				build();
			}

			Manager.Host(21000, Map, null, null, false, null);
			Manager.CreateAICommander(CommanderIndices.Two, null);
			Manager._StartGame(true, Manager.Empty);
			Frames(5);
			Assert.Equal(GameStates.Playing, Manager.GameState);
			return Manager;
		}

		public static void Frames(int count, float step = 0.02f)
		{
			for (int i = 0; i < count; i++)
			{
				Frame(step);
			}
		}

		/// <summary>
		/// Creates a unit for a commander (0 is the local player, 1 the AI) and runs it to Idle.
		/// </summary>
		public static Fury.Behaviors.Unit Spawn(Library.Unit type, int commander, Vector3 position)
		{
			IUnit stub = Manager.CreateUnit(type, Manager.Commanders[commander], position, null);
			Frames(3);
			return Manager.Find<Fury.Behaviors.Unit>(stub.Identifier);
		}

		/// <summary>
		/// Runs frames until the condition holds, at most for the given game time.
		/// </summary>
		public static bool RunUntil(Func<bool> done, float seconds = 10f)
		{
			for (float t = 0; t < seconds; t += 0.02f)
			{
				if (done())
				{
					return true;
				}

				Frame(0.02f);
			}

			return done();
		}

		/// <summary>
		/// One frame; a script's exception, which the engine only logs, fails the test.
		/// </summary>
		public static void Frame(float step = 0.02f)
		{
			Host.Frame(step);
			Assert.DoesNotContain(Host.Log, line => line.StartsWith("Exception"));
		}

		public static bool Logged(string text)
		{
			return Host.Log.Exists(line => line.Contains(text));
		}
	}
}
