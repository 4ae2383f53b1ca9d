#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GAS.GameIndependent.Shared.Serialisation;
using GAS.UnityEditor.Lang;

#endregion

namespace GAS.GameIndependent.Shared.Lang
{

	/// <summary>
	/// A localised text entry: a format string with "{0}", "{1}"… placeholders and a variable name
	/// for each slot. The static part holds every loaded entry, indexed per language by ID and by
	/// name, and per group and language by ID.
	/// </summary>
	public class Lv
	{

		// mutable general options
		public static bool ThrowSetValueException = false;
		public static bool ThrowIOException = true;
		/// <summary>
		/// Keys are upper-cased when entries are built, when looked up by name and when globals are
		/// set, so changing this after loading leaves stored keys and lookups out of step.
		/// </summary>
		public static bool ImportAllKeysToUpper = true; // means you can use keys with different capitalisation
		public static bool IgnoreDuplicateID = false; // ignore if a language contains the same ID multiple times

		#region Serialisation constants

		public const byte cTerminator = (byte)'T';
		public const byte cTyFloat = (byte)'F';
		public const byte cTyLong = (byte)'L'; // signed 64-bit integer
		public const byte cTyInt = (byte)'I';
		public const byte cTyShort = (byte)'S';
		public const byte cTyLv = (byte)'V';
		public const byte cTyString = (byte)'X';
		public const byte cTyNull = (byte)'0';

		#endregion

		#region Static data


		private static Dictionary<string, object> globals = new Dictionary<string, object>();
		public static string ArchiveDirectory = "./Assets/LangFiles";

		#endregion

		#region Private fields

		private static string currentLang = string.Empty;

		#endregion

		#region Instance members

		private int id;
		private string name;
		private string lang;
		private string group;
		private string format;
		private bool varargs;
		private string[] vars;
		private List<object> vals;


		protected Lv()
		{
			throw new Exception("never use the parameterless constructor of Lv");
		}

		/// <summary>
		/// The vars array is copied, so the caller's array is never shared. Every slot in vals
		/// starts as null, meaning "not set".
		/// </summary>
		private Lv(int id, string name, string lang, string group, string format, string[] vars)
		{
			this.id = id;
			this.name = ImportAllKeysToUpper ? name.ToUpper() : name;
			this.lang = lang;
			this.group = group;
			this.format = format;
			if (vars == null)
				this.vars = new string[0];
			else
			{
				this.vars = new string[vars.Length];
				if (this.vars.Length > 0)
				{
					Array.Copy(vars, this.vars, vars.Length);
					// A first variable of "VAR_*" switches the entry to varargs mode: any number
					// of values, joined in order without using the format.
					varargs = vars[0].Equals("VAR_*");
				    if (ImportAllKeysToUpper)
				    {
				        for (int i = 0; i < vars.Length; i++)
				        {
				            this.vars[i] = this.vars[i].ToUpper();
				        }
				    }
				}
			}
			this.vals = new List<object>(this.vars.Length);
			for (int i = 0; i < this.vars.Length; i++)
				this.vals.Add(null);
		}

		private Lv(byte[] bytes, int start, string lang, string group)
		{
		    int p = start;
			this.lang = lang;
			this.group = group;

			// Record layout: a 4-byte ID, then a string list of at least two entries (name,
			// format), and any variable names after those.
			id = BitConverter.ToInt32(bytes, start);
			p += 4;

			string[] data = ArrayConverter.StringFromBytesTiny(bytes, p);
			if (data.Length < 2)
				throw new Exception("Binary lv record is invalid");
		    name = ImportAllKeysToUpper ? data[0].ToUpper() : data[0];
		    format = data[1];
			if (data.Length <= 2)
				vars = new string[0];
			else
            {
                vars = new string[data.Length - 2];
                Array.Copy(data, 2, vars, 0, vars.Length);
                varargs = vars[0].Equals("VAR_*");
                if (ImportAllKeysToUpper)
                {
                    for (int i = 0; i < vars.Length; i++)
                    {
                        vars[i] = vars[i].ToUpper();
                    }
                }
            }

            vals = new List<object>(vars.Length);
			for (int i = 0; i < vars.Length; i++)
				vals.Add(null);

		}

		/// <summary>
		/// Gets the lv's ID
		/// </summary>
		public int ID
		{
			get { return id; }
		}

		/// <summary>
		/// Gets the lv's Name.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Gets this lv's language.
		/// </summary>
		public string Lang
		{
			get { return lang; }
		}

		/// <summary>
		/// Gets this lv's group.
		/// </summary>
		public string Group
		{
			get { return group; }
		}

		/// <summary>
		/// Gets this lv's format.
		/// </summary>
		public string Format
		{
			get { return format; }
		}

		/// <summary>
		/// Returns true if this lv takes a variable amount of vars
		/// </summary>
		public bool VarArgs
		{
			get { return varargs; }
		}

		/// <summary>
		/// Gets all variables correspoding to this lv.
		/// </summary>
		public List<string> Vars
		{
			get
			{
				return new List<string>(vars);
			}
		}

		/// <summary>
		/// Gets the number of variables corresponding to this lv.
		/// </summary>
		public int VarCount
		{
			get { return vars.Length; }
		}

		/// <summary>
		/// Clones this Lv, with or without all values set. If not set, they will default to the variable names themselves
		/// returns the clone
		/// </summary>
		/// <param name="withVals">With values carried over?</param>
		/// <returns>The clone</returns>
		public Lv Clone(bool withVals)
		{
			// Reusing the constructor upper-cases the names again and gives the clone its own vals
			// list, so filling in a clone never changes the stored entry.
			Lv lv = new Lv(id, name, lang, group, format, vars);
			if (withVals)
				lv.vals = new List<object>(vals);
			return lv;
		}

		/// <summary>
		/// Clone this Lv, without values.
		/// </summary>
		/// <returns>The clone</returns>
		public Lv Clone()
		{
			return Clone(false);
		}
		/// <summary>
		/// Set a value for a subtitution.
		/// </summary>
		/// <param name="index">The index of the value.</param>
		/// <param name="val">The value to set.</param>
		/// <returns>This Lv, now populated with the value</returns>
		public Lv SetValue(int index, object val)
		{
			if (varargs)
			{
				// In varargs mode the list grows with null slots up to the index, so setting index
				// 3 on an empty list leaves slots 0–2 null. A negative index is not checked here.
				for (int i = vals.Count; i <= index; i++)
					vals.Add(null);
				vals[index] = val;
				return this;
			}
			// Out-of-range indices are silently ignored unless ThrowSetValueException is set.
			if (index < 0 || index >= vars.Length)
			{
				if (ThrowSetValueException)
					throw new ArgumentException("index is out of range");
				return this;
			}
 			vals[index] = val;
			return this;
		}

		/// <summary>
		/// Set multiple values (positional) for a subtitution.
		/// </summary>
		/// <param name="args">The values to apply for an equal amount of variables</param>
		/// <returns>This Lv, filled with the values (all that were given)</returns>
		public Lv SetValues(params object[] args)
		{
			if (varargs)
			{
				// In varargs mode this replaces every earlier value. Otherwise only the first
				// min(args, vars) slots are written and the rest stay as they were.
				vals.Clear();
				vals.AddRange(args);
				return this;
			}
			int n = Math.Min(args.Length, vars.Length);
			if (n <= 0)
				return this;
			for (int i = 0; i < n; i++)
				vals[i] = args[i];
			return this;
		}

		private string VarArgString()
		{
			StringBuilder res = new StringBuilder();
			for (int i = 0; i < vals.Count; i++)
			{
				if (vals[i] != null)
					res.Append(vals[i].ToString());
			}
			return res.ToString();
		}

		/// <summary>
		/// Converts this Lv to a string
		/// </summary>
		/// <returns>string</returns>
		public override string ToString()
		{
			// This fills in vals, so the first call fixes the globals and nested entries it uses.
			// Later changes to a global do not reach an entry that has already been printed.
			if (varargs)
				return VarArgString();
			int n = Math.Min(vals.Count, vars.Length);
			for (int i = 0; i < n; i++)
			{
				// A value set on the entry beats a global. A global beats a nested lookup for a
				// variable starting with "LV_".
				if (globals.ContainsKey(vars[i]) && vals[i] == null)
					vals[i] = globals[vars[i]];
                else if (vars[i].StartsWith("LV_") && vals[i] == null)
                    vals[i] = Get(vars[i]);
			}

			for (int i = 0; i < vals.Count; i++)
				if (vals[i] == null)
					vals[i] = vars[i]; // null -> use variable itself

			string ret = format;
			for (int i = 0; i < vals.Count; i++)
				ret = ret.Replace("{" + i + "}", vals[i].ToString());
			return ret;		
		}

		/// <summary>
		/// Deserialises a serialised Lv string
		/// </summary>
		/// <param name="b">The bytes to deserialise</param>
		/// <param name="index">The index within this array to read the lv at.</param>
		/// <returns>The deserialised lv</returns>
		public static Lv Deserialise(byte[] b, ref int index)
		{
			// Layout: 'V', a 4-byte ID, then tagged values up to a 'T' byte. Each tag moves on to
			// the next slot, and '0' leaves that slot unset. An unknown tag byte is skipped.
			if (b[index] != cTyLv)
				throw new Exception("Bytes aren't a serialised lv");
			index++;
			int id = BitConverter.ToInt32(b, index);
			index += 4;
			// An unknown ID still gives back a placeholder entry, so the values after it are read
			// and the index stays in step.
			Lv lv = Get(id);
			int var = 0;
			while (b[index] != cTerminator)
			{
				switch (b[index++])
				{
					case cTyFloat:
						lv.SetValue(var++, BitConverter.ToSingle(b, index));
						index += 4;
						break;
					case cTyLong:
						lv.SetValue(var++, BitConverter.ToInt64(b, index));
						index += 8;
						break;
					case cTyInt:
						lv.SetValue(var++, BitConverter.ToInt32(b, index));
						index += 4;
						break;
					case cTyShort:
						lv.SetValue(var++, BitConverter.ToInt16(b, index));
						index += 2;
						break;
					case cTyLv:
						// Step back onto the 'V' tag because the recursive call checks for it
						// itself.
						index--;
						lv.SetValue(var++, Lv.Deserialise(b, ref index));
						break;
					case cTyString:
						int l = BitConverter.ToUInt16(b, index);
						lv.SetValue(var++, ByteConverter.AsShortString(b, index));
						// A string is a 2-byte length followed by that many bytes, so the index
						// moves on by length + 2.
						index += l + 2;
						break;
					case cTyNull:
						var++;
						break;
				}
			}
			// Skip the terminator so the index points just past this entry, which lets the nested
			// call return to its caller.
			index++;
			return lv;
		}

		/// <summary>
		/// Deserialises a serialised lv string
		/// </summary>
		/// <param name="buffer">The buffer containing the serialised lv</param>
		/// <returns>The unserialised lv</returns>
		public static Lv Deserialise(ByteStream buffer)
		{
			if (buffer.PeekByte() != cTyLv)
				throw new Exception("Bytes aren't a serialised lv");
			buffer.ReadByte();
			int id = buffer.ReadInt32();
			Lv lv = Get(id);
			int var = 0;
			while (buffer.PeekByte() != cTerminator)
			{
				byte type = buffer.ReadByte();
				switch (type)
				{
					case cTyFloat:
						lv.SetValue(var++, buffer.ReadSingle());
						break;
					case cTyLong:
						lv.SetValue(var++, buffer.ReadInt64());
						break;
					case cTyInt:
						lv.SetValue(var++, buffer.ReadInt32());
						break;
					case cTyShort:
						lv.SetValue(var++, buffer.ReadInt16());
						break;
					case cTyLv:
						// The same rewind as in the byte-array version, so the recursive call sees
						// its 'V' tag.
						buffer.Position--;
						lv.SetValue(var++, Deserialise(buffer));
						break;
					case cTyString:
						lv.SetValue(var++, buffer.ReadShortString());
						break;
					case cTyNull:
						var++;
						break;
				}
			}
			buffer.ReadByte();
			return lv;
		}

		#endregion

		#region Retrieval

		/// <summary>
		/// The placeholder prints its name as the text and has the group "???". It is never added
		/// to the store.
		/// </summary>
		private static Lv Unknown(int id, string name, string lang)
		{
			return new Lv(id, name, lang, "???", name, null);
		}

		/// <summary>
		/// Gets the lv associated with an ID
		/// </summary>
		/// <param name="id">The ID to use</param>
		/// <param name="lang">The language to use, if null uses the current language</param>
		/// <returns>The lv associated with the id.</returns>
		public static Lv Get(int id, string lang = null)
		{
			if (lang == null)
				lang = currentLang;
			if (!allById.ContainsKey(lang))
				return Unknown(id,"Lv(id=" + id + ")", lang);
			if (!allById[lang].ContainsKey(id))
				return Unknown(id,"Lv(id=" + id + ")", lang);
			// Every lookup returns a clone, so callers may set values without affecting other
			// users.
			return allById[lang][id].Clone();
		}

		/// <summary>
		/// Gets the lv associated withe name
		/// </summary>
		/// <param name="name">The name to use.</param>
		/// <param name="lang">The language to use, if null uses the current language</param>
		/// <returns>The lv associated with the name.</returns>
		public static Lv Get(string name, string lang = null)
		{
            if (name == null) name = string.Empty;
		    string realname = name;
		    if (ImportAllKeysToUpper)
		    {
                realname = realname.ToUpper();
            }
			if (lang == null)
				lang = currentLang;
			if (!allByName.ContainsKey(lang))
				return Unknown(-1, name, lang);
            if (!allByName[lang].ContainsKey(realname))
				return Unknown(-1, name, lang);
            return allByName[lang][realname].Clone();
		}

		/// <summary>
		/// Sets a global variable for all lvs
		/// </summary>
		/// <param name="name">The variable's name</param>
		/// <param name="val">The value to replace</param>
		public static void SetGlobalVar(string name, object val)
		{
            if (ImportAllKeysToUpper)
            {
                name = name.ToUpper();
            }
            if (globals.ContainsKey(name))
				globals[name] = val;
			else
				globals.Add(name, val);
		}

		/// <summary>
		/// Clear a global variable
		/// </summary>
		/// <param name="name">The variable to remove</param>
		public static void ClearGlobalVar(string name)
		{
			if (ImportAllKeysToUpper)
				name = name.ToUpper();
			if (globals.ContainsKey(name))
				globals.Remove(name);
		}

	    private static Random random = new Random();
		public static Lv GetRandom(string group)
		{
			if (!groups.ContainsKey(group) || !groups[group].ContainsKey(currentLang))
				return new Lv(0, "LV(random)", currentLang, group, "random lv", null);
			int id = random.Next(groups[group][currentLang].Count);
			// The order depends on the dictionary's iteration order. Every call copies all of the
			// group's entries.
			return (new List<Lv>(groups[group][currentLang].Values))[id].Clone();
		}

		#region Language management

		/// <summary>
		/// Gets the current language of the lvs
		/// </summary>
		public static string CurrentLang
		{
			get { return currentLang; }
		}

		/// <summary>
		/// Gets the currently provided languages that can be used with SetCurrentLang
		/// </summary>
		public static List<string> AvailableLangs
		{
			get 
			{ 
				return new List<string>(availableLangs);
			}
		}

		/// <summary>
		/// Sets the current langauge the application should use.
		/// </summary>
		/// <param name="lang">The language to use</param>
		public static void SetCurrentLang(string lang)
		{
			currentLang = lang;
		}

		#endregion

		#endregion

		#region LV Loading/Unloading

		private static LvBinaryArchive archive = null;
		private static List<string> availableLangs = new List<string>();
		private static List<string> importedLangs = new List<string>();

		private static Dictionary<string, Dictionary<int, Lv>> allById = new Dictionary<string, Dictionary<int, Lv>>();
		private static Dictionary<string, Dictionary<string, Lv>> allByName = new Dictionary<string, Dictionary<string, Lv>>();
		public static Dictionary<string, Dictionary<string, Dictionary<int, Lv>>> groups =
			new Dictionary<string, Dictionary<string, Dictionary<int, Lv>>>();

		/// <summary>
		/// The group and language indexes are created first. Duplicate checks run only when not
		/// replacing; replacing overwrites silently in all three indexes.
		/// </summary>
		private static void Add(Lv lv, bool replace = false)
		{
			if (!allById.ContainsKey(lv.lang))
				allById.Add(lv.lang, new Dictionary<int, Lv>());
			if (!allByName.ContainsKey(lv.lang))
				allByName.Add(lv.lang, new Dictionary<string, Lv>());
			if (!groups.ContainsKey(lv.group))
				groups.Add(lv.group, new Dictionary<string, Dictionary<int, Lv>>());
			if (!groups[lv.group].ContainsKey(lv.lang))
				groups[lv.group].Add(lv.lang, new Dictionary<int, Lv>());


		    if (!replace)
		    {
                if (!IgnoreDuplicateID)
                    if (allById[lv.lang].ContainsKey(lv.ID)) 
                        throw new Exception("Duplicate id (" + lv.ID + ") for language " + lv.lang + " found.");
                if (allByName[lv.lang].ContainsKey(lv.Name))
                    throw new Exception("Duplicate name (" + lv.Name + ") for language " + lv.lang + " found.");		        
		    }

			allById[lv.lang][lv.id] = lv;
			allByName[lv.lang][lv.name] = lv;
			groups[lv.group][lv.lang][lv.id] = lv;
		}

		protected static void Add(int id, string name, string lang, string group, string format, string[] vars)
		{
			Add(new Lv(id, name, lang, group, format, vars), false);
		}

		/// <summary>
		/// dontTouchGroups lets ClearGroup remove entries from the ID and name indexes while it is
		/// still looping over the group dictionaries.
		/// </summary>
		private static void Remove(Lv lv, bool dontTouchGroups = false)
		{
			if (allById.ContainsKey(lv.lang))
				if (allById[lv.lang].ContainsKey(lv.id))
				{
					allById[lv.lang].Remove(lv.id);
					if (allById[lv.Lang].Count <= 0)
						allById.Remove(lv.Lang);
				}
			if (allByName.ContainsKey(lv.lang))
				if (allByName[lv.lang].ContainsKey(lv.name))
				{
					allByName[lv.lang].Remove(lv.name);
					if (allByName[lv.Lang].Count <= 0)
						allByName.Remove(lv.Lang);
				}
			if (dontTouchGroups)
				return;
			if (groups.ContainsKey(lv.group))
				if (groups[lv.group].ContainsKey(lv.lang))
					if (groups[lv.group][lv.lang].ContainsKey(lv.id))
					{
						groups[lv.group][lv.lang].Remove(lv.id);
						if (groups[lv.group][lv.lang].Count <= 0)
						{
							groups[lv.group].Remove(lv.lang);
							if (groups[lv.group].Count <= 0)
								groups.Remove(lv.group);
						}
					}
		}

		protected static void Remove(Lv lv)
		{
			Remove(lv, false);
		}

		protected static void ImportFromRecord(byte[] bytes, int start, string lang, string group, bool replace = false)
		{
			Lv lv = new Lv(bytes, start, lang, group);
			Add(lv, replace);
		}

		protected static void ClearLang(string lang)
		{
			if (allById.ContainsKey(lang))
				allById.Remove(lang);
			if (allByName.ContainsKey(lang))
				allByName.Remove(lang);
			// groups is keyed by group name first, so the language is dropped from each group.
			foreach (string group in new List<string>(groups.Keys))
			{
				groups[group].Remove(lang);
				if (groups[group].Count <= 0)
					groups.Remove(group);
			}
			if (importedLangs.Contains(lang))
				importedLangs.Remove(lang);
		}

		protected static void ClearGroup(string group)
		{
			if (!groups.ContainsKey(group))
				return;
			foreach (var l in groups[group])
			{
				foreach (Lv lv in l.Value.Values)
				{
					Remove(lv, true);
				}
			}
			groups[group].Clear();
			groups.Remove(group);
		}

		protected static void ClearGroup(string group, string lang)
		{
			if (lang == null)
			{
				ClearGroup(group);
				return;
			}
			if (!groups.ContainsKey(group) || !groups[group].ContainsKey(lang))
				return;
			foreach (Lv lv in groups[group][lang].Values)
			{
				Remove(lv, true);
			}
			groups[group][lang].Clear();
			groups[group].Remove(lang);
			if (groups[group].Count <= 0)
				groups.Remove(group);
		}

		protected static void ImportGroup(string lang, string group, byte[] data, int start, bool replace = false)
		{
			// Group layout: a 4-byte count, then for each record a 4-byte length followed by the
			// record. A length of 0 or less skips only the length field.
			int n = BitConverter.ToInt32(data, start);
			int p = start + 4;
			for (int i = 0; i < n; i++)
			{
				int q = BitConverter.ToInt32(data, p);
				p += 4;
				if (q > 0)
				{
					ImportFromRecord(data, p, lang, group,replace);
					p += q;
				}
			}
		}

		protected static void ImportLang(string lang)
		{
			if (!availableLangs.Contains(lang))
				throw new InvalidOperationException("Lang " + lang + " doesn't get priveded by the archive");
			if (importedLangs.Contains(lang))
				return;
			List<string> groups = new List<string>(archive.GetGroups(lang));
			foreach (string group in groups)
			{
				try
				{
					byte[] data = archive.GetGroup(lang, group);
					// Imports use replace mode, so an entry loaded again overwrites the old one
					// without a duplicate error.
					ImportGroup(lang, group, data, 0, true);
				}
				catch (IOException ex)
				{
					// When ThrowIOException is off, an unreadable group is skipped and the
					// language still counts as loaded.
					if (ThrowIOException)
						throw ex;
				}
			}
			importedLangs.Add(lang);
		}

		/// <summary>
		/// Initialises from an archive with a specified language.
		/// </summary>
		/// <param name="archivedir">The archive directory.</param>
		/// <param name="lang">The language.</param>
		/// <param name="forgetCurrent">If set to <c>true</c> forget all non-current languages.</param>
		protected static void Init(string archivedir, string lang, bool forgetCurrent = true)
		{
			archive = new FileLvBinaryArchive(archivedir, false);
			availableLangs = new List<string>(archive.GetLangs());
			if (!availableLangs.Contains(lang))
				throw new InvalidOperationException("Lang " + lang + "doesn't get priveded by the archive");
			ImportLang(lang);
			// The previous language is saved before switching so it can be dropped afterwards.
			// This step runs only after the new language has loaded.
			string cached = currentLang;
			SetCurrentLang(lang);
			if (forgetCurrent && !currentLang.Equals(cached))
				Lv.ClearLang(cached);
		}

		protected static void Init(string archivedir)
		{
			archive = new FileLvBinaryArchive(archivedir, false);
			availableLangs = new List<string>(archive.GetLangs());
		}

		#endregion

		public static bool IsLangAvailable(string lang)
		{
			return availableLangs.Contains(lang);
		}
	}

	public abstract class LvBinaryArchive
	{
		public abstract IEnumerable<string> GetLangs();
		public abstract IEnumerable<string> GetGroups(string lang);
		public abstract byte[] GetGroup(string lang, string group);
		public abstract void AddGroup(string lang, string group, byte[] data, bool overwrite = false);

		protected LvBinaryArchive() { }
	}

}
