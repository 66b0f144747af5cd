// Plain stand-in of the game's servers (stubs/GameServer): starts the reception server on 127.0.0.1:5041.
using System;
using System.Threading;

namespace GameServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            Reception reception = new Reception(args.Length > 0 ? int.Parse(args[0]) : 5041);
            reception.Start();
            Console.WriteLine("Reception server listening on 127.0.0.1:" + reception.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
