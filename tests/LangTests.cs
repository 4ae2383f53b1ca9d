/*
 * Checks the Lv text store and its binary files. LoadSample writes an English and a German group
 * to a temporary archive and loads them through Texts; the tests then look texts up, fill
 * variables, drop a language and decode a sent text. The G4 tests write groups and archives and
 * read them back. Lv's texts are static, so each test that needs them reloads the sample first.
 */
using System;
using System.IO;
using System.Linq;
using GAS.GameIndependent.Shared.Lang;
using GAS.GameIndependent.Shared.Serialisation;
using GAS.UnityEditor.Lang;
using Xunit;

public class LangTests
{
	/// <summary>Reaches Lv's protected loading members, as LvSetup does.</summary>
	class Texts : Lv
	{
		Texts() { }

		public static void Load(string dir)
		{
			// Both languages are cleared first, so each load starts empty whatever an earlier test
			// left; English comes in through Init and German is added after it.
			ClearLang("en");
			ClearLang("de");
			Init(dir, "en", false);
			ImportLang("de");
		}

		public static void Drop(string lang) { ClearLang(lang); }
		public static void AddText(int id, string name) { Add(id, name, "en", "extra", name, null); }
	}

	/// <summary>
	/// The language file layout: a four-byte ID, then the tiny string array of name, text and
	/// variables.
	/// </summary>
	static byte[] Record(int id, params string[] strings)
	{
		return BitConverter.GetBytes(id).Concat(ArrayConverter.GetBytesTiny(strings)).ToArray();
	}

	static LvBinaryGroup Group(params byte[][] records)
	{
		LvBinaryGroup group = new LvBinaryGroup();
		foreach (byte[] record in records)
			group.AddRecord(record);
		return group;
	}

	static string TempDir()
	{
		return Directory.CreateTempSubdirectory("lv").FullName;
	}

	/// <summary>An archive written the way the language files are, loaded in English.</summary>
	static void LoadSample()
	{
		string dir = TempDir();
		FileLvBinaryArchive archive = new FileLvBinaryArchive(dir, true);
		// Record 1 is stored in lower case yet is found as LV_HELLO and filled through Var_Name,
		// so names match whatever their case; record 2 nests LV_HELLO, record 3 takes any number
		// of values and record 4 serves the decoding test.
		archive.AddGroup("en", "texts", Group(
			Record(1, "lv_hello", "Hello {0}, you have {1} points", "var_name", "VAR_POINTS"),
			Record(2, "LV_GREETING", "{0}!", "LV_HELLO"),
			Record(3, "LV_LIST", "", "VAR_*"),
			Record(4, "LV_SENT", "{0} {1} {2} {3}", "VAR_A", "VAR_B", "VAR_C", "VAR_D"),
			Record(5, "LV_ITEM", "a sword")).GetData());
		archive.AddGroup("de", "texts", Group(Record(1, "LV_HELLO", "Hallo {0}", "VAR_NAME")).GetData());
		Texts.Load(dir);
	}

	// G3
	[Fact]
	public void TextsAreLookedUpAndFilled()
	{
		LoadSample();
		// SetValue fills by index and SetValues from index 0 on; a missing name comes back as
		// itself and a missing ID as Lv(id=99).
		Assert.Equal("Hello Ann, you have 5 points", Lv.Get("LV_HELLO").SetValue(0, "Ann").SetValue(1, 5).ToString());
		Assert.Equal("Hello Bob, you have 7 points", Lv.Get(1).SetValues("Bob", 7).ToString());
		Assert.Equal("Hallo Cy", Lv.Get("lv_hello", "de").SetValues("Cy").ToString());
		Assert.Equal("LV_MISSING", Lv.Get("LV_MISSING").ToString());
		Assert.Equal("Lv(id=99)", Lv.Get(99).ToString());
	}

	[Fact]
	public void GlobalsNestedTextsAndVarargsFillTexts()
	{
		LoadSample();
		Lv.SetGlobalVar("Var_Name", "Ann");
		// LV_HELLO fills LV_GREETING's {0} with the global VAR_NAME, while VAR_POINTS, set
		// nowhere, shows as its name.
		Assert.Equal("Hello Ann, you have VAR_POINTS points!", Lv.Get("LV_GREETING").ToString());
		// A value set on the text wins over the global one: Bo, not Ann.
		Assert.Equal("Hello Bo, you have 1 points", Lv.Get("LV_HELLO").SetValues("Bo", 1).ToString());
		Lv.ClearGlobalVar("Var_Name");
		Assert.Equal("Hello VAR_NAME, you have VAR_POINTS points", Lv.Get("LV_HELLO").ToString());

		// VAR_* joins all values with nothing between; in the next line slots 1 and 2 are never
		// set and add nothing.
		Assert.Equal("a1b", Lv.Get("LV_LIST").SetValues("a", 1, "b").ToString());
		Assert.Equal("xz", Lv.Get("LV_LIST").SetValue(0, "x").SetValue(3, "z").ToString());
	}

	[Fact]
	public void ClearLangDropsTheLanguageEverywhere()
	{
		LoadSample();
		Assert.Equal("texts", Lv.GetRandom("texts").Group);
		Texts.Drop("en");
		Assert.Equal("random lv", Lv.GetRandom("texts").ToString());
		Assert.Equal("LV_HELLO", Lv.Get("LV_HELLO").ToString());
	}

	[Fact]
	public void DuplicateNameIsRefused()
	{
		LoadSample();
		// lv_item differs from LV_ITEM only in case and still counts as taken.
		Assert.Throws<Exception>(() => Texts.AddText(50, "lv_item"));
	}

	// G4
	[Fact]
	public void GroupIsWrittenToArchiveAndReadBack()
	{
		string dir = TempDir();
		LvBinaryGroup group = Group(Record(1, "LV_A", "a"), Record(2, "LV_B", "b"));
		group.SaveAs(Path.Combine(dir, "saved.lvb"));
		Assert.Equal(group.GetData(), File.ReadAllBytes(Path.Combine(dir, "saved.lvb")));

		new FileLvBinaryArchive(dir, true).AddGroup("en", "menu", group.GetData());
		FileLvBinaryArchive reread = new FileLvBinaryArchive(dir);
		Assert.Equal(new[] { "en" }, reread.GetLangs());
		Assert.Equal(new[] { "menu" }, reread.GetGroups("en"));
		Assert.Equal(group.GetData(), reread.GetGroup("en", "menu"));
	}

	[Fact]
	public void ExistingGroupIsExtended()
	{
		byte[] first = Record(1, "LV_A", "a");
		byte[] second = Record(2, "LV_B", "b");
		LvBinaryGroup group = new LvBinaryGroup(Group(first).GetData());
		group.AddRecord(second);
		Assert.Equal(2, group.Count);
		Assert.Equal(Group(first, second).GetData(), group.GetData());
	}

	[Fact]
	public void ArchiveRefusesExistingGroupAndMissingFolder()
	{
		string dir = TempDir();
		byte[] data = Group(Record(1, "LV_A", "a")).GetData();
		FileLvBinaryArchive archive = new FileLvBinaryArchive(dir, true);
		archive.AddGroup("en", "menu", data);
		Assert.Throws<Exception>(() => archive.AddGroup("en", "menu", data));
		archive.AddGroup("en", "menu", data, true);

		// Opened without true, the archive refuses a language folder that does not exist yet and
		// leaves none behind.
		Assert.Throws<Exception>(() => new FileLvBinaryArchive(dir).AddGroup("fr", "menu", data));
		Assert.False(Directory.Exists(Path.Combine(dir, "fr")));
		Assert.Throws<IOException>(() => new FileLvBinaryArchive(Path.Combine(dir, "none")));
	}

	// G5
	[Fact]
	public void SentTextIsDecoded()
	{
		LoadSample();
		ByteStream sent = new ByteStream();
		// One Lv ID, then a type tag and value per variable of record 4: a string, an int, a null
		// that leaves VAR_C as its name, and nested record 5 closed by its own terminator before
		// the outer one; the final '!' lies past the text.
		sent.Write(Lv.cTyLv);
		sent.Write(4);
		sent.Write(Lv.cTyString);
		sent.WriteShort("Ann");
		sent.Write(Lv.cTyInt);
		sent.Write(7);
		sent.Write(Lv.cTyNull);
		sent.Write(Lv.cTyLv);
		sent.Write(5);
		sent.Write(Lv.cTerminator);
		sent.Write(Lv.cTerminator);
		sent.Write((byte)'!');
		byte[] bytes = sent.Bytes;

		int index = 0;
		Assert.Equal("Ann 7 VAR_C a sword", Lv.Deserialise(bytes, ref index).ToString());
		Assert.Equal(bytes.Length - 1, index);

		ByteStream stream = new ByteStream(bytes);
		Assert.Equal("Ann 7 VAR_C a sword", Lv.Deserialise(stream).ToString());
		Assert.Equal(bytes.Length - 1, stream.Position);
	}
}
