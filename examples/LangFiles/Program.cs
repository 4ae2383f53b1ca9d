// Writes the launcher's language files, <dir>/<lang>/launcher.lvb, from the table below:
//   dotnet run --project examples/LangFiles -- src/LangFiles
// Each record is a 4-byte ID and the tiny string array name, format, variable names.
using System;
using System.Collections.Generic;
using GAS.GameIndependent.Shared.Lang;
using GAS.GameIndependent.Shared.Serialisation;
using GAS.UnityEditor.Lang;

static class Program
{
	// name, English, German, then the variables filling {0}, {1}, ...
	static readonly string[][] Texts = {
		new[] { "LV_LANG_EN", "English", "Englisch" },
		new[] { "LV_LANG_DE", "German", "Deutsch" },
		new[] { "LV_LOADING", "Loading the news...", "Lade die Neuigkeiten..." },
		new[] { "LV_VERSIONINFO", "Launcher {0}, game {1}", "Launcher {0}, Spiel {1}", "VAR_LAUNCHERVERSION", "VAR_GAMEVERSION" },
		new[] { "LV_VERSIONINFO_UNKNOWNGAME", "Launcher {0}, game not installed", "Launcher {0}, Spiel nicht installiert", "VAR_LAUNCHERVERSION" },
		new[] { "LV_BIGBUTTON_CHECKING", "Checking", "Suche" },
		new[] { "LV_BIGBUTTON_DOWNLOADING", "Downloading", "Lade" },
		new[] { "LV_BIGBUTTON_EXTRACTING", "Extracting", "Entpacke" },
		new[] { "LV_BIGBUTTON_FINISHING", "Finishing", "Installiere" },
		new[] { "LV_BIGBUTTON_CANPLAY", "Play", "Spielen" },
		new[] { "LV_BIGBUTTON_CANRESTART", "Restart", "Neustart" },
		new[] { "LV_BIGBUTTON_ERROR", "Error", "Fehler" },
		new[] { "LV_STATETEXT_CHECKING", "Checking for updates", "Suche nach Updates" },
		new[] { "LV_STATETEXT_DOWNLOADING", "Downloading patch {0} of {1} ({2}): {3}%", "Lade Patch {0} von {1} ({2}): {3}%", "VAR_CURRPATCHNUM", "VAR_TOTALPATCHNUM", "VAR_CURRPATCHSIZE", "VAR_PARTIALPROGRESS" },
		new[] { "LV_STATETEXT_EXTRACTING", "Extracting patch {0} of {1} ({2}): {3}%", "Entpacke Patch {0} von {1} ({2}): {3}%", "VAR_CURRPATCHNUM", "VAR_TOTALPATCHNUM", "VAR_CURRPATCHSIZE", "VAR_PARTIALPROGRESS" },
		new[] { "LV_STATETEXT_FINISHING", "Applying patch {0} of {1} (version {2})", "Installiere Patch {0} von {1} (Version {2})", "VAR_CURRPATCHNUM", "VAR_TOTALPATCHNUM", "VAR_CURRWORKVERSION" },
		new[] { "LV_STATETEXT_INIT_DOWNLOADING", "Downloading the game, version {0} ({1}): {2}%", "Lade das Spiel, Version {0} ({1}): {2}%", "VAR_LATESTVERSION", "VAR_CURRPATCHSIZE", "VAR_TOTALPROGRESS" },
		new[] { "LV_STATETEXT_INIT_EXTRACTING", "Unpacking the game, version {0} ({1}): {2}%", "Entpacke das Spiel, Version {0} ({1}): {2}%", "VAR_LATESTVERSION", "VAR_CURRPATCHSIZE", "VAR_TOTALPROGRESS" },
		new[] { "LV_STATETEXT_INIT_FINISHING", "Installing the game, version {0}", "Installiere das Spiel, Version {0}", "VAR_LATESTVERSION" },
		new[] { "LV_STATETEXT_CANPLAY", "Ready to play", "Bereit zum Spielen" },
		new[] { "LV_STATETEXT_CANRESTART", "The launcher was updated and restarts", "Der Launcher wurde aktualisiert und startet neu" },
		new[] { "LV_STATETEXT_ERROR", "Error: {0}", "Fehler: {0}", "VAR_ERRORMESSAGE" },
	};

	static void Main(string[] args)
	{
		// The true lets AddGroup create a missing language folder; LangTests shows an archive
		// opened without it refusing one.
		FileLvBinaryArchive archive = new FileLvBinaryArchive(args.Length > 0 ? args[0] : "LangFiles", true);
		string[] langs = { "en", "de" };
		// en and de follow the English and German columns in this order.
		for (int l = 0; l < langs.Length; l++)
		{
			LvBinaryGroup group = new LvBinaryGroup();
			for (int id = 0; id < Texts.Length; id++)
			{
				// The name, then the text in column 1 + l (English at 1, German at 2); German
				// LV_VERSIONINFO gives its name, "Launcher {0}, Spiel {1}" and its two variables.
				List<string> fields = new List<string> { Texts[id][0], Texts[id][1 + l] };
				// Rows of three entries give an empty range, so those records carry no variables.
				fields.AddRange(Texts[id][3..]);
				// The tiny array keeps its count in one byte; SerialisationTests shows 256 strings
				// refused, far above the six fields a row has here.
				byte[] strings = ArrayConverter.GetBytesTiny(fields.ToArray());
				byte[] record = new byte[4 + strings.Length];
				// BitConverter writes the ID in the machine's byte order, four bytes ahead of the
				// strings, the same layout as LangTests' Record helper.
				BitConverter.GetBytes(id + 1).CopyTo(record, 0);
				strings.CopyTo(record, 4);
				group.AddRecord(record);
			}
			// The final true replaces a group already written, so running the tool again
			// overwrites the files instead of failing, as
			// ArchiveRefusesExistingGroupAndMissingFolder shows.
			archive.AddGroup(langs[l], "launcher", group.GetData(), true);
			Console.WriteLine("wrote " + langs[l] + "/launcher." + FileLvBinaryArchive.Extension);
		}
	}
}
