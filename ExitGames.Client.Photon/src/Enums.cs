namespace ExitGames.Client.Photon
{
    /// <summary>
    /// List of all Lite opcodes (signaling the type of operation or command) that can be sent.
    /// </summary>
    public enum LiteOpCode : byte
    {
        /// <summary>
        /// (0) Blank operation code.
        /// </summary>
        Blank = 0,

        /// <summary>
        /// (90) Join operation, used when entering a room.
        /// </summary>
        Join = 90,

        /// <summary>
        /// (91) Leave operation, used when leaving a room.
        /// </summary>
        Leave = 91,

        /// <summary>
        /// (92) RaiseEvent operation, used when sending an event to other users in the room.
        /// </summary>
        RaiseEvent = 92,

        /// <summary>
        /// (93) SetProperties operation, to set certain room- or user-properties.
        /// </summary>
        SetProperties = 93,

        /// <summary>
        /// (94) GetProperties operation, to be send to the server for updating certain room- or user-properties.
        /// </summary>
        GetProperties = 94,

        /// <summary>
        /// (95) Opcode for exchanging keys for encrypted operations
        /// </summary>
        ExchangeKeysForEncryption = 95
    }

    /// <summary>
    /// Event Codes that the Photon Server sends with events.
    /// </summary>
    public enum LiteEventCode
    {
        /// <summary>
        /// Shares the value 90 with LiteOpCode.Join, but event codes and operation codes are
        /// separate number spaces, so the matching numbers do not link the two enums.
        /// </summary>
        Join = 90,

        Leave = 91,

        /// <summary>
        /// Event code 92 means a properties change, while operation code 92 is RaiseEvent; do not
        /// map between the enums by number.
        /// </summary>
        SetProperties = 92
    }

    /// <summary>
    /// Keys that the Photon Server sends in the "data" Hashtable inside an event. Not all keys are sent with each event.
    /// </summary>
    public enum LiteEventKey : byte
    {
        ActorNr = 9,

        TargetActorNr = 10,

        ActorList = 11,

        Properties = 12,

        /// <summary>
        /// The keys are not in numeric order: Code is 60 and Data is 42. Match keys by value, not
        /// by position.
        /// </summary>
        Code = 60,

        Data = 42,
    }

    /// <summary>
    /// Bitmask to combine Lite-Property-Types. Discern Room and Actor Properties.
    /// </summary>
    [System.Flags]
    public enum LitePropertyTypes : byte
    {
        None = 0,
        Game = 1,
        Actor = 2,
        /// <summary>
        /// The value is 3, with both flag bits set; test with HasFlag or a bitwise AND, not
        /// equality with Game or Actor.
        /// </summary>
        GameAndActor = Game | Actor,
    }

    /// <summary>
    /// Debug levels for messages passed to the listener.
    /// </summary>
    public enum DebugLevel : byte
    {
        OFF = 0,

        ERROR = 1,

        WARNING = 2,

        INFO = 3,

        /// <summary>
        /// There is no level 4, so ALL is 5 rather than INFO + 1.
        /// </summary>
        ALL = 5
    }

    /// <summary>
    /// Connection states that PhotonPeer reports through PeerStatusCallback.
    /// </summary>
    public enum StatusCode
    {
        Connect,

        Disconnect
    }
}
