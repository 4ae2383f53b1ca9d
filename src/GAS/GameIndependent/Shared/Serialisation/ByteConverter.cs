/*
 * Converts between strings and UTF-8 byte arrays, with or without a length prefix, and formats
 * bytes as hex. Writers and readers pair up: ToBytes with its 4-byte Int32 prefix is read by the
 * AsString overloads taking a bool or an index, and ToBytesShortLength with its 2-byte prefix is
 * read by AsShortString.
 */
using System;
using System.Text;

namespace GAS.GameIndependent.Shared.Serialisation
{
	public static class ByteConverter
	{
		public static byte[] ToBytes(string s, bool addLengthInt=true)
		{
			if (!addLengthInt) {
				return Encoding.UTF8.GetBytes(s);
			} else {
				byte[] stringBytes = Encoding.UTF8.GetBytes(s);
				byte[] result = new byte[stringBytes.Length + 4];
				// The prefix holds the UTF-8 byte count, not the character count: "abc" gives a
				// 7-byte result, length 3 followed by the three bytes.
				Array.Copy(BitConverter.GetBytes(stringBytes.Length), result, 4);
				Array.Copy(stringBytes, 0, result, 4, stringBytes.Length);
				return result;
			}
		}

		public static byte[] ToBytesShortLength(string s)
		{
			byte[] stringBytes = Encoding.UTF8.GetBytes(s);
			if (stringBytes.Length > ushort.MaxValue)
			{
				throw new ArgumentException("String to long for short serialisation");
			}
			byte[] result = new byte[stringBytes.Length + sizeof(ushort)];
			Array.Copy(BitConverter.GetBytes((ushort)stringBytes.Length), result, sizeof(ushort));
			Array.Copy(stringBytes, 0, result, sizeof(ushort), stringBytes.Length);
			return result;
		}

		public static string AsString(byte[] b, bool withLengthInt=true)
		{
			if (!withLengthInt) {
				return Encoding.UTF8.GetString(b);
			} else {
				// Reads from index 0, so b must begin at the prefix.
				Int32 length = BitConverter.ToInt32(b, 0);
				return Encoding.UTF8.GetString(b, 4, length);
			}
		}

		public static string AsString(byte[] b, int index)
		{
			Int32 length = BitConverter.ToInt32(b, index);
			return Encoding.UTF8.GetString(b, index + 4, length);
		}

		public static string AsString(byte[] b, int index, int length)
		{
			return Encoding.UTF8.GetString(b, index, length);
		}

		public static string AsShortString(byte[] b, int index)
		{
			UInt16 length = BitConverter.ToUInt16(b, index);
			return Encoding.UTF8.GetString(b, index + 2, length);
		}

		/// <summary>
		/// Writes two lowercase hex digits per byte, in array order: {0x0A, 0xFF} gives "0aff".
		/// </summary>
		public static string ByteArrayToString(byte[] ba)
		{
		   StringBuilder hex = new StringBuilder(ba.Length * 2);
		   foreach (byte b in ba)
		      hex.AppendFormat("{0:x2}", b);
		   return hex.ToString();
		}
	}
}
