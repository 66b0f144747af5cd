// Plain stand-in of the game's servers (stubs/GameServer): starts the reception server on 127.0.0.1:5041 and the battle
// server on 127.0.0.1:5055 (arguments: [reception port [battle port]]).
using System;
using System.Linq;
using System.Threading;
using MMO.Common.Operations;

namespace GameServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            Reception reception = new Reception(args.Length > 0 ? int.Parse(args[0]) : 5041);
            if (args.Length > 1) reception.BattlePort = int.Parse(args[1]);
            reception.Start();
            Console.WriteLine("Reception server listening on 127.0.0.1:" + reception.Port);
            Console.WriteLine("Battle server listening on 127.0.0.1:" + reception.BattlePort);
            // Commands: "ask <account id> <question>" asks a player a yes/no question;
            // "reward <account id> <money> <golds> <xp>" rewards a player as a battle does;
            // "gift <account id> <golds>" gives a player golds that the hangar's gift box opens;
            // "type <account id> <Player|Moder|System>" sets an account's type.
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, 3);
                if (words.Length == 3 && words[0] == "ask")
                {
                    reception.Ask(int.Parse(words[1]), words[2]);
                }
                else if (words.Length == 3 && words[0] == "reward")
                {
                    int[] amounts = words[2].Split(' ').Select(int.Parse).ToArray();
                    reception.GiveReward(int.Parse(words[1]), amounts[0], amounts[1], amounts[2]);
                }
                else if (words.Length == 3 && words[0] == "gift")
                {
                    reception.Gift(int.Parse(words[1]), int.Parse(words[2]));
                }
                else if (words.Length == 3 && words[0] == "type")
                {
                    EAccountType type;
                    if (Enum.TryParse(words[2], true, out type))
                    {
                        reception.SetAccountType(int.Parse(words[1]), type);
                    }
                    else
                    {
                        Console.WriteLine("No account type " + words[2] + ": Player, Moder or System");
                    }
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
