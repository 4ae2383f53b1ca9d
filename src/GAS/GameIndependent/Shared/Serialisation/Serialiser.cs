/*
 * Turns a tree of primitives, arrays, object lists and object-keyed maps into a tagged binary form
 * and back, on top of ByteStream. Every value starts with a one-byte type tag. Fixed-size values
 * follow it directly, typed and object arrays carry a 4-byte count, strings use a 2-byte length,
 * and lists and maps give their items with no count and close with the terminator byte. Serialise
 * presizes a stream with Size, writes through the recursive encode and returns the bytes.
 * Deserialise calls decode, which reads one value from the stream's current position and recurses
 * into containers.
 */
using System;
using System.Text;
using System.Collections.Generic;
using GAS.GameIndependent.Shared.Lang;

namespace GAS.GameIndependent.Shared.Serialisation
{
	/* Designed as a replacement for the .NET binary serialiser. Can
	 * serialise and deserialise values of the following types:
	 * 
	 *  Booleans
	 *  Integers (long, int, short, byte)
	 *  Floats / Doubles
	 * 	Strings (UTF-8)
	 * 	null
	 * 	Arrays of the above
	 * 
	 * It can also store entire structured object members. These include:
	 * 	object[]
	 * 	List<object>
	 * 	Dictionary<object, object>
	 * 	and any combination of the above
	 * 
	 * Lv values can be read, but not written.
	 * */
	public static class Serialiser
	{
		/// <summary>
		/// No type tag below equals this byte, so when PeekByte sees it inside a list or map it can
		/// only mean the end.
		/// </summary>
		public static readonly byte 	mTerminator = 	Convert.ToByte('T');

		/// <summary>
		/// Scalar tags are uppercase letters, and each matching array tag below is the same letter
		/// in lowercase.
		/// </summary>
		public static readonly byte 	mTyDouble = 	Convert.ToByte('D');
		public static readonly byte 	mTyFloat = 		Convert.ToByte('F');
		public static readonly byte 	mTyLong = 		Convert.ToByte('L');
		public static readonly byte 	mTyInt = 		Convert.ToByte('I');
		public static readonly byte 	mTyShort = 		Convert.ToByte('S');
		public static readonly byte 	mTyByte = 		Convert.ToByte('B');
		public static readonly byte 	mTyBool = 		Convert.ToByte('G');
		public static readonly byte 	mTyLv = 		Convert.ToByte('V');
		public static readonly byte 	mTyString = 	Convert.ToByte('X');

		public static readonly byte 	mTyDoubleA = 	Convert.ToByte('d');
		public static readonly byte 	mTyFloatA = 	Convert.ToByte('f');
		public static readonly byte 	mTyLongA = 		Convert.ToByte('l');
		public static readonly byte 	mTyIntA = 		Convert.ToByte('i');
		public static readonly byte 	mTyShortA = 	Convert.ToByte('s');
		public static readonly byte 	mTyByteA = 		Convert.ToByte('b');
		public static readonly byte 	mTyBoolA = 		Convert.ToByte('g');
		public static readonly byte 	mTyLvA = 		Convert.ToByte('v');
		public static readonly byte 	mTyStringA = 	Convert.ToByte('x');

		public static readonly byte		mTyObjectA = 	Convert.ToByte('a');

		public static readonly byte		mTyObjectList = Convert.ToByte('o');
		public static readonly byte		mTyObjectMap = 	Convert.ToByte('m');

		/// <summary>
		/// Tag for null; it carries no payload.
		/// </summary>
		public static readonly byte		mTyNull =		Convert.ToByte('0');



		/// <summary>
		/// Predicts the encoded length of a value by summing tag and payload bytes recursively,
		/// throwing for Lv and for unsupported types as encode does. Example: new object[] { 1,
		/// "ab" } gives (1 + 4) + (1 + 4) + (1 + 2 + 2) = 15.
		/// </summary>
		public static int Size(object val)
		{
			int size=0;
			if (val == null)
			{
				size++;
			}
			else
			{
				if (val is Lv)
				{
					throw new Exception("Serialisation of Lv's is not supported");
				}
				else if (val is long)		size += 1 + 8;
				else if (val is int)		size += 1 + 4;
				else if (val is short)		size += 1 + 2;
				else if (val is byte)		size += 1 + 2;
				else if (val is double)		size += 1 + 8;
				else if (val is float)		size += 1 + 4;
				else if (val is bool)		size += 1 + 1;
				else if (val is string)		size += 1 + 2 + Encoding.UTF8.GetBytes((string)val).Length;

				else if (val is Lv[])		throw new Exception("Serialisation of Lv's is not supported");

				else if (val is long[])		size += 1 + 4 + (((long[])val).Length * 8);
				else if (val is int[])		size += 1 + 4 + (((int[])val).Length * 4);
				else if (val is short[])	size += 1 + 4 + (((short[])val).Length * 2);
				else if (val is byte[])		size += 1 + 4 + (((byte[])val).Length * 1);
				else if (val is double[])	size += 1 + 4 + (((double[])val).Length * 8);
				else if (val is float[])	size += 1 + 4 + (((float[])val).Length * 4);
				else if (val is bool[])		size += 1 + 4 + (((bool[])val).Length * 1);
				else if (val is string[])
				{
					size += 1 + 4;
					string[] t = (string[])val;
					// Each string costs its 2-byte length plus its UTF-8 bytes; the 1 + 4 above
					// covers the array tag and count.
					for (int i = 0; i < t.Length; i++) size += Encoding.UTF8.GetBytes(t[i]).Length + 2;
				}

				else if (val is object[])
				{
					size += 1 + 4;
					object[] t = (object[])val;
					for (int i = 0; i < t.Length; i++) size += Size(t[i]);
				}

				else if (val is List<object>)
				{
					size += 1 + 1;		// [TyObject] + [Terminator]
					List<object> t = (List<object>)val;
					for (int i = 0; i < t.Count; i++)
						size += Size(t[i]);
				}

				else if (val is Dictionary<object, object>)
				{
					size += 1 + 1;		// [TyMap] + [Terminator]
					Dictionary<object, object> t = (Dictionary<object, object>)val;
					foreach (KeyValuePair<object, object> entry in t)
						size += Size(entry.Key) + Size(entry.Value);
				}

				// If what we've been passed is an unknown object - throw an error
				else
				{
					throw new InvalidOperationException("Object type " + val.GetType() + 
						" not allowed for serialization");
				}
			}
			return size;
		}


		/// <summary>
		/// Writes the tag and payload for one value, recursing into arrays, lists and maps. Returns
		/// the bytes written, taken as the Position difference; the recursive calls' results are
		/// unused.
		/// </summary>
		private static int encode(ByteStream buffer, object val)
		{
			long start = buffer.Position;
			if (val is Lv)
			{
				throw new Exception("Serialisation of Lv's is not supported");
			}
			// null fails every is test, so it drops through to the null branch near the end.
			if (val is long)			{ buffer.Write(mTyLong); 		buffer.Write((long)val); }
			else if (val is int)		{ buffer.Write(mTyInt); 		buffer.Write((int)val);	}
			else if (val is short)		{ buffer.Write(mTyShort); 		buffer.Write((short)val);	}
			else if (val is byte)		{ buffer.Write(mTyByte); 		buffer.Write((byte)val);	}
			else if (val is double)		{ buffer.Write(mTyDouble); 		buffer.Write((double)val);	}
			else if (val is float)		{ buffer.Write(mTyFloat); 		buffer.Write((float)val); 	}
			else if (val is string)		{ buffer.Write(mTyString); 		buffer.WriteShort((string)val);	}
			else if (val is bool)		{ buffer.Write(mTyBool); 		buffer.Write((bool)val ? (byte)1 : (byte)0); }

			else if (val is Lv[])		throw new Exception("Serialisation of Lv's is not supported");

			else if (val is long[])		{ buffer.Write(mTyLongA);		buffer.Write(((long[])val).Length);
										  foreach (long i in (long[])val) buffer.Write(i); }

			else if (val is int[])		{ buffer.Write(mTyIntA);		buffer.Write(((int[])val).Length);
										  foreach (int i in (int[])val) buffer.Write(i); }

			else if (val is short[])	{ buffer.Write(mTyShortA);		buffer.Write(((short[])val).Length);
										  foreach (short i in (short[])val) buffer.Write(i); }

			else if (val is byte[])		{ buffer.Write(mTyByteA);		buffer.Write(((byte[])val).Length);
										  buffer.Write((byte[])val); }

			else if (val is double[])	{ buffer.Write(mTyDoubleA);		buffer.Write(((double[])val).Length);
										  foreach (double i in (double[])val) buffer.Write(i); }

			else if (val is float[])	{ buffer.Write(mTyFloatA);		buffer.Write(((float[])val).Length);
										  foreach (float i in (float[])val) buffer.Write(i); }

			else if (val is string[])	{ buffer.Write(mTyStringA);		buffer.Write(((string[])val).Length);
										  foreach (string i in (string[])val) buffer.WriteShort(i); }

			else if (val is bool[])		{ buffer.Write(mTyBoolA);		buffer.Write(((bool[])val).Length);
										  // Bools go out as one byte, 1 or 0; decode maps any
										  // non-zero byte to true.
										  foreach (bool i in (bool[])val) buffer.Write(i ? (byte)1 : (byte)0); }
	
			else if (val is object[])	{ buffer.Write(mTyObjectA);		buffer.Write(((object[])val).Length);
										  // Object arrays give each element its own tag, so
										  // elements may be of mixed types, including further
										  // containers.
										  foreach (object i in (object[])val) encode(buffer, i); }

			else if (val is List<object>)
			{
				buffer.Write(mTyObjectList);
				foreach (object i in (List<object>)val)
					encode(buffer, i);
				// Lists have no count; the terminator marks where decode stops.
				buffer.Write(mTerminator);
			}

			else if (val is Dictionary<object, object>)
			{
				buffer.Write(mTyObjectMap);
				// Keys and values alternate, in the map's enumeration order.
				foreach (KeyValuePair<object, object> entry in (Dictionary<object, object>)val)
				{
					encode(buffer, entry.Key);
					encode(buffer, entry.Value);
				}
				buffer.Write(mTerminator);
			}
			else if (val == null)
			{
				buffer.Write(mTyNull);
			}
			else
			{
				throw new InvalidOperationException("Object type " + val.GetType() + " not allowed for serialization");
			}
			return (int)(buffer.Position - start);
		}

		/// <summary>
		/// Reads a 4-byte count and rejects it, before any array is allocated, if even the smallest
		/// element size would need more bytes than remain. The long cast keeps the product from
		/// overflowing int. Example: a count of 1000 doubles with 100 bytes left needs 8000 bytes
		/// and throws.
		/// </summary>
		private static int readLength(ByteStream buffer, int minElementSize)
		{
			int length = buffer.ReadInt32();
			if (length < 0 || (long)length * minElementSize > buffer.data.Length - buffer.Position)
			{
				throw new InvalidOperationException("Invalid serialized format");
			}
			return length;
		}

		/// <summary>
		/// Reads one tag and returns the boxed value it introduces, leaving Position just after
		/// that value.
		/// </summary>
		private static object decode(ByteStream buffer)
		{
			byte type = buffer.ReadByte();
			int i = 0;

			if (type == mTyDouble) return buffer.ReadDouble();
			if (type == mTyFloat)  return buffer.ReadSingle();
			if (type == mTyLong)   return buffer.ReadInt64();
			if (type == mTyInt)    return buffer.ReadInt32();
			if (type == mTyShort)  return buffer.ReadInt16();
			if (type == mTyByte)   return buffer.ReadByte();
			if (type == mTyBool)   return buffer.ReadByte() == 0 ? false : true;
			if (type == mTyLv)
			{
				// Rewinds to the tag so Lv.Deserialise starts reading at the tag byte.
				buffer.Position--;
				return Lv.Deserialise(buffer);
			}

			if (type == mTyString) return buffer.ReadShortString();

			if (type == mTyDoubleA)
			{
				i = readLength(buffer, 8);
				double[] d = new double[i];
				for (int x = 0; x < d.Length; x++)
					d[x] = buffer.ReadDouble();
				return d;
			}
			if (type == mTyFloatA)
			{
				i = readLength(buffer, 4);
				float[] d = new float[i];
				for (int x = 0; x < d.Length; x++)
					d[x] = buffer.ReadSingle();
				return d;
			}
			if (type == mTyLongA)
			{
				i = readLength(buffer, 8);
				long[] d = new long[i];
				for (int x = 0; x < d.Length; x++)
					d[x] = buffer.ReadInt64();
				return d;
			}
			if (type == mTyIntA)
			{
				i = readLength(buffer, 4);
				int[] d = new int[i];
				for (int x = 0; x < d.Length; x++)
					d[x] = buffer.ReadInt32();
				return d;
			}
			if (type == mTyShortA)
			{
				i = readLength(buffer, 2);
				short[] d = new short[i];
				for (int x = 0; x < d.Length; x++)
					d[x] = buffer.ReadInt16();
				return d;
			}
			if (type == mTyByteA)
			{
				i = readLength(buffer, 1);
				return buffer.ReadBytes(i);
			}
			if (type == mTyBoolA)
			{
				i = readLength(buffer, 1);
				byte[] b = buffer.ReadBytes(i);
				bool[] d = new bool[i];
				for (int x = 0; x < d.Length; x++)
					d[x] = (b[x] == 0) ? false : true;
				return d;
			}
			if (type == mTyLvA)
			{
				// Lv elements are read straight after the count with no rewind, since no
				// per-element byte has been consumed here.
				i = readLength(buffer, 1);
				Lv[] d = new Lv[i];
				for (int x = 0; x < d.Length; x++)
					d[x] = Lv.Deserialise(buffer);
				return d;
			}
			if (type == mTyStringA)
			{
				// 2 is the smallest possible string entry: an empty string's length prefix.
				i = readLength(buffer, 2);
				string[] d = new string[i];
				for (int x = 0; x < d.Length; x++)
					d[x] = buffer.ReadShortString();
				return d;
			}
			if (type == mTyObjectA)
			{
				// Every element has at least its tag byte, hence a minimum of 1.
				i = readLength(buffer, 1);
				object[] d = new object[i];
				for (int x = 0; x < d.Length; x++)
					d[x] = decode(buffer);
				return d;
			}
			if (type == mTyObjectList)
			{
				List<object> d = new List<object>();
				// The terminator is peeked, not read, so an element's tag stays in place for
				// decode; the terminator is consumed after the loop.
				while (buffer.PeekByte() != mTerminator)
				{
					d.Add(decode(buffer));
				}
				buffer.ReadByte();
				return d;
			}

			if (type == mTyObjectMap)
			{
				Dictionary<object, object> d = new Dictionary<object, object>();
				while (buffer.PeekByte() != mTerminator)
				{
					object k = decode(buffer);
					object v = decode(buffer);
					// Dictionary.Add throws on a repeated key and on a null key, which a decoded
					// mTyNull tag yields.
					d.Add(k, v);
				}
				buffer.ReadByte();
				return d;
			}

			if (type == mTyNull)
			{
				return null;
			}

			// Unknown tag bytes end here.
			throw new InvalidOperationException("Invalid serialized format");
		}

		public static byte[] Serialise(object o)
		{
			int size = Size(o);
			ByteStream b = new ByteStream(size);
			encode(b, o);
			// Bytes returns an array trimmed to the written length.
			return b.Bytes;
		}

		public static object Deserialise(ByteStream buffer)
		{
			// Decodes from the stream's current Position and leaves it after the value, so
			// consecutive values can be read in turn.
			return decode(buffer);
		}

		public static object Deserialise(byte[] bytes)
		{
			ByteStream buffer = new ByteStream(bytes);
			return decode(buffer);
		}

		public static object deserialize(byte[] bytes, int offset, int length)
		{
			// Copies the slice so decoding starts at offset 0 of its own array.
			byte[] buffer = new byte[length];
			Array.Copy(bytes, offset, buffer, 0, length);
			return Deserialise(buffer);
		}
	}
}
