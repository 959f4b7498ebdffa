// Stand-in for the game's own server: the console program. dotnet run -- [--port 17470]; typed lines: notify <text>, shutdown <seconds>, code <CODE> <gold>, grant <RID> <gold> <MS> <gadgets>, quit.
using System;
using System.Threading;

namespace GameServerStandIn {
    static class Program {
        static void Main(string[] args) {
            int port = 17470;
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
            GameServer server = new GameServer();
            Console.WriteLine("Game server stand-in listening on 127.0.0.1:" + server.Start(port));
            string line;
            while ((line = Console.ReadLine()) != null) {
                string[] w = line.Trim().Split(' ', 2);
                try {
                    switch (w[0]) {
                    case "notify": server.Notify(w.Length > 1 ? w[1] : ""); break;
                    case "shutdown": server.Shutdown(int.Parse(w[1])); break;
                    case "code": string[] c = w[1].Split(' '); server.AddCode(c[0], int.Parse(c[1])); break;
                    case "grant": int[] g = Array.ConvertAll(w[1].Split(' '), int.Parse); server.Grant(g[0], g[1], g[2], g[3]); break;
                    case "quit": server.Stop(); return;
                    }
                } catch (Exception e) {
                    Console.WriteLine(e.Message);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
