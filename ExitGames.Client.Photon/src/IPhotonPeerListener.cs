namespace ExitGames.Client.Photon
{
    using System.Collections;

    /// <summary>
    /// Used by PhotonPeer to send callbacks.
    /// </summary>
    public interface IPhotonPeerListener
    {
        /// <summary>
        /// Callback for debug messages.
        /// </summary>
        /// <param name="level">Level for this debug return.</param>
        /// <param name="message">Debug message that tells you more.</param>
        void DebugReturn(DebugLevel level, string message);

        /// <summary>
        /// Callback for the result of an operation.
        /// </summary>
        /// <param name="opCode">Code of the operation.</param>
        /// <param name="returnCode">Return code of the operation.</param>
        /// <param name="returnValues">Values that have been sent by the server in the operation result.</param>
        /// <param name="invocID">Invocation id of the operation.</param>
        void OperationResult(byte opCode, int returnCode, Hashtable returnValues, short invocID);
        /// <summary>
        /// This is a callback for the connection status. This one matters most when the client gets disconnected.
        /// </summary>
        /// <param name="statusCode">The new status.</param>
        void PeerStatusCallback(StatusCode statusCode);

        /// <summary>
        /// Callback for an event sent by the server.
        /// </summary>
        /// <param name="eventCode">Code of the event.</param>
        /// <param name="photonEvent">Content of the event.</param>
        void EventAction(byte eventCode, Hashtable photonEvent);
    }
}
