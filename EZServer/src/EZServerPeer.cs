/*
 * Handles requests from one client connection by switching first on the request's channel and then
 * on its operation code, building a reply and queueing the send on the peer's own fiber instead of
 * sending inline. On the member channel a login checks the credentials and answers with a login
 * event on success or an error response on failure. On the waiting channel an enter request is
 * answered with a greeting event. Requests on any other channel get an error response, and
 * exceptions thrown while handling are logged.
 */
using ExitGames.Concurrency.Fibers;
using ExitGames.Logging;

using Photon.SocketServer;

using System;
using System.Collections.Generic;
using System.Collections;
using ZalviLio;

namespace EZServer
{
    /// <summary>
    /// Represents a client peer connection.
    /// </summary>
    public class EZServerPeer : IPeer
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly ILogger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Low-level peer instance.
        /// </summary>
        private readonly PhotonPeer photonPeer;

        /// <summary>
        /// Peer's execution queue.
        /// </summary>
        private readonly IFiber fiber;

        /// <summary>
        /// Initializes a new instance of the <see cref="EZServerPeer"/> class.
        /// </summary>
        /// <param name="photonPeer">
        /// The low-level peer instance.
        /// </param>
        public EZServerPeer(PhotonPeer photonPeer)
        {
            this.photonPeer = photonPeer;
            // Every send below is enqueued on this fiber, so it must be started here before any
            // request arrives, or the queued sends would not run.
            this.fiber = new PoolFiber();
            this.fiber.Start();
        }

        /// <summary>
        /// Called when the peer disconnects.
        /// </summary>
        public void OnDisconnect()
        {
        }

        /// <summary>
        /// Called when a operation request received.
        /// </summary>
        /// <param name="request">
        /// The request.
        /// </param>
        public void OnOperationRequest(OperationRequest request)
        {
            // A missing parameter key or a value of the wrong type throws inside the handlers; the
            // catch only logs it, so the client gets no reply in that case.
            try
            {
                switch (request.ChannelId)
                {
                    case (byte)Channel.MemberIO:
                        // This switch has no default, so any other operation code on this channel
                        // falls through to the outer break and the client gets no reply.
                        switch (request.OperationCode)
                        {
                            case (byte)OperationCode.LoginOperation:
                                // The login needs exactly one parameter; with zero or two the
                                // client gets an InvalidParameter response, and the return skips
                                // the credential check.
                                if (request.Params.Count != 1)
                                {
                                    OperationResponse noParams = new OperationResponse(request, (short)ErrorCode.InvalidParameter,
                                    "Login Fail", new Dictionary<short, object>
                                    {
                                        { 
                                            (byte)ParamKey.Params, 
                                            "Login Fail"
                                        }
                                    });

                                    /// 回覆錯誤訊息
                                    this.fiber.Enqueue(() => this.PhotonPeer.SendOperationResponse(noParams));

                                    return;
                                }

                                /// 這邊為反序列化之後的資料
                                Hashtable parameter = (Hashtable)request.Params[(byte)ParamKey.Params];
                                MemberData data = new MemberData();
                                data.HashtableToVer(parameter);

                                string id = data.MemberID;
                                string pw = data.MemberPW;

                                // Only this one id and password pair succeeds. String == compares
                                // the text, so a null id or password is treated as a wrong login.
                                if (id == "test" && pw == "1234")
                                {
                                    // Sent under the ReturnCode key as the result value of a
                                    // successful login.
                                    short value = 1;
                                    // The success event echoes the member data back under the
                                    // Params key, next to the return value, on the same member
                                    // channel the request came in on.
                                    var eventData = new EventData((byte)EventCode.LoginEvent, new Dictionary<short, object> 
                                    { 
                                        { (byte)ParamKey.ReturnCode, value },
                                        { (byte)ParamKey.Params, data.GetHashtable() } 
                                    }, (Reliability)3, (byte)Channel.MemberIO, false);

                                    /// 回覆訊息
                                    this.fiber.Enqueue(() => this.photonPeer.SendEvent(eventData));
                                }
                                else
                                {
                                    // Unlike the other error replies, this message is placed under
                                    // the Message key rather than the Params key, so clients must
                                    // read that key to show it.
                                    OperationResponse error = new OperationResponse(request, (short)ErrorCode.InvalidParameter,
                                    "帳號密碼錯誤；IDまたはパスワードが正しくありません；Wrong id or password", new Dictionary<short, object>
                                    {
                                        { 
                                            (byte)ParamKey.Message, 
                                            "帳號密碼錯誤；IDまたはパスワードが正しくありません；Wrong id or password" 
                                        }
                                    });

                                    /// 回覆錯誤訊息
                                    this.fiber.Enqueue(() => this.PhotonPeer.SendOperationResponse(error));
                                }

                                break;
                        }

                        break;

                    case (byte)Channel.Waiting:
                        switch (request.OperationCode)
                        {
                            case (byte)OperationCode.EnterWaitingRoom:
                                // The cast requires a string. Any other value type throws
                                // InvalidCastException, which the catch below logs.
                                string text = (string)request.Params[(byte)ParamKey.Params];

                                // The reply is the received text with a prefix, for example "Ann"
                                // becomes "Hello Ann", sent as a waiting-list event on the waiting
                                // channel.
                                var eventData = new EventData((byte)EventCode.WaitingList, new Dictionary<short, object> { { (byte)ParamKey.Params, "Hello " + text } }, (Reliability)3, (byte)Channel.Waiting, false);

                                this.fiber.Enqueue(() => this.photonPeer.SendEvent(eventData));

                                break;
                        }
                        
                        break;
    
                    // This branch handles any channel other than the member and waiting channels.
                    default:
                        OperationResponse unknownChannelId = new OperationResponse(request, (short)ErrorCode.InvalidParameter,
                            "Unknow channelId", new Dictionary<short, object>
                                                {
                                                    { 
                                                        (byte)ParamKey.Params, 
                                                        "Unknow channelId" 
                                                    }
                                                });

                        /// 回覆錯誤訊息
                        this.fiber.Enqueue(() => this.PhotonPeer.SendOperationResponse(unknownChannelId));

                        break;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat(e.Message);
            }
        }

        /// <summary>
        /// Gets the underlayer Photon peer instance.
        /// </summary>
        public PhotonPeer PhotonPeer
        {
            get
            {
                // This is the same instance the constructor stored. The error paths send through
                // this property while the success paths use the field directly, so both reach the
                // same connection.
                return this.photonPeer;
            }
        }
    }
}
