/*
 * Reads the port and the contract format from the app settings, builds a server engine with them,
 * initializes and starts it, prints whether it is listening, then keeps the process alive.
 */
using System;
using System.Configuration;
using System.Threading;
using ESFramework.Server;
using Serialization.Bodies;

namespace Server
{
    /// <summary>
    /// 服务器程序：按配置的端口建好服务器引擎并开始监听.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            int port = int.Parse(ConfigurationManager.AppSettings["Port"]);
            // The ContractFormat setting must name a ContractFormatKind member exactly, or
            // Enum.Parse throws, just as int.Parse throws on a Port value that is not a number.
            ContractFormatKind contractFormat = (ContractFormatKind)Enum.Parse(typeof(ContractFormatKind), ConfigurationManager.AppSettings["ContractFormat"]);
            ServerEngine engine = new ServerEngine(port, contractFormat);
            engine.Initialize();
            engine.Start();
            Console.WriteLine("Server on port {0}: {1}", port, engine.IsListening ? "listening" : "not listening (licence refused, see the log beside Server.exe)");
            // Blocks the main thread forever so the process does not exit once the engine is
            // started.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
