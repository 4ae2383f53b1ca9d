/*
 * Drives a self-updating launcher as a state machine: it checks the launcher and then the game
 * against patch URLs, downloads, extracts and finishes patches, and finally quits while starting
 * the game or the new launcher. Blocking jobs run one at a time on workerThread. They report back
 * only through ChangeToState, which stores a pending state under lockObj. Update on the main
 * thread applies that state, starts the next job and resets progress. After each game patch the
 * machine returns to INITIALIZING, so a chain of patches is applied one per round; a launcher
 * patch is swapped in by the next Start.
 */
using UnityEngine;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Launchie;
using System;
using System.Collections.Generic;
using GAS.GameIndependent.Shared.Utility;

namespace LaunchieControllerNmsp {
/// This is the Controller for Launchie
public class LaunchieController : MonoBehaviour
{
	/// <summary>
	/// Command-line option names whose values, when given, replace the inspector URLs in Start.
	/// </summary>
	public const string LauncherUrlParameter = "lpatch";
	public const string GameUrlParameter = "gpatch";
	/// <summary>
	/// Used as the game version when gameVersion.txt can't be read, and as the base version from
	/// which a fresh download chain is computed.
	/// </summary>
	public const string EmptyGameVersion = "unknown";
	/// <summary>
	/// Relative path, resolved against the working directory that Start sets to the folder above
	/// the data folder.
	/// </summary>
	public const string PatchDirName = "__patch";

	/// <summary>
	/// The version of the launcher. Will be different than the Product Version
	/// </summary>
	public string launcherVersion;

	/// <summary>
	/// The url containing the launcher patches
	/// </summary>
	public string launcherPatchUrl;

	/// <summary>
	/// The url containing the patches for the current game
	/// </summary>
	public string gamePatchUrl;

	/// <summary>
	/// The launchie library is accessed by the thread workerThread
	/// </summary>
	private Launchie.Launchie _l;

	/// <summary>
	/// The thread which will call the launchie library
	/// </summary>
	private Thread workerThread;

	/// <summary>
	/// If an exception occures in the workerThread, it will be saved in this variable. (which will be processed in the main thread)
	/// </summary>
	private Exception errorException;

	/// <summary>
	/// The current internal state.
	/// </summary>
	private QRLaunchieStates launchieState;

	/// <summary>
	/// The progerss in the current state. Between 0 and 1
	/// </summary>
	private float partProgress;

	/// <summary>
	/// The total progress, including the progress in the current state. Between 0 and 1
	/// </summary>
	private float oldTotal;

	/// <summary>
	/// The total progress, without the progress of the current state. Between 0 and 1
	/// </summary>
	private float totalProgress;

	/// <summary>
	/// The described error message. This is initialized with an error message to show in case the exception is null
	/// </summary>
	private string errorMessage = "No error occured, everything is fine.";

	/// <summary>
	/// Guards pendingState, setNewState and the progress and done callbacks that are set on the
	/// library from worker threads.
	/// </summary>
	private object lockObj = new object();
	private string latestVersion;
	private string releaseNotes = string.Empty;
	/// <summary>
	/// Ordered versions still to be reached, one per patch. The index of the version being
	/// processed drives CurrPatchNum and TotalProgress.
	/// </summary>
	private List<string> updatePath = new List<string>();
	/// <summary>
	/// Filled by SizeTester. CurrPatchSize looks up keys of the form "&lt;from&gt;_&lt;to&gt;".
	/// </summary>
	private Dictionary<string, double> patchSizes = new Dictionary<string, double>();
	private string gameVersion = EmptyGameVersion;

	/// <summary>
	/// File that OnApplicationQuit starts when doStart is set: the game from gameVersion.txt, or
	/// the launcher exe after a launcher update.
	/// </summary>
	private string startFile;
	private string startArgs = string.Empty;
	
	/// <summary>
	/// Set by ChangeToState and consumed once by the next Update, which then switches on
	/// pendingState.
	/// </summary>
	private bool setNewState;
	private QRLaunchieStates pendingState;
	/// <summary>
	/// Once the user has started patching, every later GAME_OUTDATED continues into the next
	/// download without another call to StartPatchDownload.
	/// </summary>
	private volatile bool didStartPatching;
	private volatile bool wasLauncherUpdate;
	private volatile bool doStart;
	
	public bool WasLauncherUpdate {
		get { return wasLauncherUpdate; }
	}
	
	/// <summary>
	/// The current status
	/// </summary>
	public QRLaunchieStates State {
		get { return launchieState; }
	}
	
	/// <summary>
	/// The progress of the current worker job (current state). this value is between 0 and 1
	/// </summary>
	public float PartProgress {
		get { return partProgress; }
	}
	
	/// <summary>
	/// The progress of the whole worker job. For example, in most cases, there will be two patches. This property is between 0 and 1
	/// </summary>
	public float TotalProgress {
		// Each patch gets an equal share of the bar. Download covers the first 0.67 of that share
		// and states from CAN_EXTRACT on cover the remaining 0.33. Example: with 2 patches, the
		// first one (totalProgress 0) half downloaded gives (0 + 0.67 * 0.5) / 2 = 0.1675.
		get { 
			float minVal = 0;
			float maxVal = 0.67f;
			if(launchieState >= QRLaunchieStates.CAN_EXTRACT) {
				minVal = 0.67f;
				maxVal = 0.33f;
			}
			float thisPatch = minVal + maxVal * partProgress;
			float res = 0;
			if (updatePath.Count > 0)
				res = Mathf.Clamp01 (totalProgress + thisPatch / updatePath.Count);
			// The getter writes oldTotal and only lets it grow, so the returned value never moves
			// backwards. Only RebuildUpdatePath resets oldTotal to 0.
			oldTotal = Mathf.Max(oldTotal, res);
			return oldTotal;
		}
	}
	
	/// <summary>
	/// The total number of patches which will be applied
	/// </summary>
	public int TotalPatchNum {
		get { return updatePath.Count; }
	}

	/// <summary>
	/// The current patch index which is currently being applied
	/// </summary>
	public int CurrPatchNum {
		get 
		{ 
			// 1-based position of the version being processed in updatePath, or 0 when that
			// version is not part of the path.
			if (_l != null && updatePath.Contains(_l.getAvailableVersion()))
				return updatePath.IndexOf(_l.getAvailableVersion())+1;
			return 0;
		}
	}
	
	/// <summary>
	/// The size of the current patch
	/// </summary>
	public string CurrPatchSize {
		get
		{
			// Looks the size up under "<current>_<available>", using the launcher version after a
			// launcher update, and falls back to the "unknown_<available>" key. It returns "?"
			// when neither key exists.
			string currGameVersion;
			double nextSize = -1;
			if(wasLauncherUpdate)
				currGameVersion = launcherVersion + "_" + _l.getAvailableVersion();
			else
				currGameVersion = gameVersion + "_" + _l.getAvailableVersion();
			if(patchSizes.ContainsKey(currGameVersion))
				nextSize = patchSizes[currGameVersion];
			else {
				currGameVersion = EmptyGameVersion + "_" + _l.getAvailableVersion();
				if(patchSizes.ContainsKey(currGameVersion))
					nextSize = patchSizes[currGameVersion];
			}
			if(nextSize >= 0) {
				// Each step divides by 1024 only while the value is above one unit. Example:
				// 3,000,000 gives 2929.7 kB, which is still above 1, so it becomes 2.861 and
				// prints as "2.9MB".
				if(nextSize/1024 <= 1) return string.Format("{0:D}", (long)nextSize) + "B";
				else nextSize /= 1024;
				if(nextSize/1024 <= 1) return string.Format("{0:F1}", nextSize) + "kB";
				else nextSize /= 1024;
				if(nextSize < 1000) return string.Format("{0:F1}", nextSize) + "MB";
				else return string.Format("{0:D}", (long)nextSize) + "MB";
			}
			return "?";
		}
	}
	
	/// <summary>
	/// The release notes of the current Game version
	/// </summary>
	public string ReleaseNotes {
		get { return releaseNotes; }
	}
	
	/// <summary>
	/// The current game version
	/// </summary>
	public string GameVersion {
		get { return gameVersion; }
	}
	
	/// <summary>
	/// The latest available game version
	/// </summary>
	public string LatestGameVersion {
		get { return latestVersion; }
	}
	
	/// <summary>
	/// The version identifier of the patch which is currently being processed
	/// </summary>
	public string CurrProcessingVersion {
		get { 
			if (_l != null)
				return _l.getAvailableVersion(); 
			return string.Empty;
		}
	}

    /// <summary>
    /// True, if this is the initial installation (which we can see as an update from an empty version to the next fullversion)
    /// </summary>
    public bool IsInitialInstallation
    {
        get
        {
            // True for an unread version ("unknown") or a version containing "-p", unless a
            // launcher update is in progress.
            if (string.IsNullOrEmpty(gameVersion) || wasLauncherUpdate)
                return false;
            return gameVersion.Equals(EmptyGameVersion) || gameVersion.Contains("-p");
        }
    }
	
	/// <summary>
	/// A describing error message
	/// </summary>
	public string ErrorMessage {
		get { return errorMessage; }
	}
	
	/// <summary>
	/// Find the current working folder and check the custom error handler
	/// </summary>
	private void Start ()
	{
		// Set the working directory to the location of the exe
		DirectoryInfo di = new DirectoryInfo (Application.dataPath);
		// Makes the relative paths used below (PatchDirName, the launcher exe name) resolve next
		// to the executable.
		Directory.SetCurrentDirectory (di.Parent.FullName);

		// Initialize
		launcherPatchUrl = GASCommandLine.GetOption (LauncherUrlParameter, launcherPatchUrl);
		// The current field value is passed as the second argument, so the inspector setting stays
		// in place when the option is absent.
		gamePatchUrl = GASCommandLine.GetOption (GameUrlParameter, gamePatchUrl);
		UnityEngine.Debug.Log ("Launcher Version: " + launcherVersion);
		UnityEngine.Debug.Log ("Using launcher patch URL: " + launcherPatchUrl);
		UnityEngine.Debug.Log ("Using game patch URL: " + gamePatchUrl);
		// Cleanup runs before any state change so that a pending launcher swap can set CAN_RESTART
		// first.
		Cleanup ();
		// Cleanup may have swapped in a new launcher and asked for the restart.
		if (!wasLauncherUpdate)
			ChangeToState(QRLaunchieStates.INITIALIZING);
	}
	
	/// <summary>
	/// This function first removes unused files in the game folder (like __patch/ and like Launcher.old)
	/// </summary>
	private void Cleanup() {
		// With no "_" in the data folder name no launcher exe can be derived, and the whole
		// cleanup is skipped.
		string launcherExe = GetLauncherExe ();
		if (launcherExe != null) {
			// Hot fix: If there is an update for the Launcher, Launcher.exe is running, so it is not possible to override it
			// Therefore, we rename the current Launcher.exe and place the new launcher in that directory
			// The next start should detect this and hopefully remove the Launcher.old file then ;)
			FileInfo fi = new FileInfo (GetCrippledFilename (launcherExe));
			// The .old file is the launcher renamed by an earlier swap. It can only be deleted
			// now, on a run where it is no longer executing.
			if (fi.Exists) {
				UnityEngine.Debug.Log ("Trying to remove old crippled Launcher.exe");
				try {
					fi.Delete ();
				} catch (Exception ex) {
					OnError (ex);
				}
			}
			DirectoryInfo di = new DirectoryInfo (PatchDirName);
			if (di.Exists) {
				try {
					UnityEngine.Debug.Log ("HOTFIX: Trying to swap Launcher.exe with the one from the patch folder");
					FileInfo f1 = new FileInfo(Path.Combine (di.Name, launcherExe));
					FileInfo f2 = new FileInfo (launcherExe);
					// The swap happens only when both exes exist and the patched one was created
					// later than the running one. Otherwise the leftover patch folder is deleted.
					if(f1.Exists && f2.Exists && f2.CreationTime < f1.CreationTime) {
						CrippleLauncherExe ();
						f1.MoveTo (f2.FullName);
						wasLauncherUpdate = true;
						doStart = true;
						ChangeToState(QRLaunchieStates.CAN_RESTART);
						// Returning here keeps the patch folder and skips INITIALIZING, so Update
						// goes straight to CAN_RESTART with doStart set and restarts into the
						// swapped launcher.
						return;
					} else {
						UnityEngine.Debug.Log ("Trying to remove old patch folder");
						di.Delete (true);
					}
				} catch(Exception ex) {
					OnError (ex);
				}
			}
		}
	}
	
	/// <summary>
	/// Renames Launcher.exe, so that it is possible to create a new one
	/// </summary>
	private void CrippleLauncherExe() {
		// Uses absolute paths built from the folder above the data folder, so the rename does not
		// depend on the current working directory. Errors become the ERROR state instead of
		// propagating.
		string launcherExe = GetLauncherExe ();
		DirectoryInfo di = new DirectoryInfo (Application.dataPath);
		string rootDir = di.Parent.FullName;
		try {
			File.Move (Path.Combine (rootDir, launcherExe), Path.Combine (rootDir, GetCrippledFilename (launcherExe)));
		} catch (Exception ex) {
			OnError (ex);
		}
	}
	
	/// <summary>
	/// removes the file extension of the given filename and appends '.old'
	/// </summary>
	/// <returns>
	/// The crippled filename.
	/// </returns>
	/// <param name='filename'>
	/// Filename.
	/// </param>
	private string GetCrippledFilename(string filename) {
		// Example: "Launcher.exe" becomes "Launcher.old", and a name without a dot such as
		// "Launcher" becomes "Launcher.old".
		int pointPos = filename.LastIndexOf ('.');
		if (pointPos >= 0) {
			string fileWithoutExt = filename.Substring (0, pointPos);
			return fileWithoutExt + ".old";
		} else {
			return filename + ".old";
		}
	}
	
	/// <summary>
	/// This function reads the file gameVersion.txt and extracts the game exe path and the local game version
	/// </summary>
	/// <returns>
	/// true, if it was succefully read
	/// </returns>
	private bool ReadGameInfo ()
	{
		bool success = false;
		// The fields are reset first, so a failed read leaves "unknown" and an empty start file
		// rather than stale values.
		gameVersion = EmptyGameVersion;
		startFile = string.Empty;
		
		string gameVersionFilepath = Application.dataPath + "/../gameVersion.txt";
		if (File.Exists (gameVersionFilepath)) {
			string[] gameVersionLines = File.ReadAllLines (gameVersionFilepath);
			if (gameVersionLines.Length >= 4) {
				// The fourth line of gameVersion.txt is the game executable, and the second line
				// holds the version.
				startFile = gameVersionLines [3];
				int idot = startFile.LastIndexOf ('.');
				string filename = startFile.Substring (0, idot);
				
				string[] strs = gameVersionLines[1].Split ('-');
				if (strs.Length >= 1) {
					// Example: start file "Game.exe" and version line "1.3-45" give the
					// gameVersion "Game-1.3".
					gameVersion = filename + "-" + strs [0];
				}
				success = true;
			}
		}
		
		if (!success) {
			UnityEngine.Debug.LogError ("Game version info could not be read, using unknown version!");
		}
		return success;
	}
	
	/// <summary>
	/// finds the name of Launcher exe in the current folder
	/// </summary>
	/// <returns>
	/// The launcher exe.
	/// </returns>
	private string GetLauncherExe() {
		DirectoryInfo di = new DirectoryInfo (Application.dataPath);
		// Relies on the data folder being named "<exe>_Data". For example, "Launcher_Data" gives
		// "Launcher.exe".
		int underscorePos = di.Name.LastIndexOf ('_');
		if (underscorePos >= 0) {
			return di.Name.Substring (0, underscorePos) + ".exe";
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// Waits for thread end.
	/// </summary>
	private void WaitForThreadEnd() {
		// Wait for previous thread to complete
		while (workerThread != null && workerThread.IsAlive) {
			// Blocks the calling main thread, polling every 100 ms, so that at most one worker job
			// runs at a time.
			UnityEngine.Debug.Log ("Waiting for previous Thread to end...");
			Thread.Sleep (100);
		}
		workerThread = null;
	}
	
	/// <summary>
	/// This function is called when there is any progress in the current sub progress state
	/// </summary>
	/// <param name='progress'>the process progress in percent ([0,100])</param>
	private void OnPartProgress(double progress) {
		lock(lockObj) {
			// The library reports 0–100. The value is scaled to 0–1 and only increases within a
			// state, because Update resets partProgress to 0 when a new job starts.
			partProgress = Mathf.Max((float)progress / 100.0f, partProgress);
		}
	}
	
	/// <summary>
	/// This function is called when the patch is being downloaded
	/// </summary>
	private void DownloadPatchDone() {
		UnityEngine.Debug.Log ("Downloaded a patch");
		// Called from the worker thread by the library, so it only queues the state change for
		// Update.
		ChangeToState (QRLaunchieStates.CAN_EXTRACT);
	}
	
	/// <summary>
	/// This function is called when a patch has been extracted
	/// </summary>
	private void ExtractDone() {
		UnityEngine.Debug.Log ("Decompression complete");
		ChangeToState (QRLaunchieStates.CAN_FINISH);
	}
	
	/// <summary>
	/// Forward any exception in the workerThread to the main thread
	/// </summary>
	/// <param name='ex'>
	/// Ex.
	/// </param>
	private void OnError(Exception ex) {
		// May run on the worker thread. Update logs and clears errorException on the main thread.
		errorException = ex;
		errorMessage = ex.Message;
		ChangeToState(QRLaunchieStates.ERROR);
	}

    /// <summary>
    /// A failed launcher check does not stop the run. The error text is kept, but the flow
    /// continues with the game check.
    /// </summary>
    private void OnSelfcheckError(Exception ex)
    {
        errorException = ex;
        errorMessage = ex.Message;
        // Here the launcher would not start anyway... So ignore any error and switch to game check.
        ChangeToState(QRLaunchieStates.CHECKING_GAME);
    }

    /// <summary>
    /// Check if the launcher is outdated
    /// </summary>
    private void CheckLauncherVersion()
    {
        UnityEngine.Debug.Log("About to Check Launcher");
        // The launcher is checked against its own patch URL and version. A check result of 1 means
        // a newer version is available.
        _l = new Launchie.Launchie(launcherPatchUrl, launcherVersion);
        _l.setOnError(new OnError(OnSelfcheckError));
        int checkState = _l.ForceCheck();
        if (checkState == 1)
        { // Need Patch
            UnityEngine.Debug.Log("Launcher needs Patch to " + _l.getAvailableVersion());
            wasLauncherUpdate = true;
            updatePath.Clear();
            // A launcher update is always a single step, so the path holds just the target
            // version.
            updatePath.Add(_l.getAvailableVersion());
            SizeTester test = new SizeTester(launcherPatchUrl, launcherVersion, _l.getAvailableVersion());
            test.updatePathDict = patchSizes;
            test.TestSize();
            // LAUNCHER_OUTDATED waits for StartPatchDownload. It does not start downloading by
            // itself.
            ChangeToState(QRLaunchieStates.LAUNCHER_OUTDATED);
        }
        else
        {
            ChangeToState(QRLaunchieStates.CHECKING_GAME);
        }
    }

	/// <summary>
	/// Check if there is a new game server build available or if the game is in a unsupported version
	/// </summary>
	private void CheckGameVersion() {
		UnityEngine.Debug.Log ("About to Check Game");
		_l = new Launchie.Launchie(gamePatchUrl, gameVersion);
		_l.setOnError(new OnError(OnError));
		// The result is treated as 1 for a patch available, 0 for up to date, and anything else as
		// a connection error.
		int checkState = _l.ForceCheck ();
		UnityEngine.Debug.Log ("CurrentVersion: " + gameVersion + ", CheckState: " + checkState + ", NewVersion: " + _l.getAvailableVersion());
		if (checkState == 1) { // Need Patch
			// forceClear is false, so an update path that already contains the offered version is
			// kept, along with its progress baseline.
			RebuildUpdatePath(gameVersion, false);
			UnityEngine.Debug.Log("Game needs Patch to " + _l.getAvailableVersion());
			ChangeToState (QRLaunchieStates.GAME_OUTDATED);
		}
		else if (checkState == 0) {
			// Even when no patch is offered, the chain a fresh install would follow is computed.
			// If its final version doesn't end with this game's version number, the installed
			// version is treated as unsupported and downloaded from scratch.
			_l = new Launchie.Launchie(gamePatchUrl, EmptyGameVersion);
			_l.setOnError(new OnError(OnError));
			_l.ForceCheck();
			// This replaces updatePath with the chain from "unknown", so a GAME_OUTDATED from this
			// branch patches along that chain.
			RebuildUpdatePath(EmptyGameVersion, true);
			string newestVersionForEmpty = EmptyGameVersion;
			if(updatePath.Count > 0)
				newestVersionForEmpty = updatePath[updatePath.Count-1];
			string versionNum = GetVersionNumber(gameVersion);
			UnityEngine.Debug.Log("No new Patch for this version ("+versionNum+"), latest version for "+EmptyGameVersion+": "+newestVersionForEmpty);
			if(!string.IsNullOrEmpty(newestVersionForEmpty) && !newestVersionForEmpty.EndsWith(versionNum)) {
				UnityEngine.Debug.Log("Game version is not supported, downloading from scratch to "+newestVersionForEmpty);
				ChangeToState(QRLaunchieStates.GAME_OUTDATED);
			} else {
				UnityEngine.Debug.Log("Everything up to date");
				ChangeToState(QRLaunchieStates.CAN_LAUNCH_GAME);
			}
		}
		else {
			UnityEngine.Debug.LogError("Unexpected Checkstate: "+checkState);
			// Sets the message directly because no exception exists for this case.
			errorMessage = "Connection error. Cannot read from server.";
			ChangeToState(QRLaunchieStates.ERROR);
		}
	}
	
	/// <summary>
	/// Extract the version number out of a game version identifier (1.3-123 => returns 123, 1.3-p2-123 => returns 123 as well)
	/// </summary>
	/// <param name='versionIdentifier'></param>
	/// <returns>the version number</returns>
	private string GetVersionNumber(string versionIdentifier) {
		// Returns the text after the last hyphen. When that hyphen starts a "-p", two more
		// characters are skipped. With no hyphen at all, the whole string is returned.
		if (string.IsNullOrEmpty (versionIdentifier)) return string.Empty;
		int hyphenPos = versionIdentifier.LastIndexOf ('-');
		if (hyphenPos >= 0 && versionIdentifier.LastIndexOf ("-p") == hyphenPos)
			hyphenPos += 2;
		return versionIdentifier.Substring (hyphenPos + 1);
	}
	
	/// <summary>
	/// Extract the full version number out of a game version identifier (1.3-123 => returns 123, 1.3-p2-123 => returns p2-123)
	/// </summary>
	/// <param name='versionIdentifier'></param>
	/// <returns>the full version number</returns>
	public static string GetFullVersionNumber(string versionIdentifier) {
		if (string.IsNullOrEmpty (versionIdentifier)) return string.Empty;
		// No "-p" handling here, so a string without a hyphen is returned whole.
		int hyphenPos = versionIdentifier.LastIndexOf ('-');
		return versionIdentifier.Substring (hyphenPos + 1);
	}
	/// <summary>
	/// Rebuilds the update path. This can be used in the not-supported case. When a game version is not supported, 
	/// it will attempt to apply some fixes which dramatically increase the amount of files which need to be patchen to the latest version
	/// (all updates from isn't possible)
	/// </summary>
	/// <param name='baseVersion'>the start version</param>
	private void RebuildUpdatePath(string baseVersion, bool forceClear) {
		string tempGameVersion = baseVersion;
		// The path is rebuilt only when the version on offer is not in it yet, or when forced.
		// Otherwise the existing path and the latestVersion from the earlier walk stay in place.
		if (!updatePath.Contains (_l.getAvailableVersion ()) || forceClear) {
			oldTotal = 0;
			updatePath.Clear ();
			int c = 1;
			// Walks the chain one version at a time, checking again from each newly offered
			// version until no further patch exists. The size of every step is recorded on the
			// way.
			while (c == 1) {
				Launchie.Launchie l2 = new Launchie.Launchie(gamePatchUrl, tempGameVersion);
				c = l2.ForceCheck();
				if(c == 1) {
					SizeTester test = new SizeTester(gamePatchUrl, tempGameVersion, l2.getAvailableVersion());
					test.updatePathDict = patchSizes;
					test.TestSize();
					tempGameVersion = l2.getAvailableVersion();
					if (!updatePath.Contains(tempGameVersion)) {
						UnityEngine.Debug.Log("UpdatePath: Adding "+ tempGameVersion);
						updatePath.Add(tempGameVersion);
					}
				}
			}
			// The last version reached, or baseVersion itself when no patch was found.
			latestVersion = tempGameVersion;
		}
		UnityEngine.Debug.Log ("UpdatePath: Latest Version is " + latestVersion);
		if (updatePath.Count > 0) {
			// Progress already done equals the index of the offered version over the path length.
			// Example: path [A, B] with B on offer gives 1 / 2 = 0.5.
			totalProgress = updatePath.FindIndex (delegate(string v) {
				return v == _l.getAvailableVersion ();
			}) * 1.0f / updatePath.Count;
		} else {
			totalProgress = 0;
		}
	}
	
	/// <summary>
	/// Downloads the patch
	/// </summary>
	private void DownloadPatch() {
		UnityEngine.Debug.Log ("Starting Download of version " + _l.getAvailableVersion());
		lock(lockObj) {
			// The callbacks are replaced under the lock, so a progress report cannot interleave
			// with the switch to the download handlers.
			_l.setOnProgress(new OnProgress(OnPartProgress));
			_l.setOnDone(new OnDone(DownloadPatchDone));
		}
		_l.Download();
	}
	
	/// <summary>
	/// Extracts the patch
	/// </summary>
	private void ExtractPatch() {
		// Delay before starting decompression
		Thread.Sleep(500);

		// First check for sufficient permissions to write files in the current directory
		DirectoryInfo di = new DirectoryInfo (PatchDirName);
		// The check only logs. Extraction runs whether or not the folder exists.
		if (di.Exists) {
			UnityEngine.Debug.Log ("Patch folder exists. We had permission to write to this directory");
		} else {
			UnityEngine.Debug.LogError ("Patch folder does not exist. We can't write into this directory");
		}
		
		// Then Start decompression
		UnityEngine.Debug.Log ("Starting Decompression");
		lock (lockObj) {
			_l.setOnProgress(new OnProgress(OnPartProgress));
			_l.setOnDone(new OnDone(ExtractDone));
		}
		// ExtractDone is expected to run inside Extract, so the following warnings log the state
		// reached at return.
		_l.Extract();
		UnityEngine.Debug.LogWarning ("Controller has returned from Extract method. 'ExtractDone' should have been called before this point.");
		UnityEngine.Debug.LogWarning ("Launchie state is " + State + ", wanted state is " + pendingState);
	}
	
	/// <summary>
	/// Finish patching the game
	/// </summary>
	private void FinishPatch() {
		Thread.Sleep(500);
		UnityEngine.Debug.Log ("Starting Finishing");
		
		// We first have to cripple the Launcher.exe (in case of a launcher update)
		if (wasLauncherUpdate) {
			// The exe is renamed only when the patch actually contains a new launcher, so Finish
			// can write the new exe into place.
			FileInfo fi = new FileInfo (Path.Combine (PatchDirName, GetLauncherExe ()));
			if (fi.Exists) {
				try {
					CrippleLauncherExe();
				} catch (Exception ex) {
					OnError (ex);
				}
			}
		}
		
		// Then actually start patching
		_l.Finish ();
		UnityEngine.Debug.Log ("Finished Patching");
		// A launcher patch ends in a restart. A game patch goes back to INITIALIZING, which
		// rereads the version and checks for the next patch in the chain.
		if (wasLauncherUpdate)
			ChangeToState (QRLaunchieStates.CAN_RESTART);
		else
			ChangeToState (QRLaunchieStates.INITIALIZING);
	}
	
	/// <summary>
	/// Locks the objects to avoid clashes between the main thread and the worker thread. This functino should be called when there was a change in state
	/// </summary>
	/// <param name='newState'>the new state.</param>
	private void ChangeToState(QRLaunchieStates newState) {
        // Avoid any data clash by copying the new state to a extra variable,
        // and only setting the state at the beginning of Update.
        // Then, lock the object at all access to the atomic 'pendingState'
        // and 'setNewState'
        lock (lockObj) {
            // since these are functions are only called by the worker thread or in Start(), this should be safe
            pendingState = newState;
            // Only the latest call before the next Update counts. An earlier pending state that
            // was never applied is overwritten.
            setNewState = true;
        }
	}
	
	/// <summary>
	/// Public entry point for the UI. It is ignored unless an update is waiting.
	/// </summary>
	public void StartPatchDownload() {
		if(launchieState == QRLaunchieStates.LAUNCHER_OUTDATED || launchieState == QRLaunchieStates.GAME_OUTDATED) {
			didStartPatching = true;
			ChangeToState(QRLaunchieStates.DOWNLOADING);
			
			// Runs on the main thread, so it may block until the previous check thread has ended.
			WaitForThreadEnd();
			workerThread = new Thread(DownloadPatch);
			workerThread.Start();
		}
	}
	
	/// <summary>
	/// Only sets a flag. Update quits the application on its next run, and OnApplicationQuit starts
	/// the chosen file.
	/// </summary>
	public void ExitWithStart() {
		if(launchieState == QRLaunchieStates.CAN_LAUNCH_GAME || launchieState == QRLaunchieStates.CAN_RESTART) {
			doStart = true;
		}
	}
	
	/// <summary>
	/// Process any state change within the main thread
	/// </summary>
	private void Update ()
	{
		// Each state is handled once. Handlers that call ChangeToState queue the following state
		// for the next frame, so INITIALIZING → CHECKING_LAUNCHER takes two frames.
		if(setNewState) {
			setNewState = false;
			UnityEngine.Debug.Log("Switching to state: " + pendingState);
			switch(pendingState) {
				case QRLaunchieStates.INITIALIZING:
					// Launcher updates are fully handled by a restart, so a fresh round always
					// starts as a game round.
					wasLauncherUpdate = false;
					partProgress = 0;
					totalProgress = 0;
					releaseNotes = string.Empty;
					ReadGameInfo();
					ChangeToState(QRLaunchieStates.CHECKING_LAUNCHER);
					break;
				case QRLaunchieStates.CHECKING_LAUNCHER:
					partProgress = 0;
					WaitForThreadEnd();
					workerThread = new Thread(CheckLauncherVersion);
					workerThread.Start();
					break;
				case QRLaunchieStates.CHECKING_GAME:
					partProgress = 0;
					WaitForThreadEnd();
					workerThread = new Thread(CheckGameVersion);
					workerThread.Start();
					break;
				case QRLaunchieStates.LAUNCHER_OUTDATED:
					// Set again here on the main thread. CheckLauncherVersion has already set it
					// on the worker thread.
					wasLauncherUpdate = true;
					break;
				case QRLaunchieStates.GAME_OUTDATED:
					// StartPatchDownload checks launchieState, which is otherwise set after this switch.
					launchieState = pendingState;
					// This is what chains multiple game patches: after the user's first start,
					// every later GAME_OUTDATED begins the next download at once.
					if(didStartPatching)
						StartPatchDownload();
					break;
				case QRLaunchieStates.DOWNLOADING:
					break;
				case QRLaunchieStates.CAN_EXTRACT:
					// EXTRACTING is queued before the thread starts, so the worker's later
					// CAN_FINISH replaces it rather than the other way round.
					ChangeToState(QRLaunchieStates.EXTRACTING);
					partProgress = 0;
					WaitForThreadEnd();
					workerThread = new Thread(ExtractPatch);
					workerThread.Start();
					break;
				case QRLaunchieStates.EXTRACTING:
					break;
				case QRLaunchieStates.CAN_FINISH:
					// Progress is not reset here, so the bar stays at its extraction value while
					// finishing.
					ChangeToState(QRLaunchieStates.FINISHING);
					WaitForThreadEnd();
					workerThread = new Thread(FinishPatch);
					workerThread.Start();
					break;
				case QRLaunchieStates.FINISHING:
					break;
				case QRLaunchieStates.CAN_LAUNCH_GAME:
					// Both progress values are set to 1 so the TotalProgress getter reports a full
					// bar.
					partProgress = 1;
					totalProgress = 1;
					break;
				case QRLaunchieStates.CAN_RESTART:
					partProgress = 1;
					totalProgress = 1;
					break;
				default:
					UnityEngine.Debug.LogError("Unknown State");
					partProgress = 0;
					totalProgress = 0;
					break;
			}
		}
		
		// Runs every frame, including frames without a state change, so State always reflects the
		// last queued state.
		launchieState = pendingState;
		
		if(doStart) {
			// After a launcher update the new launcher exe is started. Otherwise gameVersion.txt
			// is read again so startFile names the game, which may have changed during patching.
			if(wasLauncherUpdate)
				startFile = GetLauncherExe();
			else 
				ReadGameInfo();
			Application.Quit();
		}
		
		// Errors from worker threads are logged on the main thread once, then cleared.
		if (errorException != null) {
			UnityEngine.Debug.LogError("Launchie Error: " + errorException.Message);
			errorException = null;
		}
	}
	
	private void OnApplicationQuit() {
		UnityEngine.Debug.Log ("Quitting");
		// A job that is still running is aborted so that it cannot keep the process alive after
		// quitting.
		if(workerThread != null && workerThread.IsAlive) {
			workerThread.Abort();
		}
		
		// startFile is relative and resolves against the working directory set in Start. An empty
		// start file, for example after a failed version read, starts nothing.
		if(doStart && !string.IsNullOrEmpty(startFile)) {
			FileInfo f = new FileInfo(startFile);
			UnityEngine.Debug.Log("Starting: "+f.FullName);
			
			Process process = new Process ();
			process.StartInfo.FileName = f.FullName;
			process.StartInfo.Arguments = startArgs;
			Thread.Sleep(1000);
			process.Start();
		}
	}
}
}
