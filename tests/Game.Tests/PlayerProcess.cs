using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using GameServerStandIn;

// Runs the Player as a user does: a process with arguments and typed commands, against a game server stand-in.
public sealed class PlayerProcess : IDisposable {
	// A first start: the terms accepted twice, at LogIn.
	public const string AcceptTerms = "wait 8; tap 동의; wait 2; tap 동의; wait 8; ";
	// A first start up to the command center: the guest log-in, the story, the tutorial declined.
	public const string FirstStart = AcceptTerms + "tap Guest; wait 8; touch 400 240; wait 8; tap No; wait 2; tap Close; wait 2; ";

	public readonly GameServer server = new GameServer();
	public readonly int port;
	/// <summary>
	/// A new folder for each instance, so the first Run is a first start; Dispose deletes it.
	/// </summary>
	public readonly string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	public PlayerProcess() {
		// Port 0 picks a free port; the Player is given it with S:.
		port = server.Start(0);
	}

	// The Player, started with these arguments after --fast, the data folder and the server setting (a later --data wins).
	public Process Start(params string[] args) {
		ProcessStartInfo info = new ProcessStartInfo("dotnet") {
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
		};
		foreach (string a in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "--fast", "--data", data, "S:127.0.0.1:" + port })
			info.ArgumentList.Add(a);
		foreach (string a in args) info.ArgumentList.Add(a);
		return Process.Start(info);
	}

	// Everything the Player printed for these commands (one per line); a new data folder means a first start.
	public string Run(string commands, params string[] args) {
		using (Process p = Start(args)) {
			// Commands go one per line; quit ends the Player, so ReadToEnd returns.
			p.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}
	}

	// Types the commands into a running Player and returns what it printed until it took them all.
	public static string Step(Process game, string commands) {
		// The Player echoes each command as "> " and the command; reading up to "> #" means every
		// command before it has been taken.
		game.StandardInput.Write(commands.Replace("; ", "\n") + "\n#\n");
		game.StandardInput.Flush();
		StringBuilder sb = new StringBuilder();
		// A null line means the Player exited before reaching the marker.
		for (string line; (line = game.StandardOutput.ReadLine()) != null && line != "> #"; )
			sb.Append(line).Append('\n');
		return sb.ToString();
	}

	public void Dispose() {
		// The server is stopped before the data folder is deleted.
		server.Stop();
		if (Directory.Exists(data)) Directory.Delete(data, true);
	}
}
