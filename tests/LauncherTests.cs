/*
 * End-to-end tests of the launcher. PatchServer lays out zip patches and their patches.txt lists
 * in a temporary folder served by python3 on loopback. LauncherRun copies the built Launcher into
 * a fresh install, runs it against that server and collects the screen lines it prints, while each
 * test waits for lines in order or types input. ControllerContinuesTheChainByItself instead drives
 * LaunchieController in this process, stepping frames itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using LaunchieControllerNmsp;
using UnityEngine;
using Xunit;

/// <summary>A temporary patch tree served by python3's http.server on loopback.</summary>
sealed class PatchServer : IDisposable
{
	public readonly string Root = Directory.CreateTempSubdirectory("patches").FullName;
	public readonly string Url;
	readonly Process server;

	public PatchServer()
	{
		// Both lists start empty, so a server with no AddPatch calls offers no patches.
		Directory.CreateDirectory(Path.Combine(Root, "launcher"));
		Directory.CreateDirectory(Path.Combine(Root, "game"));
		File.WriteAllText(Path.Combine(Root, "launcher", "patches.txt"), "");
		File.WriteAllText(Path.Combine(Root, "game", "patches.txt"), "");
		// Port 0 lets the OS choose a free port and -u keeps python's output unbuffered, so the
		// startup line naming the port can be read at once.
		server = Process.Start(new ProcessStartInfo("python3", "-u -m http.server --bind 127.0.0.1 0 --directory " + Root) {
			RedirectStandardOutput = true, RedirectStandardError = true });
		// Request logs go to stderr; reading it keeps that pipe from filling up and stalling the
		// server.
		server.ErrorDataReceived += delegate { };
		server.BeginErrorReadLine();
		Url = "http://127.0.0.1:" + Regex.Match(server.StandardOutput.ReadLine(), @"port (\d+)").Groups[1].Value;
	}

	/// <summary>Adds <folder>/<from>_<to>/patch.zip with the files and lists it; returns its size.</summary>
	public long AddPatch(string folder, string from, string to, params string[] namesAndTexts)
	{
		string zip = Path.Combine(Root, folder, from + "_" + to, "patch.zip");
		Directory.CreateDirectory(Path.GetDirectoryName(zip));
		using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
			for (int i = 0; i < namesAndTexts.Length; i += 2)
			{
				ZipArchiveEntry entry = archive.CreateEntry(namesAndTexts[i]);
				// Zip keeps Unix permissions in the upper 16 bits; octal 100755 marks a regular
				// file with rwxr-xr-x, so extracted scripts can run.
				entry.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
				using (StreamWriter writer = new StreamWriter(entry.Open()))
					writer.Write(namesAndTexts[i + 1]);
			}
		// Each call appends one line, so the list follows the order of the AddPatch calls.
		File.AppendAllText(Path.Combine(Root, folder, "patches.txt"), from + "_" + to + "\n");
		// The size is what the state text shows, as in "1 of 2 (sizeB)".
		return new FileInfo(zip).Length;
	}

	public void Dispose()
	{
		server.Kill();
		Directory.Delete(Root, true);
	}
}

/// <summary>The built Launcher, run in a temporary install folder: its screen lines and typed input.</summary>
sealed class LauncherRun : IDisposable
{
	/// <summary>
	/// Both projects must build into the same configuration and framework folders, since only
	/// tests/bin is swapped for Launcher/bin.
	/// </summary>
	static readonly string Build = AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("Launcher", "bin"));
	public readonly List<string> Lines = new List<string>();
	readonly Process launcher;

	public static string NewInstall()
	{
		string dir = Directory.CreateTempSubdirectory("install").FullName;
		// A full copy per run, so files the launcher writes or replaces in its folder stay apart
		// between runs.
		foreach (string file in Directory.GetFiles(Build, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(dir, Path.GetRelativePath(Build, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		return dir;
	}

	public LauncherRun(string install, string serverUrl)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet") {
			WorkingDirectory = install, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		start.ArgumentList.Add("Launcher.dll");
		start.ArgumentList.Add("-lpatch=" + serverUrl + "/launcher");
		start.ArgumentList.Add("-gpatch=" + serverUrl + "/game");
		launcher = Process.Start(start);
		// Output arrives on another thread, so Lines is only touched under its lock.
		launcher.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (Lines) Lines.Add(e.Data); };
		launcher.ErrorDataReceived += delegate { };
		launcher.BeginOutputReadLine();
		launcher.BeginErrorReadLine();
	}

	/// <summary>Waits for a line holding every text given, after the line index from.</summary>
	public int WaitFor(int from, params string[] texts)
	{
		// Polls every 50 ms for up to 60 s and returns the first matching index at or after from;
		// passing the last result back keeps waits in order, as in
		// UpdateChainAppliesEachPatchInOrder.
		for (DateTime end = DateTime.Now.AddSeconds(60); DateTime.Now < end; Thread.Sleep(50))
			lock (Lines)
				for (int i = from; i < Lines.Count; i++)
					if (texts.All(Lines[i].Contains))
						return i;
		// On timeout the message lists every line seen, to show where the run stopped.
		lock (Lines)
			throw new Exception("No line with " + string.Join(", ", texts) + " in:\n" + string.Join("\n", Lines));
	}

	public int WaitFor(params string[] texts)
	{
		return WaitFor(0, texts);
	}

	public void Type(string line)
	{
		launcher.StandardInput.WriteLine(line);
	}

	public bool Exited()
	{
		return launcher.WaitForExit(30000);
	}

	public void Dispose()
	{
		// Kill(true) takes down child processes too.
		if (!launcher.HasExited)
			launcher.Kill(true);
	}
}

// Every run passes -lpatch and -gpatch (L9).
public class LauncherTests
{
	/// <summary>
	/// Matches Program's screen format for the big button: its label, then its enabled state.
	/// </summary>
	const string Play = "button: Play (enabled)";

	static string[] Game(int version)
	{
		// Game.exe is a shell script that writes its version into played beside it;
		// gameVersion.txt has the build as N-release on its second line and the executable's name
		// on its fourth.
		return new[] {
			"Game.exe", "#!/bin/sh\necho " + version + " > \"$(dirname \"$0\")/played\"\n",
			"gameVersion.txt", "Game\n" + version + "-release\nbuilt for the tests\nGame.exe\n" };
	}

	static string Installed(int version)
	{
		string install = LauncherRun.NewInstall();
		string[] files = Game(version);
		for (int i = 0; i < files.Length; i += 2)
			File.WriteAllText(Path.Combine(install, files[i]), files[i + 1]);
		// WriteAllText creates files without the execute bit, so octal 755 is set for the script
		// to be runnable.
		File.SetUnixFileMode(Path.Combine(install, "Game.exe"), (UnixFileMode)Convert.ToInt32("755", 8));
		return install;
	}

	/// <summary>The text of the mark a started program leaves, once it is there.</summary>
	static string Started(string install, string mark)
	{
		// Up to 100 tries 50 ms apart, 5 s in all; ReadAllText throws if the mark never came.
		for (int i = 0; i < 100 && !File.Exists(Path.Combine(install, mark)); i++)
			Thread.Sleep(50);
		return File.ReadAllText(Path.Combine(install, mark));
	}

	// L1
	[Fact]
	public void FirstInstallEndsOnPlay()
	{
		using PatchServer server = new PatchServer();
		// The unknown_ patch serves an install that has no game yet.
		server.AddPatch("game", "unknown", "Game-2", Game(2));
		string install = LauncherRun.NewInstall();
		using LauncherRun run = new LauncherRun(install, server.Url);
		run.WaitFor("Ready to play", Play, "game 2");
		Assert.True(File.Exists(Path.Combine(install, "Game.exe")));
		Assert.Equal("2-release", File.ReadAllLines(Path.Combine(install, "gameVersion.txt"))[1]);
	}

	// L2
	[Fact]
	public void UpdateChainAppliesEachPatchInOrder()
	{
		using PatchServer server = new PatchServer();
		long first = server.AddPatch("game", "Game-1", "Game-2", Game(2));
		long second = server.AddPatch("game", "Game-2", "Game-3", Game(3).Concat(new[] { "notes.txt", "version 3" }).ToArray());
		// Listed too, yet the run counts two patches, so Game-1 goes through the chain rather than
		// a fresh install.
		server.AddPatch("game", "unknown", "Game-3", Game(3));
		string install = Installed(1);
		using LauncherRun run = new LauncherRun(install, server.Url);
		int line = run.WaitFor("1 of 2 (" + first + "B)");
		line = run.WaitFor(line, "2 of 2 (" + second + "B)");
		run.WaitFor(line, Play, "game 3");
		Assert.Equal("3-release", File.ReadAllLines(Path.Combine(install, "gameVersion.txt"))[1]);
	}

	// L2 on the engine, with no GUI: once patching has started, the controller goes on to the next patch itself.
	[Fact]
	public void ControllerContinuesTheChainByItself()
	{
		using PatchServer server = new PatchServer();
		server.AddPatch("game", "Game-1", "Game-2", Game(2));
		server.AddPatch("game", "Game-2", "Game-3", Game(3));
		server.AddPatch("game", "unknown", "Game-3", Game(3));
		// The working folder and data path are global to this process; the finally puts both back
		// for later tests.
		string folder = Directory.GetCurrentDirectory(), dataPath = Application.dataPath;
		// Launcher_Data inside the install mirrors a Unity player's data folder beside its
		// executable.
		Application.dataPath = Path.Combine(Installed(1), "Launcher_Data");
		LaunchieController launchie = new GameObject("Launchie").AddComponent<LaunchieController>();
		launchie.launcherPatchUrl = server.Url + "/launcher";
		launchie.gamePatchUrl = server.Url + "/game";
		try
		{
			// The loop steps frames itself and starts only the first download, while on Game-1, so
			// reaching Game-3 shows the controller began the second patch on its own.
			for (DateTime end = DateTime.Now.AddSeconds(60); launchie.State != QRLaunchieStates.CAN_LAUNCH_GAME && DateTime.Now < end; Thread.Sleep(10))
			{
				Application.Frame();
				if (launchie.State == QRLaunchieStates.GAME_OUTDATED && launchie.GameVersion == "Game-1")
					launchie.StartPatchDownload();
			}
			Assert.Equal("Game-3", launchie.GameVersion);
		}
		finally
		{
			// Disabled so later tests' frames no longer update this controller.
			launchie.enabled = false;
			Application.dataPath = dataPath;
			Directory.SetCurrentDirectory(folder);
		}
	}

	// L3
	[Fact]
	public void UnsupportedVersionInstallsFromScratch()
	{
		using PatchServer server = new PatchServer();
		server.AddPatch("game", "Game-1", "Game-2", Game(2));
		server.AddPatch("game", "unknown", "Game-2", Game(2));
		using LauncherRun run = new LauncherRun(Installed(7), server.Url);
		// No patch starts from Game-7, so version 7 is shown first and then replaced from the
		// unknown_ patch.
		int line = run.WaitFor("Launcher 1.0, game 7");
		run.WaitFor(line, Play, "game 2");

		// "Game-p2-113": the build number is 113, not the 3 left after the marker's length.
		server.AddPatch("game", "unknown", "Game-p2-123", Game(123));
		string marked = Installed(113);
		File.WriteAllText(Path.Combine(marked, "gameVersion.txt"), "Game\n113-release\nbuilt for the tests\nGame-p2.exe\n");
		using LauncherRun markedRun = new LauncherRun(marked, server.Url);
		markedRun.WaitFor(Play, "game 123");
	}

	// L4
	[Fact]
	public void ReturnOnPlayStartsTheGame()
	{
		using PatchServer server = new PatchServer();
		server.AddPatch("game", "unknown", "Game-2", Game(2));
		string install = Installed(2);
		using LauncherRun run = new LauncherRun(install, server.Url);
		run.WaitFor(Play);
		// Parsed by the launcher as KeyCode.Return, which its key binding turns into a click on
		// the big button.
		run.Type("Return");
		Assert.True(run.Exited());
		Assert.Equal("2", Started(install, "played").Trim());
	}

	// L5
	[Fact]
	public void LauncherUpdatesItselfAndRestarts()
	{
		using PatchServer server = new PatchServer();
		server.AddPatch("game", "unknown", "Game-2", Game(2));
		// A launcher patch from 1.0, the version Program sets, whose Launcher.exe marks restarted
		// when run.
		server.AddPatch("launcher", "1.0", "1.1", "Launcher.exe", "#!/bin/sh\ntouch \"$(dirname \"$0\")/restarted\"\n");
		string install = Installed(2);
		using (LauncherRun run = new LauncherRun(install, server.Url))
			Assert.True(run.Exited());
		Started(install, "restarted");
		Assert.Contains("dotnet", File.ReadAllText(Path.Combine(install, "Launcher.old")));
		Assert.False(Directory.Exists(Path.Combine(install, "__patch")));

		// With the launcher list emptied, the next run finds no update and removes Launcher.old.
		File.WriteAllText(Path.Combine(server.Root, "launcher", "patches.txt"), "");
		using LauncherRun next = new LauncherRun(install, server.Url);
		next.WaitFor(Play);
		Assert.False(File.Exists(Path.Combine(install, "Launcher.old")));

		// A newer Launcher.exe left in __patch/ is swapped in at start, and that one is started.
		string leftover = Installed(2);
		Directory.CreateDirectory(Path.Combine(leftover, "__patch"));
		File.WriteAllText(Path.Combine(leftover, "__patch", "Launcher.exe"), "#!/bin/sh\ntouch \"$(dirname \"$0\")/restarted\"\n");
		File.SetUnixFileMode(Path.Combine(leftover, "__patch", "Launcher.exe"), (UnixFileMode)Convert.ToInt32("755", 8));
		using (LauncherRun swapping = new LauncherRun(leftover, server.Url))
			Assert.True(swapping.Exited());
		Started(leftover, "restarted");
	}

	// L6
	[Fact]
	public void UnreachableServerShowsTheError()
	{
		// Binding port 0 and stopping at once yields a free port where nothing listens, so
		// connecting is refused.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		using LauncherRun run = new LauncherRun(LauncherRun.NewInstall(), "http://127.0.0.1:" + port);
		run.WaitFor("Error: Connection error. Cannot read from server.", "button: Error (disabled)");

		// A failed download from scratch shows its error too.
		using PatchServer server = new PatchServer();
		server.AddPatch("game", "unknown", "Game-2", Game(2));
		// The list still names the patch but its zip is gone, so the download gets a 404.
		File.Delete(Path.Combine(server.Root, "game", "unknown_Game-2", "patch.zip"));
		using LauncherRun scratch = new LauncherRun(Installed(7), server.Url);
		scratch.WaitFor("Error: Response status code does not indicate success: 404", "button: Error (disabled)");
	}

	// L7
	[Fact]
	public void PickedLanguageSwitchesTextsAndIsRemembered()
	{
		using PatchServer server = new PatchServer();
		server.AddPatch("game", "unknown", "Game-2", Game(2));
		string install = Installed(2);
		using (LauncherRun run = new LauncherRun(install, server.Url))
		{
			run.WaitFor("languages: German (de) | English (en)");
			int line = run.WaitFor(Play);
			// A line equal to an item name selects that language.
			run.Type("German (de)");
			run.WaitFor(line, "Bereit zum Spielen", "button: Spielen (enabled)", "Lade die Neuigkeiten");
			run.WaitFor(line, "web view shows http://127.0.0.1:8000/news/de.html");
		}
		using LauncherRun next = new LauncherRun(install, server.Url);
		// The new run starts in German, so the choice outlives the process.
		next.WaitFor("Bereit zum Spielen");
	}

	// L8
	[Fact]
	public void UnlistedLinkGoesToTheSystemBrowser()
	{
		using PatchServer server = new PatchServer();
		server.AddPatch("game", "unknown", "Game-2", Game(2));
		using LauncherRun run = new LauncherRun(Installed(2), server.Url);
		run.WaitFor(Play);
		// The view's own page with trailing nulls goes in first, then an outside link.
		run.Type("http://127.0.0.1:8000/news/en.html\0\0");
		run.Type("https://example.org/forum");
		int own = run.WaitFor("web view shows http://127.0.0.1:8000/news/en.html\0");
		int line = run.WaitFor(own, "system browser: https://example.org/forum");
		run.WaitFor(line, "web view shows http://127.0.0.1:8000/news/en.html");
		// The view's own page, with the trailing nulls the view sends, is not loaded again.
		lock (run.Lines)
			Assert.DoesNotContain("web view shows http://127.0.0.1:8000/news/en.html", run.Lines.GetRange(own, line - own));
	}
}
