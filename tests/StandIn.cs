using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace HttpRequestTest.Tests
{
    /// <summary>
    /// Runs the stand-in BI server of stubs/biserver on localhost port 8060 until disposed.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        readonly Process process;

        public StandIn(string encoding = "UTF-8", string data = "data.json")
        {
            // The xunit console runs the tests in their output folder, tests/bin/Debug/net48.
            process = Process.Start(new ProcessStartInfo("dotnet",
                "../../../../stubs/biserver/bin/Debug/net10.0/BiServer.dll --urls http://localhost:8060 --Logging:LogLevel:Default=Warning --encoding " + encoding + " --data " + data) { UseShellExecute = false });
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("localhost", 8060).Close();
                    return;
                }
                catch (SocketException) when (tries < 300)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
