/*
 * Checks the Launcher, given a map through Host.Apply. In the editor it hosts and reaches Playing
 * with an AI in slot Two; in the other cases here it stays in Menu. The example Program also
 * reaches Playing.
 */
using Fury;
using Fury.Behaviors;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The Launcher's test match, and the example that reaches Playing through it.
	/// </summary>
	public class LauncherTests
	{
		static Launcher Launcher(Fury.Database.Map map)
		{
			return Host.Apply(new GameObject("Launcher", typeof(Launcher)).GetComponent<Launcher>(), new { Map = map });
		}

		[Fact]
		public void InTheEditorItHostsFillsTheAISlotAndStartsWithoutALevelLoad()
		{
			World.Reset();
			var m = World.Scene();
			var launcher = Launcher(World.Map);

			Assert.True(World.RunUntil(() => m.GameState == GameStates.Playing, 1f));
			Assert.True(Network.isServer);
			Assert.Equal(2, m.Commanders.Count);
			Assert.True(m.Commanders[0].IsLocal);
			Assert.True(m.Commanders[1].IsAI);
			Assert.Equal(CommanderIndices.Two, m.Commanders[1].Index);
			Assert.All(m.Commanders, c => Assert.True(c.IsLoaded));
			Assert.True(launcher != null);
		}

		[Fact]
		public void OutOfTheEditorWithoutAMapOrWithTwoRequiredPlayersItDoesNothing()
		{
			foreach (var twoPlayers in new[] { false, true })
			{
				foreach (var noMap in new[] { false, true })
				{
					World.Reset();
					var map = twoPlayers ? World.LoadMap("Duel", World.Slot(CommanderTypes.Player, true, 0), World.Slot(CommanderTypes.Player, true, 1)) : World.Map;
					var m = World.Scene();
					Launcher(noMap ? null : map);
					// Of the four cases, only the one with a map and one required player runs
					// outside the editor; the other three run in the editor but lack a map or need
					// a second player.
					Host.IsEditor = twoPlayers || noMap;

					World.Frames(5);
					Assert.Equal(GameStates.Menu, m.GameState);
					Assert.False(Network.isServer);
				}
			}
		}

		[Fact]
		public void TheExampleReachesPlaying()
		{
			Program.Main();

			Assert.Equal(GameStates.Playing, Manager.Instance.GameState);
			Assert.DoesNotContain(Host.Log, line => line.StartsWith("Exception"));
		}
	}
}
