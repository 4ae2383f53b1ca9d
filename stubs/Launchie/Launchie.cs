// Stand-in for the Launchie patch library (a small working replacement, not its code). A patch
// folder <url>/ holds patches.txt, one patch "<from>_<to>" a line, and <url>/<from>_<to>/patch.zip.
// Download, Extract and Finish work in __patch/ of the current folder, on the caller's thread.
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;

namespace Launchie
{
	public delegate void OnError(Exception ex);
	public delegate void OnProgress(double percent);
	public delegate void OnDone();

	public class Launchie
	{
		const string PatchDir = "__patch";
		static readonly string PatchZip = Path.Combine(PatchDir, "patch.zip");
		static readonly HttpClient http = new HttpClient();

		readonly string url;
		readonly string version;
		string availableVersion;
		OnError onError;
		OnProgress onProgress;
		OnDone onDone;

		public Launchie(string url, string version)
		{
			this.url = url.TrimEnd('/');
			this.version = version;
			availableVersion = version;
		}

		public void setOnError(OnError callback) { onError = callback; }
		public void setOnProgress(OnProgress callback) { onProgress = callback; }
		public void setOnDone(OnDone callback) { onDone = callback; }

		public string getAvailableVersion()
		{
			return availableVersion;
		}

		/// <summary>
		/// 1 when the index has a patch from this version (the last such line gives the available
		/// version), 0 when it has none, -1 when the index can't be read.
		/// </summary>
		public int ForceCheck()
		{
			try
			{
				int found = 0;
				availableVersion = version;
				string index = http.GetStringAsync(url + "/patches.txt").GetAwaiter().GetResult();
				foreach (string line in index.Split('\n'))
				{
					if (line.Trim().StartsWith(version + "_"))
					{
						availableVersion = line.Trim().Substring(version.Length + 1);
						found = 1;
					}
				}
				return found;
			}
			catch (Exception ex)
			{
				Fail(ex);
				return -1;
			}
		}

		public void Download()
		{
			try
			{
				Directory.CreateDirectory(PatchDir);
				string patchUrl = url + "/" + version + "_" + availableVersion + "/patch.zip";
				using (HttpResponseMessage response = http.GetAsync(patchUrl, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
				{
					response.EnsureSuccessStatusCode();
					long total = response.Content.Headers.ContentLength ?? -1;
					using (Stream input = response.Content.ReadAsStream())
					using (FileStream output = File.Create(PatchZip))
					{
						byte[] buffer = new byte[81920];
						long done = 0;
						int n;
						Progress(0);
						while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
						{
							output.Write(buffer, 0, n);
							done += n;
							if (total > 0)
								Progress(100.0 * done / total);
						}
					}
				}
				Progress(100);
			}
			catch (Exception ex)
			{
				Fail(ex);
				return;
			}
			Done();
		}

		public void Extract()
		{
			try
			{
				using (ZipArchive archive = ZipFile.OpenRead(PatchZip))
				{
					int n = 0;
					foreach (ZipArchiveEntry entry in archive.Entries)
					{
						string target = Path.Combine(PatchDir, entry.FullName);
						if (entry.FullName.EndsWith("/"))
							Directory.CreateDirectory(target);
						else
						{
							Directory.CreateDirectory(Path.GetDirectoryName(target));
							entry.ExtractToFile(target, true);
						}
						Progress(100.0 * ++n / archive.Entries.Count);
					}
				}
				File.Delete(PatchZip);
			}
			catch (Exception ex)
			{
				Fail(ex);
				return;
			}
			Done();
		}

		/// <summary>Moves everything in __patch/ into the current folder and removes __patch/.</summary>
		public void Finish()
		{
			try
			{
				string root = Path.GetFullPath(PatchDir);
				foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
				{
					string target = Path.GetRelativePath(root, file);
					string folder = Path.GetDirectoryName(target);
					if (folder.Length > 0)
						Directory.CreateDirectory(folder);
					File.Move(file, target, true);
				}
				Directory.Delete(root, true);
			}
			catch (Exception ex)
			{
				Fail(ex);
			}
		}

		void Progress(double percent) { if (onProgress != null) onProgress(percent); }
		void Done() { if (onDone != null) onDone(); }
		void Fail(Exception ex) { if (onError != null) onError(ex); }
	}
}
