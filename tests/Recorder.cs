/*
 * Implements IPhotonPeerListener by appending each callback's data to public lists that tests read
 * after Pump. PhotonPeer makes every listener call from inside Service, so these lists are filled
 * only on the thread that calls Pump and need no lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ExitGames.Client.Photon;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A listener that records the callbacks of a PhotonPeer, and pumps its Service.
    /// </summary>
    public class Recorder : IPhotonPeerListener
    {
        public readonly PhotonPeer Peer;
        public readonly List<string> Errors = new List<string>();
        public readonly List<StatusCode> Statuses = new List<StatusCode>();
        public readonly List<(byte OpCode, int ReturnCode, Hashtable Values)> Results = new List<(byte, int, Hashtable)>();

        public Recorder()
        {
            this.Peer = new PhotonPeer(this);
        }

        /// <summary>
        /// Calls Service until the condition holds, for ten seconds at most.
        /// </summary>
        public void Pump(Func<bool> done)
        {
            // Checks the condition before each Service and sleeps 25 ms after it, so 400 rounds
            // give the ten seconds.
            for (int i = 0; i < 400 && !done(); i++)
            {
                this.Peer.Service();
                Thread.Sleep(25);
            }

            Assert.True(done(), "timed out");
        }

        public void DebugReturn(DebugLevel level, string message)
        {
            // Only errors are kept, since tests count them, as the refused-channel test does.
            if (level == DebugLevel.ERROR)
            {
                this.Errors.Add(message);
            }
        }

        /// <summary>
        /// The invocation id is dropped; tests identify a reply by its position in Results.
        /// </summary>
        public void OperationResult(byte opCode, int returnCode, Hashtable returnValues, short invocID)
        {
            this.Results.Add((opCode, returnCode, returnValues));
        }

        public void PeerStatusCallback(StatusCode statusCode)
        {
            this.Statuses.Add(statusCode);
        }

        public void EventAction(byte eventCode, Hashtable photonEvent)
        {
        }
    }
}
