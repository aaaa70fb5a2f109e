// Stand-in for the socket-server host program: serves EZServerApplication on port 5055 until Enter
// is pressed or the process is ended.
using System;
using System.Threading;
using EZServer;

class Program
{
    static void Main()
    {
        EZServerApplication application = new EZServerApplication();
        Console.WriteLine("EZServer listening on 127.0.0.1:" + application.Start(5055));
        if (Console.ReadLine() == null)
        {
            // No console input to wait on: serve until the process is ended.
            Thread.Sleep(Timeout.Infinite);
        }

        application.Stop();
    }
}
