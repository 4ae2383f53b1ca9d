/*
 * Stores language text groups as binary blobs on disk, with one subdirectory per language under a
 * root folder and one .lvb file per group. The constructor can create the root, then scans it so
 * the in-memory map knows every language and group name, with null meaning the bytes have not been
 * read yet. GetGroup reads a group's file on first request through FetchGroup and ImportFile, then
 * keeps the bytes. AddGroup stores the bytes and writes them to disk at once through ExportFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace GAS.GameIndependent.Shared.Lang
{
    public class FileLvBinaryArchive : LvBinaryArchive
    {
        public const string Extension = "lvb";

        string dir;
        /// <summary>
        /// Also decides whether ExportFile may create a missing language subdirectory.
        /// </summary>
        bool create;

        //lang then group
        Dictionary<string, Dictionary<string, byte[]>> archive = new Dictionary<string, Dictionary<string, byte[]>>();

        public FileLvBinaryArchive(string dir, bool create = false)
        {
            this.create = create;
            this.dir = dir;

            if (!Directory.Exists(dir) && create)
                Directory.CreateDirectory(dir);

            if (!Directory.Exists(dir))
                throw new IOException("Direcory " + dir + "doesn't exists and couldn't get created");

            FetchStructure();
        }

        public string Dir { get { return dir; } }

        void FetchStructure()
        {
            foreach (string dir in Directory.GetDirectories(dir))
            {
                string lang = System.IO.Path.GetFileNameWithoutExtension(dir);
                archive.Add(lang, new Dictionary<string, byte[]>());

                foreach (string file in Directory.GetFiles(System.IO.Path.Combine(this.dir, lang), "*." + Extension))
                {
                    string group = System.IO.Path.GetFileNameWithoutExtension(file);
                    // Null marks a group that is known on disk but not yet loaded; FetchGroup
                    // relies on this.
                    archive[lang].Add(group, null);
                }
            }
        }

        public override IEnumerable<string> GetLangs()
        {
            return archive.Keys;
        }

        public override IEnumerable<string> GetGroups(string lang)
        {
            if (archive.ContainsKey(lang))
                return archive[lang].Keys;
            else
                return new List<string>();
        }

        /// <summary>
        /// Returns null for an unknown language or group; otherwise the file is read on the first
        /// call only.
        /// </summary>
        public override byte[] GetGroup(string lang, string group)
        {
            if (archive.ContainsKey(lang) && archive[lang].ContainsKey(group))
                return FetchGroup(lang, group);

            return null;
        }

        public override void AddGroup(string lang, string group, byte[] data, bool replace = false)
        {
            // With replace set, an existing group's bytes and file are overwritten.
            if (!replace && archive.ContainsKey(lang) && archive[lang].ContainsKey(group))
                throw new Exception("Group " + lang + "/" + group + " already exists");
            
            if (!archive.ContainsKey(lang))
                archive.Add(lang, new Dictionary<string, byte[]>());

            // Set before ExportFile, which reads the bytes back from this map rather than from a
            // parameter.
            archive[lang][group] = data;

            ExportFile(lang, group);
        }

        //this is just to load from file, if the requested group isn't already loaded
        byte[] FetchGroup(string lang, string group)
        {
            if (archive[lang][group] == null)
                ImportFile(lang, group);

            return archive[lang][group];
        }

        void ImportFile(string lang, string group)
        {
            string filename = System.IO.Path.Combine(System.IO.Path.Combine(dir, lang), group + "." + Extension);

            using FileStream fs = new FileStream(filename, FileMode.Open);
            int lenin = (int)fs.Length;
            byte[] data = new byte[lenin];

            int lenres = fs.Read(data, 0, (int)fs.Length);
            fs.Close();

            // A single Read call is made, and a short read throws here instead of retrying.
            if (lenres != lenin)
                throw new IOException("Could not read in entire file " + filename);

            archive[lang][group] = data;
        }

        void ExportFile(string lang, string group)
        {
            string dir = System.IO.Path.Combine(this.dir, lang);

            if (!Directory.Exists(dir) && create)
                Directory.CreateDirectory(dir);

            if (!Directory.Exists(dir))
                throw new Exception("Directory " + dir + " doesn't exists");

            string filename = System.IO.Path.Combine(dir, group + "." + Extension);

            using FileStream fs = new FileStream(filename, FileMode.Create);

            byte[] data = archive[lang][group];

            fs.Write(data, 0, data.Length);
            fs.Close();
        }
    }
}
