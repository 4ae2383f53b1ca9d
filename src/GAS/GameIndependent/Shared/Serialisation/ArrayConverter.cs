/*
 * Packs small arrays of floats, sbytes or strings into byte arrays whose first byte holds the
 * element count, and unpacks them again. Each GetBytesTiny overload has a reader that expects the
 * same layout: floats as 4-byte values, sbytes as raw bytes, and strings with two length fields
 * built on ByteConverter. The one-byte count caps every array at 255 elements. Multi-byte values
 * use BitConverter's machine byte order.
 */
using System;
using System.Collections.Generic;

namespace GAS.GameIndependent.Shared.Serialisation
{
	public static class ArrayConverter
	{
		public static byte[] GetBytesTiny(float[] f)
		{
			// The count must fit the single header byte, so 255 elements is the limit; an empty
			// array gives a one-byte result holding 0.
			if (f.Length > 255) {
				throw new Exception("Array to big for tiny converter (length = " + f.Length + ")");
			}
			// Example: three floats give 1 + 3*4 = 13 bytes, with the count in byte 0 and float i
			// at offset 1 + i*4.
			int iSize = 1 + (f.Length * 4);
			byte[] data = new byte[iSize];
			data[0] = (byte)f.Length;
			for (int i=0; i< f.Length; i++) {
				Array.Copy(BitConverter.GetBytes(f[i]), 0, data, 1 + i*4, 4);
			}
			return data;
		}

		public static byte[] GetBytesTiny(sbyte[] sb)
		{
			if (sb.Length > 255) {
				throw new Exception("Array to big for tiny converter (length = " + sb.Length + ")");
			}
			int iSize = 1 + (sb.Length * 1);
			byte[] data = new byte[iSize];
			data[0] = (byte)sb.Length;
			Array.Copy(sb, 0, data, 1, sb.Length);
			return data;
		}

		public static byte[] GetBytesTiny(string[] s)
		{
			if (s.Length > 255) {
				throw new Exception("Array to big for tiny converter (length = " + s.Length + ")");
			}
			//get sub data
			int length =0;
			// ToBytes gives each string its own 4-byte length prefix, and the loop below adds a
			// second 4-byte field holding that prefixed size. Example: ["ab"] gives 11 bytes:
			// count 1, outer length 6, inner length 2, then the two UTF-8 bytes.
			List<byte[]> subdatas = new List<byte[]>();
			foreach (string i in s) {
				byte[] temp = ByteConverter.ToBytes(i, true);
				length += temp.Length + 4;
				subdatas.Add(temp);
			}

			//put together
			int iSize = 1 + length;
			byte[] data = new byte[iSize];
			data[0] = (byte)s.Length;
			int count=1;
			foreach (byte[] i in subdatas) {
				Array.Copy(BitConverter.GetBytes(i.Length), 0, data, count, 4);
				count+=4;
				Array.Copy(i, 0, data, count, i.Length);
				count+= i.Length;
			}
			return data;
		}


		/// <summary>
		/// Reads the layout written by GetBytesTiny(float[]) starting at start. Example: start 0
		/// and a 9-byte array whose first byte is 2 pass the check, since (9-0-1)/4 = 2 with no
		/// remainder, and give two floats.
		/// </summary>
		public static float[] FloatFromBytesTiny(byte[] b, int start)
		{
			if (b == null || b.Length <= 0) {
				throw new Exception("byte array must not be emty or null");
			}
			int length = b[start];
			// The size check is measured from start, so nothing may follow the data.
			if ((b.Length-start-1) / 4 != length || (b.Length-start-1) % 4 != 0) {
				throw new Exception("byte array has invalid size");
			}
			float[] result = new float[length];
			for (int i = 0; i < length; i++) {
				result[i] = BitConverter.ToSingle(b, start + (1 + i*4));
			}
			return result;
		}

		/// <summary>
		/// Unlike the float reader, this makes no size check: the count is taken from b[start] and
		/// that many bytes after it are copied.
		/// </summary>
		public static sbyte[] SbyteFromBytesTiny(byte[] b, int start)
		{
			if (b == null || b.Length <= 0) {
				throw new Exception("byte array must not be emty or null");
			}
			int length = b[start];
			sbyte[] result = new sbyte[length];
			Array.Copy(b, start + 1, result, 0, length);
			return result;
		}

		/// <summary>
		/// Fills a caller-supplied array from a header at index 0 and returns how many elements
		/// were written. Slots beyond that count keep their old values, so one buffer can be
		/// reused.
		/// </summary>
		public static int FloatFromBytesTiny(ref float[] result, byte[] b)
		{
			if (b == null || b.Length <= 0) {
				throw new Exception("byte array must not be emty or null");
			}
			int length = b[0];
			if ((b.Length-1) / 4 != length || (b.Length-1) % 4 != 0) {
				throw new Exception("byte array has invalid size");
			}
			if (length > result.Length) {
				throw new Exception("result array is to short");
			}
			for (int i = 0; i < length; i++) {
				result[i] = BitConverter.ToSingle(b, 1 + i*4);
			}
			return length;
		}

		/// <summary>
		/// Walks the layout from GetBytesTiny(string[]). After the outer length is read, count
		/// points at the inner prefix, which AsString reads itself. Adding the outer length, which
		/// covers the inner prefix plus the text, then lands on the next entry.
		/// </summary>
		public static string[] StringFromBytesTiny(byte[] b, int start)
		{
			if (b == null || b.Length <= 0) {
				throw new Exception("byte array must not be emty or null");
			}
			int length = b[start];
			string[] result = new string[length];
			int count=start + 1;
			for (int i= 0; i < length; i++) {
				int len = BitConverter.ToInt32(b, count);
				count+= 4;
				result[i] = ByteConverter.AsString(b, count);
				count+= len;
			}
			return result;
		}

		/// <summary>
		/// Performs the same walk as the reader above, but writes into result, which must have room
		/// for the stored count. Returns that count and leaves later slots unchanged.
		/// </summary>
		public static int StringFromBytesTiny(ref string[] result, byte[] b, int start)
		{
			if (b == null || b.Length <= 0) {
				throw new Exception("byte array must not be emty or null");
			}
			int length = b[start];
			if (length > result.Length) {
				throw new Exception("result array is to short");
			}
			int count=start + 1;
			for (int i= 0; i < length; i++) {
				int len = BitConverter.ToInt32(b, count);
				// AsString reads the inner length field, just past the outer one.
				result[i] = ByteConverter.AsString(b, count + 4);
				count+= (len + 4);
			}
			return length;
		}
	}
}
