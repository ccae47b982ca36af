/*
 * Checks the Manager's networking through Host: hosting, joining, seating players in a lobby, AI
 * commanders, starting the game, ping-delayed RPCs and disconnecting. Incoming calls are injected
 * with Host.Receive, naming the sender, the receiving NetworkView and the RPC with its arguments.
 * Outgoing calls collect in Host.Outbox as SentRPC entries that Describe turns into text.
 */
using System.Collections.Generic;
using System.Linq;
using Fury;
using Fury.Behaviors;
using UnityEngine;
using Xunit;
using CommanderSlot = Fury.Database.Commander;

namespace Game.Tests
{
	/// <summary>
	/// Hosting, joining, the lobby, starting the game, queued RPCs and disconnecting.
	/// </summary>
	public class NetworkTests
	{
		static NetworkViewID ViewOf(Component c)
		{
			// The viewID of the object's NetworkView is the address Host.Receive delivers to.
			return c.GetComponent<NetworkView>().viewID;
		}

		static string Describe(SentRPC rpc)
		{
			// Byte arrays print as bracketed, space-separated values and other arguments through
			// ToString, e.g. SetTag(12, [1 2]).
			return rpc.Name + "(" + string.Join(", ", rpc.Args.Select(a => a is byte[] ? "[" + string.Join(" ", (byte[])a) + "]" : a.ToString())) + ")";
		}

		/// <summary>
		/// A hosted lobby in which remote player 1 took slot Three.
		/// </summary>
		static Manager HostWithRemote(out NetworkPlayer remote)
		{
			World.Reset();
			var m = World.Scene();
			// Port 21000, the test map and tag {1} for the host; the remote then shakes hands with
			// a view ID it allocated and tag {8}.
			m.Host(21000, World.Map, null, null, false, new byte[] { 1 });
			remote = Host.ConnectPlayer();
			Host.Receive(remote, ViewOf(m), "Handshake", Host.AllocateViewID(remote), new byte[] { 8 });
			return m;
		}

		[Fact]
		public void HostMakesTheServerAndTakesTheFirstPlayerSlot()
		{
			World.Reset();
			var m = World.Scene();
			bool hosted = false;
			m.OnMapHosted += () => hosted = true;

			m.Host(21000, null, null, null, false, null);
			Assert.True(World.Logged("valid map"));
			m.Host(21000, World.LoadMap("Elsewhere", World.Slot(CommanderTypes.Player, true, 0)), null, null, false, null);
			Assert.True(World.Logged("build settings"));
			Assert.False(Network.isServer);
			// A null map and a map outside the build settings each log an error and leave no
			// server and no OnMapHosted.
			Assert.False(hosted);

			m.Host(21000, World.Map, "Skirmish", "Come in", true, new byte[] { 4 });
			Assert.True(Network.isServer);
			Assert.True(hosted);
			Assert.Equal(GameStates.Lobby, m.GameState);
			var me = Assert.Single(m.Commanders);
			Assert.Equal(CommanderIndices.One, me.Index);
			Assert.True(me.IsLocal);
			Assert.Equal(new byte[] { 4 }, me.Controllers.TagController.Tag);
			// A hosted game has one local commander, index One, with the host's tag. With the flag
			// set, the name, "Arena" and the comment are registered.
			Assert.Equal(new[] { "Skirmish", "Arena", "Come in" }, Host.Registration);
		}

		[Fact]
		public void JoinShakesHandsThenTakesTheServersMapAndCommanders()
		{
			World.Reset();
			var m = World.Scene();

			m.Join("127.0.0.1", 21000, new byte[] { 3 });
			Assert.True(Network.isClient);
			Assert.Equal(GameStates.Lobby, m.GameState);
			var handshake = Assert.Single(Host.Outbox);
			Assert.Equal("Handshake", handshake.Name);
			Assert.Equal(Host.Server, handshake.Target);
			var id = (NetworkViewID)handshake.Args[0];
			Assert.Equal(Network.player, id.owner);
			// Join sends exactly one Handshake to the server, carrying a view ID this player owns
			// and its tag.
			Assert.Equal(new byte[] { 3 }, handshake.Args[1]);

			Host.Receive(Host.Server, ViewOf(m), "SetMap", World.Map.DefinitionID);
			Assert.Same(World.Map, m.Map);
			Host.Receive(Host.Server, ViewOf(m), "CreateCommander", id, true, false, 2, new byte[] { 3 });
			// CreateCommander takes the view ID, whether it is the receiver's own commander, a
			// further flag, the index number (0 One, 1 Two, 2 Three) and the tag.
			Host.Receive(Host.Server, ViewOf(m), "CreateCommander", Host.AllocateViewID(Host.Server), false, false, 0, new byte[] { 1 });
			// Commanders keep arrival order, not index order.
			Assert.Equal(new[] { CommanderIndices.Three, CommanderIndices.One }, m.Commanders.Select(c => c.Index));
			Assert.Equal(new[] { true, false }, m.Commanders.Select(c => c.IsLocal));

			m.Disconnect();
			Assert.Equal(GameStates.Menu, m.GameState);
			Host.Outbox.Clear();
			// After Disconnect the HostData overload joins again and sends a new handshake.
			m.Join(new HostData { ip = new[] { "127.0.0.1" }, port = 21000 }, null);
			Assert.True(Network.isClient);
			Assert.Equal("Handshake", Assert.Single(Host.Outbox).Name);
		}

		[Fact]
		public void TheServerSeatsJoiningPlayersTellsTheOthersAndRefusesWhenFull()
		{
			World.Reset();
			World.Map = World.LoadMap("Lan", World.Slot(CommanderTypes.Player, true, 0), World.Slot(CommanderTypes.Both, false, 1), World.Slot(CommanderTypes.Both, false, 2));
			var m = World.Scene();
			m.Host(21000, World.Map, null, null, false, new byte[] { 1 });
			var view = ViewOf(m);

			var p1 = Host.ConnectPlayer();
			var id1 = Host.AllocateViewID(p1);
			Host.Receive(p1, view, "Handshake", id1, new byte[] { 8 });
			// The server answers p1 alone with the map, p1's own commander (True, index 1 = Two,
			// tag [8]) and the host's commander (False, index 0). p1 owns its commander's view.
			Assert.Equal(new[] { "SetMap(" + World.Map.DefinitionID + ")", "CreateCommander(" + id1 + ", True, False, 1, [8])", "CreateCommander(" + ViewOf(m.Commanders[0]) + ", False, False, 0, [1])" },
				Host.Outbox.Where(r => r.Target == p1).Select(Describe));
			Assert.Equal(p1, m.Commanders[1].GetComponent<NetworkView>().owner);

			Host.Outbox.Clear();
			var p2 = Host.ConnectPlayer();
			var id2 = Host.AllocateViewID(p2);
			Host.Receive(p2, view, "Handshake", id2, new byte[] { 9 });
			Assert.Equal(CommanderIndices.Three, m.Commanders[2].Index);
			// The next player takes Three, and p1 hears only of that new commander, marked False.
			Assert.Equal(new[] { "CreateCommander(" + id2 + ", False, False, 2, [9])" }, Host.Outbox.Where(r => r.Target == p1).Select(Describe));

			var p3 = Host.ConnectPlayer();
			Host.Receive(p3, view, "Handshake", Host.AllocateViewID(p3), new byte[] { 7 });
			Assert.True(World.Logged("no slots were available"));
			Assert.DoesNotContain(p3, Host.Players);
			// With every slot taken, the third joiner is logged, dropped from Host.Players and
			// given no commander.
			Assert.Equal(3, m.Commanders.Count);

			Commander left = null;
			m.OnCommanderLeft += c => left = c;
			Host.DisconnectPlayer(p1);
			Assert.Equal(CommanderIndices.Two, left.Index);
			// Indices are not renumbered when a commander leaves.
			Assert.Equal(new[] { CommanderIndices.One, CommanderIndices.Three }, m.Commanders.Select(c => c.Index));
		}

		[Fact]
		public void AICommandersOnlyOnTheServerAndInFreeAIOrBothSlots()
		{
			World.Reset();
			var m = World.Scene();
			Assert.False(m.CreateAICommander(CommanderIndices.Two, null));

			m.Host(21000, World.Map, null, null, false, null);
			var joined = new List<Commander>();
			m.OnCommanderJoined += joined.Add;
			Assert.False(m.CreateAICommander(CommanderIndices.One, null));
			Assert.True(m.CreateAICommander(CommanderIndices.Two, null));
			// Only the server may add AI, not into the host's slot One and not twice into Two.
			Assert.False(m.CreateAICommander(CommanderIndices.Two, null));
			Assert.True(m.CreateAICommander(CommanderIndices.Three, new byte[] { 5 }));

			Assert.Equal(new[] { CommanderIndices.Two, CommanderIndices.Three }, joined.Select(c => c.Index));
			Assert.All(joined, c => Assert.True(c.IsAI && !c.IsLocal));
			Assert.Equal(new[] { 0, 1, 0 }, m.Commanders.Select(c => c.Team));
		}

		[Fact]
		public void StartGameLoadsTheLevelAndStartsOnceEveryCommanderLoaded()
		{
			World.Reset();
			var m = World.Scene(() =>
			{
				foreach (var owner in new[] { CommanderIndices.One, CommanderIndices.Three })
				{
					Host.Apply(new GameObject("Scene Soldier", typeof(Unit)).GetComponent<Unit>(), new { DefaultOwner = owner, _Properties = World.Soldier });
				}
				// A Unit with no properties is expected to log that its properties were not set.
				new GameObject("Empty Unit", typeof(Unit));
				Host.Apply(new GameObject("Scene Gold", typeof(Deposit)).GetComponent<Deposit>(), new { _Properties = World.Gold });
			});
			var menuObject = new GameObject("Menu only");
			bool loaded = false;
			m.OnMapLoaded += () => loaded = true;
			m.Host(21000, World.Map, null, null, true, null);

			Assert.False(m.StartGame());
			// StartGame refuses while Commander Two is missing and succeeds once an AI fills that
			// slot.
			Assert.True(World.Logged("cannot start without Commander Two"));
			m.CreateAICommander(CommanderIndices.Two, null);
			Assert.True(m.StartGame());
			Host.Frame(0.02f);
			Assert.Equal(GameStates.Loading, m.GameState);
			Assert.Null(Host.Registration);
			// A frame later the game is Loading, the registration is cleared and the object made
			// before the level load is gone.
			Assert.True(menuObject == null);

			Assert.True(World.RunUntil(() => m.GameState == GameStates.Playing, 1f));
			Assert.True(loaded);
			Assert.All(m.Commanders, c => Assert.True(c.IsLoaded));
			var unit = Assert.Single(m.Commanders[0].Units);
			Assert.Equal("Scene Soldier", unit.name);
			Assert.True(unit.Identifier >= 100);
			Assert.Single(m.Deposits);
			// Only Commander One's soldier is seated, with an identifier of at least 100; the
			// soldier meant for Three is logged because that commander does not exist.
			Assert.True(World.Logged("Commander (Three) does not exist"));
			Assert.True(World.Logged("properties were not set"));
			Assert.Same(World.Soldier, m.AvailableDefinitions[World.Soldier.DefinitionID]);
			World.Frames(2);
			Assert.Equal(UnitStates.Idle, unit.State);
		}

		[Fact]
		public void CommanderTeamIndexAndTeamChecks()
		{
			World.Reset();
			World.Map = World.LoadMap("Arena", World.Slot(CommanderTypes.Player, true, 0), World.Slot(CommanderTypes.AI, true, 1, true), World.Slot(CommanderTypes.Both, false, 0));
			var m = World.Scene();
			m.Host(21000, World.Map, null, null, false, null);
			m.CreateAICommander(CommanderIndices.Two, null);
			Commander me = m.Commanders[0], ai = m.Commanders[1];
			Assert.False(me.IsTeam(ai));

			me.SetTeam(1);
			ai.SetTeam(7);
			me.SetIndex(CommanderIndices.Two);
			World.Frames(2);
			Assert.Equal(1, me.Team);
			Assert.Equal(1, ai.Team);
			Assert.True(me.IsTeam(ai));
			// The AI's team stays 1 when set to 7. The local commander cannot take index Two while
			// the AI holds it, but can take the free Three, whose identifier is 2.
			Assert.Equal(CommanderIndices.One, me.Index);

			me.SetIndex(CommanderIndices.Three);
			World.Frames(2);
			Assert.Equal(CommanderIndices.Three, me.Index);
			Assert.Equal(2, me.Identifier);
		}

		[Fact]
		public void QueuedCallsReachEachPlayerAfterMaxPingLessTheirOwnInOrder()
		{
			NetworkPlayer remote;
			var m = HostWithRemote(out remote);
			m.CreateAICommander(CommanderIndices.Two, null);
			m._StartGame(true, Manager.Empty);
			World.Frames(3);
			Assert.Equal(GameStates.Loading, m.GameState);
			Host.Receive(remote, ViewOf(m.Commanders[1]), "SetLoaded");
			World.Frames(2);
			// The remote commander's SetLoaded moves the game from Loading to Playing.
			Assert.Equal(GameStates.Playing, m.GameState);

			var unit = World.Spawn(World.Soldier, 0, Vector3.zero);
			Host.SetPing(remote, 100);
			Host.Outbox.Clear();
			unit.SetTag(new byte[] { 1 });
			unit.SetTag(new byte[] { 2 });
			Host.Frame(0.02f);
			Assert.Equal(new[] { "SetTag(" + unit.Identifier + ", [1])", "SetTag(" + unit.Identifier + ", [2])" }, Host.Outbox.Select(Describe));
			Assert.All(Host.Outbox, r => Assert.Equal(remote, r.Target));
			// Both SetTag calls go out at once, in order, to the remote only, but apply locally
			// only later. With the remote at 100 ms, the host waits 100 less its own 0, and the
			// remote 100 less 100.
			Assert.NotEqual(new byte[] { 2 }, unit.Controllers.TagController.Tag);

			Host.Run(0.1f);
			Assert.Equal(new byte[] { 2 }, unit.Controllers.TagController.Tag);

			var theirs = World.Spawn(World.Soldier, 1, Vector3.zero);
			Host.Run(0.2f);
			theirs = m.Commanders[1].Units.First();
			Host.DisconnectPlayer(remote);
			// Dropping the remote destroys its units and leaves the host and the AI.
			Assert.True(World.RunUntil(() => theirs.IsDestroyed, 0.5f));
			Assert.Equal(2, m.Commanders.Count);

			var late = Host.ConnectPlayer();
			// A player connecting after the game has started is refused.
			Assert.DoesNotContain(late, Host.Players);
		}

		[Fact]
		public void DisconnectCleansUp()
		{
			var m = World.Play();
			var unit = World.Spawn(World.Soldier, 0, Vector3.zero);
			var commanders = m.Commanders.ToArray();
			unit.SetTag(new byte[] { 9 });

			m.Disconnect();
			World.Frames(2);
			Assert.Equal(GameStates.Menu, m.GameState);
			Assert.False(Network.isServer);
			Assert.Equal(0, m.Commanders.Count);
			Assert.All(commanders, c => Assert.True(c == null));
			// The cast makes the comparison use UnityEngine.Object's null check for destroyed
			// objects.
			Assert.True((Object)unit == null);
			// The tag set just before Disconnect is never applied.
			Assert.NotEqual(new byte[] { 9 }, unit.Controllers.TagController.Tag);
		}
	}
}
