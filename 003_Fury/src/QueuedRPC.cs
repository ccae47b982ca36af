using System;
using System.Collections.Generic;
using UnityEngine;
using Fury.General;
using Fury.Behaviors;
using Action = Fury.General.Action;

namespace Fury
{
	/// <summary>
	/// Holds outgoing RPCs per target player and releases them after a delay so all players receive
	/// a call at about the same time.
	/// </summary>
	class QueuedRPC
	{
		static Dictionary<NetworkPlayer, List<QueuedRPC>> QueuedRPCs = new Dictionary<NetworkPlayer, List<QueuedRPC>>();

		NetworkView View;
		float Delay;
		string Method;
		NetworkPlayer Target;
		object[] Args;
		Action Action;

		QueuedRPC(NetworkView view, float delay, string method, NetworkPlayer target, object[] args, Action action)
		{
			View = view;
			Delay = delay;
			Method = method;
			Target = target;
			Args = args;
			Action = action;
		}

		/// <summary>
		/// Only the head of each player's list can fire, so calls to one player keep their queued
		/// order even when a later one expires first.
		/// </summary>
		internal static void Update(float timeStep)
		{
			foreach (var kv in QueuedRPCs)
			{
				for (int i = 0; i < kv.Value.Count; i++)
				{
					var rpc = kv.Value[i];
					rpc.Delay -= timeStep;
					if (rpc.Delay <= 0 && i == 0)
					{
						// A call addressed to this machine runs its callback locally instead of
						// going over the network.
						if (rpc.Target == Network.player)
						{
							rpc.Action();
						}
						else
						{
							rpc.View.RPC(rpc.Method, rpc.Target, rpc.Args);
						}
						kv.Value.RemoveAt(i);
						// Step back after removal so the next item, now at the same index, is not
						// skipped.
						i--;
					}
				}
			}
		}
		internal static void Clear()
		{
			QueuedRPCs.Clear();
		}
		/// <summary>
		/// Decides whether to run the callback, relay to every human player or forward to the
		/// server, depending on who received the call and who owns the view.
		/// </summary>
		internal static void Queue(NetworkView view, string method, NetworkMessageInfo info, RPCPermissions perm, Action callback, params object[] args)
		{
			// Arbitrary ping height for unpinged players.
			int maxPing = 0;
			foreach(var commander in Manager.Instance.Commanders)
			{
				// The largest average ping among commanders sets the delay base; each player waits
				// maxPing minus their own ping.
				maxPing = Math.Max(Network.GetAveragePing(commander.GetComponent<NetworkView>().owner), maxPing);
			}

			// Queue the RPC based on clients current ping.
			if (info.timestamp > 0)
			{
				// If our RPC was received by the server and requires ownership we need to broadcast the results
				// to everyone (besides the owner). The callback is an "idle" rpc as this was an owner-produced call.
				if (Network.isServer && perm == RPCPermissions.Owner && view.owner == info.sender)
				{
					foreach (var commander in Manager.Instance.Commanders)
					{
						if (!commander.IsAI)
						{
							_Queue(view, maxPing - Network.GetAveragePing(commander.GetComponent<NetworkView>().owner), method, commander.GetComponent<NetworkView>().owner, args, callback);
						}
					}
				}
				// Otherwise just call the callback.
				else
				{
					callback();
				}
			}
			// Otherwise just broadcast the rpc to everyone (if server and bypass unit rule).
			else
			{
				// If we are the server just broadcast to each client (const. owner) based on estimated ping.
				if (Network.isServer)
				{
					foreach (var commander in Manager.Instance.Commanders)
					{
						if (!commander.IsAI)
						{
							_Queue(view, maxPing - Network.GetAveragePing(commander.GetComponent<NetworkView>().owner), method, commander.GetComponent<NetworkView>().owner, args, callback);
						}
					}
				}
				// If the rpc requires ownership and this is the owner send it to the server (we have ownership to warrant this call, 
				// and the server will broadcast the result).
				else if (perm == RPCPermissions.Owner && view.owner == Network.player)
				{
					view.RPC(method, RPCMode.Server, args);
				}
			}
		}

		/// <summary>
		/// Delay is in milliseconds; for example maxPing 120 and a player ping of 40 give 80,
		/// queued as 0.08 seconds.
		/// </summary>
		static void _Queue(NetworkView view, int delay, string method, NetworkPlayer target, object[] args, Action action)
		{
			var rpc = new QueuedRPC(view, delay / 1000.0f, method, target, args, action);

			List<QueuedRPC> q;
			if(!QueuedRPCs.TryGetValue(target, out q))
			{
				q = new List<QueuedRPC>();
				QueuedRPCs.Add(target, q);
			}
			q.Add(rpc);
		}
	}
}
