using System;
using System.Diagnostics;
using System.IO;
using GameServerStandIn;

// Runs the Player as a user does: a process with arguments and typed commands, against a game server stand-in.
public sealed class PlayerProcess : IDisposable {
	public readonly GameServer server = new GameServer();
	public readonly int port;
	public readonly string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	public PlayerProcess() {
		port = server.Start(0);
	}

	// Everything the Player printed for these commands (one per line); a new data folder means a first start.
	public string Run(string commands, params string[] args) {
		string player = Path.Combine(AppContext.BaseDirectory, "Player.dll");
		ProcessStartInfo info = new ProcessStartInfo("dotnet") {
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
		};
		foreach (string a in new[] { player, "--fast", "--data", data, "S:127.0.0.1:" + port }) info.ArgumentList.Add(a);
		foreach (string a in args) info.ArgumentList.Add(a);
		using (Process p = Process.Start(info)) {
			p.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}
	}

	public void Dispose() {
		server.Stop();
		if (Directory.Exists(data)) Directory.Delete(data, true);
	}
}
