/*
 * Connects a console client to a Photon server, then polls the connection every half second and
 * prompts for account, password and name as server replies flip four shared flags. The listener
 * callbacks set ServerConnected, OnLogin, LoginSuccess and OnWaiting, and the loop in Run reads
 * them to choose which prompt, if any, to show next. Outgoing requests are handed to a pool fiber
 * rather than sent straight from the loop.
 */
using System;
using System.Collections;
using ZalviLio;
using ExitGames.Concurrency.Core;
using ExitGames.Concurrency.Fibers;
using ExitGames.Client.Photon;

namespace EZClient
{
    class Program : IPhotonPeerListener
    {
        /// <summary>
        /// These flags are written by the callbacks and read by the loop in Run with no locking.
        /// </summary>
        public bool ServerConnected = false;
        public bool OnLogin = false;
        public bool LoginSuccess = false;
        public bool OnWaiting = false;

        PhotonPeer peer;
        private readonly IFiber fiber;

        public Program()
        {
            peer = new PhotonPeer(this);
            // Channel numbers passed to OpCustom, such as Channel.Waiting, must stay below this
            // count.
            peer.ChannelCount = (byte)Channel.Max;
            this.fiber = new PoolFiber();
            this.fiber.Start();
        }

        static void Main(string[] args)
        {
            new Program().Run();
        }

        public void Run()
        {
            // Connect only starts the attempt; ServerConnected becomes true later, when
            // PeerStatusCallback receives StatusCode.Connect.
            if (peer.Connect("LocalHost:5055", "EZServer"))
            {

                while (true)
                {
                    peer.Service();

                    // OnLogin goes back to false when the login result arrives, so while connected
                    // this prompt reappears after every login result.
                    if (ServerConnected == true && OnLogin == false)
                    {
                        string _account;
                        string _password;

                        Console.WriteLine("\n請輸入會員帳號：");
                        _account = Console.ReadLine();

                        Console.WriteLine("\n請輸入會員密碼：");
                        _password = Console.ReadLine();

                        MemberData _MemberData = new MemberData();
                        _MemberData.MemberID = _account;
                        _MemberData.MemberPW = _password;

                        Hashtable parameter = new Hashtable();
                        parameter[(byte)ParamKey.Params] = _MemberData.GetHashtable();

                        // The lambda captures this iteration's parameter table, and the request is
                        // sent reliably on the fiber's thread.
                        this.fiber.Enqueue(() => this.peer.OpCustom((byte)OperationCode.LoginOperation, parameter, true));

                        OnLogin = true;
                    }


                    // Only a LoginEvent sets LoginSuccess, and each WaitingList event clears
                    // OnWaiting, so the name prompt repeats after every waiting list received.
                    if (LoginSuccess == true && OnWaiting == false)
                    {
                        string _name;

                        Console.Write("\n\n請輸入您的名字：");
                        _name = Console.ReadLine();

                        Hashtable GameParameter = new Hashtable();
                        GameParameter[(byte)ParamKey.Params] = _name;

                        this.fiber.Enqueue(() => this.peer.OpCustom((byte)OperationCode.EnterWaitingRoom, GameParameter, true, (byte)Channel.Waiting));

                        OnWaiting = true;
                    }

                    // The ReadLine prompts above block the loop, so Service is not called while
                    // the user is typing.
                    System.Threading.Thread.Sleep(500);
                }
            }
            else
            {
                Console.WriteLine("Unknown hostname!");
            }
        }

        public void DebugReturn(DebugLevel level, string message)
        {
            Console.WriteLine("Debug messsage : " + message);
        }

        public void EventAction(byte eventCode, Hashtable photonEvent)
        {
            switch (eventCode)
            {
                case (byte)EventCode.LoginEvent:
                    {
                        // A missing return code converts to 0, while a value outside the Int16
                        // range makes the conversion throw.
                        int _ReturnCode = Convert.ToInt16(photonEvent[(byte)ParamKey.ReturnCode]);
                        Hashtable _MemberLoginData = (Hashtable)photonEvent[(byte)ParamKey.Params];
                        MemberData _NewMemberDataVer = new MemberData();

                        _NewMemberDataVer.HashtableToVer(_MemberLoginData);

                        string _MemberID = _NewMemberDataVer.MemberID;
                        string _MemberPW = _NewMemberDataVer.MemberPW;

                        Console.WriteLine("Login Success \nRet={0} \nMemberID={1} \nMemberPW={2} \n"
                                                                        , _ReturnCode, _MemberID, _MemberPW);

                        // This is set whatever the return code is, so any LoginEvent unlocks the
                        // name prompt.
                        LoginSuccess = true;

                        break;
                    }

                case (byte)EventCode.WaitingList:
                    {
                        string _WaitingList = (string)photonEvent[(byte)ParamKey.Params];
                        Console.WriteLine(_WaitingList);

                        OnWaiting = false;

                        break;
                    }

                default:
                    {
                        Console.WriteLine("Received unknown event code {0}", eventCode);
                        break;
                    }

            }
                
        }

        public void OperationResult(byte opCode, int returnCode, Hashtable returnValues, short invocID)
        {
            Console.WriteLine("OperationResult:" + opCode);

            switch (opCode)
            {
                case (byte)OperationCode.LoginOperation:
                {
                    Console.WriteLine(returnValues);

                    // The Hashtable indexer yields null for a missing key, so StrMessage may print
                    // as empty.
                    string StrMessage = (string)returnValues[(byte)ParamKey.Message];
                    Console.WriteLine(string.Format("Message:{0},   returnCode:{1},   invocID:{2} ", StrMessage, returnCode, invocID));

                    OnLogin = false;
                    break;
                }
            }
        }

        public void PeerStatusCallback(StatusCode statusCode)
        {
            Console.WriteLine("PeerStatusCallback:" + statusCode.ToString());
            switch (statusCode)
            {
                case StatusCode.Connect:
                    {
                        ServerConnected = true;
                        break;
                    }

                case StatusCode.Disconnect:
                    {
                        // After a disconnect, the loop keeps calling Service but stops showing the
                        // login prompt.
                        ServerConnected = false;
                        break;
                    }
            }
        }
    }
}
