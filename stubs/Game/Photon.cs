/*
 * Stand-in for Photon: one process plays every peer, so there is no network. RaiseEvent queues
 * the event for the master client, and Deliver hands the queue to the client's EventReceived once
 * this process acts as the master client.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        /// <summary>Set by the host: in a multiplayer room, and whether this process is its master client.</summary>
        public static bool InRoom, IsMasterClient;

        /// <summary>The one client of the whole process.</summary>
        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();

        /// <summary>Events raised and not yet delivered.</summary>
        public static readonly List<EventData> Queued = new List<EventData>();

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom) return false;
            Queued.Add(new EventData { Code = eventCode, CustomData = eventContent });
            return true;
        }

        /// <summary>Removes the object for every peer: here, from the one world.</summary>
        public static void Destroy(GameObject targetGo) => UnityEngine.Object.Destroy(targetGo);

        /// <summary>Hands the queued events to EventReceived when this process is the master client; returns how many.</summary>
        public static int Deliver()
        {
            if (!IsMasterClient) return 0;
            var events = Queued.ToArray();
            Queued.Clear();
            foreach (var e in events) NetworkingClient.Receive(e);
            return events.Length;
        }
    }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup { Others = 0, All = 1, MasterClient = 2 }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        internal void Receive(EventData e) => EventReceived?.Invoke(e);
    }
}

namespace ExitGames.Client.Photon
{
    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions();
    }

    public class EventData
    {
        public byte Code;
        public object CustomData;
    }
}
