/*
 * Stand-in for the PettiWorker backup service, which is not part of this repository. It makes up
 * no events: it serves the named pipe PettiWorker and hands each client that connects the lines of
 * a hand-written events file (one JSON event per line), as they stand at that connection, then
 * keeps the connection open until the client goes away. Run from a console it serves until it is
 * ended; started by the Windows service manager it runs as the PettiWorker service.
 * Usage: PettiWorker <events file>
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.ServiceProcess;
using System.Threading;

namespace PettiWorker
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string eventsFilePath = Path.GetFullPath(args[0]);
            if (Environment.UserInteractive)
            {
                Serve(eventsFilePath);
            }
            else
            {
                ServiceBase.Run(new WorkerService(eventsFilePath));
            }
        }

        private static void Serve(string eventsFilePath)
        {
            NamedPipeServerStream pipe = CreatePipe();
            while (true)
            {
                pipe.WaitForConnection();
                string[] lines = File.ReadAllLines(eventsFilePath);
                try
                {
                    StreamWriter writer = new StreamWriter(pipe);
                    foreach (string line in lines)
                    {
                        writer.WriteLine(line);
                    }
                    writer.Flush();

                    // The client never writes, so a read returns 0 only once it has gone away.
                    while (pipe.Read(new byte[1], 0, 1) > 0)
                    {
                    }
                }
                catch (IOException)
                {
                    // The client went away while the lines were being written.
                }

                // The next instance is created before this one closes, so a client that
                // reconnects at once finds the pipe still served.
                NamedPipeServerStream next = CreatePipe();
                pipe.Dispose();
                pipe = next;
            }
        }

        private static NamedPipeServerStream CreatePipe()
        {
            return new NamedPipeServerStream("PettiWorker", PipeDirection.InOut, 2);
        }

        private class WorkerService : ServiceBase
        {
            private readonly string _eventsFilePath;

            public WorkerService(string eventsFilePath)
            {
                ServiceName = "PettiWorker";
                _eventsFilePath = eventsFilePath;
            }

            protected override void OnStart(string[] args)
            {
                // OnStart must return, so the pipe is served from a background thread, which ends
                // with the process once the service is stopped.
                new Thread(() => Serve(_eventsFilePath)) { IsBackground = true }.Start();
            }
        }
    }
}
