/*
 * Round-trip and refusal tests for the binary helpers: Serialiser over lists, arrays and maps of
 * boxed values, ByteStream whose Serialize calls write on a new stream and read on one made from
 * bytes, and the string and tiny array converters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GAS.GameIndependent.Shared.Lang;
using GAS.GameIndependent.Shared.Serialisation;
using UnityEngine;
using Xunit;

public class SerialisationTests
{
	// G6
	[Fact]
	public void ListAndMapRoundTrip()
	{
		// Each boxed type must come back as the same type, since 1L and 1 are not equal as
		// objects; nested lists, maps and null entries are covered too.
		List<object> values = new List<object> {
			1L, 2, (short)3, (byte)4, 5.5, 6.5f, true, "seven", null,
			new long[] { 8 }, new int[] { 9 }, new short[] { 10 }, new byte[] { 11 }, new double[] { 12 },
			new float[] { 13 }, new bool[] { true, false }, new[] { "a", "b" }, new object[] { 14, "c" },
			new Dictionary<object, object> { { "key", new List<object> { 15 } }, { 16, null } },
		};
		Assert.Equal(values, Serialiser.Deserialise(Serialiser.Serialise(values)));
	}

	[Fact]
	public void LvUnknownTypesAndOverlongStringsAreRefused()
	{
		Assert.Throws<Exception>(() => Serialiser.Serialise(new List<object> { Lv.Get("LV_ANY") }));
		Assert.Throws<InvalidOperationException>(() => Serialiser.Serialise(new List<object> { DateTime.Now }));
		// A string one character past 65535 is refused.
		Assert.Throws<ArgumentException>(() => Serialiser.Serialise(new string('x', 65536)));
	}

	[Fact]
	public void LengthBeyondTheDataIsRejected()
	{
		byte[] bytes = Serialiser.Serialise(new int[] { 1, 2 });
		// Byte 1 is overwritten so the array's stated length runs past the data, which Deserialise
		// refuses rather than reading beyond it.
		bytes[1] = 200;
		Assert.Throws<InvalidOperationException>(() => Serialiser.Deserialise(bytes));

		byte[] list = Serialiser.Serialise(new List<object> { null });
		// Dropping the last byte cuts the one-element list short.
		Assert.Throws<EndOfStreamException>(() => Serialiser.Deserialise(list[..^1]));
	}

	// G7
	[Fact]
	public void ByteStreamReadsBackWhatWasWritten()
	{
		Vector3 v = new Vector3(1, 2, 3);
		Quaternion q = new Quaternion(4, 5, 6, 7);
		float f = 8.5f;
		double d = 9.25;
		int i = -10;
		byte b = 11;
		ByteStream writer = new ByteStream();
		// The same Serialize(ref) calls serve writer and reader, so both sides must keep one
		// order.
		writer.Serialize(ref v);
		writer.Serialize(ref q);
		writer.Serialize(ref f);
		writer.Serialize(ref d);
		writer.Serialize(ref i);
		writer.Serialize(ref b);
		writer.Write("text");

		ByteStream reader = new ByteStream(writer.Bytes);
		Vector3 v2 = new Vector3();
		Quaternion q2 = new Quaternion();
		float f2 = 0;
		double d2 = 0;
		int i2 = 0;
		byte b2 = 0;
		reader.Serialize(ref v2);
		reader.Serialize(ref q2);
		reader.Serialize(ref f2);
		reader.Serialize(ref d2);
		reader.Serialize(ref i2);
		reader.Serialize(ref b2);
		Assert.Equal((v, q, f, d, i, b), (v2, q2, f2, d2, i2, b2));
		Assert.Equal("text", reader.ReadString());
	}

	[Fact]
	public void ReadStringRefusesOversizedLength()
	{
		ByteStream writer = new ByteStream();
		// An int length of 100 with only one byte after it.
		writer.Write(100);
		writer.Write((byte)'x');
		Assert.Throws<EndOfStreamException>(() => new ByteStream(writer.Bytes).ReadString());
	}

	[Fact]
	public void ByteConverterStringsAndHex()
	{
		// ä is two bytes in UTF-8, so "äb" is 3 bytes after a 4-byte length, 7 in all; the short
		// form uses a 2-byte length, 5 in all.
		byte[] prefixed = ByteConverter.ToBytes("äb");
		Assert.Equal(7, prefixed.Length);
		Assert.Equal("äb", ByteConverter.AsString(prefixed));
		Assert.Equal("äb", ByteConverter.AsString(prefixed, 0));
		byte[] shortPrefixed = ByteConverter.ToBytesShortLength("äb");
		Assert.Equal(5, shortPrefixed.Length);
		Assert.Equal("äb", ByteConverter.AsShortString(shortPrefixed, 0));
		// Two lowercase hex digits per byte: 10 is 0a, 255 is ff.
		Assert.Equal("0aff", ByteConverter.ByteArrayToString(new byte[] { 10, 255 }));
	}

	[Fact]
	public void TinyArraysReadBackAtAnOffset()
	{
		float[] floats = { 1.5f, -2f };
		// Two floats take 9 bytes, one count byte and four per float, placed here at offset 2.
		byte[] atTwo = new byte[2 + 9];
		ArrayConverter.GetBytesTiny(floats).CopyTo(atTwo, 2);
		Assert.Equal(floats, ArrayConverter.FloatFromBytesTiny(atTwo, 2));
		float[] filled = new float[3];
		// The ref form fills an existing array, returns how many it read and leaves the third slot
		// at 0.
		Assert.Equal(2, ArrayConverter.FloatFromBytesTiny(ref filled, ArrayConverter.GetBytesTiny(floats)));
		Assert.Equal(new[] { 1.5f, -2f, 0f }, filled);

		sbyte[] sbytes = { -1, 2 };
		Assert.Equal(sbytes, ArrayConverter.SbyteFromBytesTiny(ArrayConverter.GetBytesTiny(sbytes), 0));

		string[] strings = { "abc", "de" };
		byte[] stringBytes = ArrayConverter.GetBytesTiny(strings);
		Assert.Equal(strings, ArrayConverter.StringFromBytesTiny(stringBytes, 0));
		string[] read = new string[2];
		Assert.Equal(2, ArrayConverter.StringFromBytesTiny(ref read, stringBytes, 0));
		Assert.Equal(strings, read);

		// 256 entries no longer fit the one-byte count.
		Assert.Throws<Exception>(() => ArrayConverter.GetBytesTiny(new string[256]));
	}
}
