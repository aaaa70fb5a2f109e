using System.IO;
using ExitGames.Logging;
using ExitGames.Logging.Log4Net;
using log4net.Config;

using Photon.SocketServer;

namespace EZServer
{
    /// <summary>
    /// Photon Application class.
    /// <see cref="Photon.SocketServer.Application"/>.
    /// </summary>
    public class EZServerApplication : Application
    {
        /// <summary>
        /// Creates a custom peer instance for a new connection.
        /// </summary>
        /// <param name="photonPeer">
        /// The low-level peer for a new connection.
        /// </param>
        /// <param name="initRequest">
        /// The init request for new connection.
        /// </param>
        /// <returns>
        /// A new peer instance.
        /// </returns>
        protected override IPeer CreatePeer(PhotonPeer photonPeer, InitRequest initRequest)
        {
            // Each connection gets its own peer object, so per-connection state such as the fiber
            // is never shared between clients.
            return new EZServerPeer(photonPeer);
        }

        /// <summary>
        /// Called when the application is initializing.
        /// </summary>
        protected override void Setup()
        {
            // The logger factory must be set before configuring log4net, so that loggers created
            // through LogManager write to log4net.
            LogManager.SetLoggerFactory(Log4NetLoggerFactory.Instance);
            // The path is relative to the process working directory; the file is watched, so
            // logging changes apply without a restart.
            XmlConfigurator.ConfigureAndWatch(new FileInfo("bin/log4net.config"));
        }

        /// <summary>
        /// Called when the application is shutting down. Use this method to dispose used resources.
        /// </summary>
        protected override void TearDown()
        {
        }
    }
}
