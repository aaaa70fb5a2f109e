// Stand-in for the ExitGames logging library, which no registry serves: the members that the server
// calls, written from those callers. Log4NetLoggerFactory hands on to the log4net package.
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ExitGames.Logging
{
    public interface ILogger
    {
        void ErrorFormat(string format, params object[] args);
    }

    public interface ILoggerFactory
    {
        ILogger CreateLogger(string name);
    }

    public static class LogManager
    {
        private static ILoggerFactory factory;

        public static void SetLoggerFactory(ILoggerFactory loggerFactory)
        {
            factory = loggerFactory;
        }

        /// <summary>
        /// Gets a logger named after the calling class, from the factory set at this time.
        /// Before any factory is set, the logger writes nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger()
        {
            string name = new StackFrame(1).GetMethod().DeclaringType.FullName;
            return factory == null ? new SilentLogger() : factory.CreateLogger(name);
        }

        private class SilentLogger : ILogger
        {
            public void ErrorFormat(string format, params object[] args)
            {
            }
        }
    }
}

namespace ExitGames.Logging.Log4Net
{
    public class Log4NetLoggerFactory : ILoggerFactory
    {
        public static readonly Log4NetLoggerFactory Instance = new Log4NetLoggerFactory();

        public ILogger CreateLogger(string name)
        {
            return new Log4NetLogger(log4net.LogManager.GetLogger(typeof(Log4NetLoggerFactory).Assembly, name));
        }

        private class Log4NetLogger : ILogger
        {
            private readonly log4net.ILog log;

            public Log4NetLogger(log4net.ILog log)
            {
                this.log = log;
            }

            public void ErrorFormat(string format, params object[] args)
            {
                this.log.ErrorFormat(format, args);
            }
        }
    }
}
