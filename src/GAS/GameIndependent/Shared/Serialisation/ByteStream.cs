/*
 * Wraps a MemoryStream as a binary reader or writer for primitives, strings and Unity vectors and
 * quaternions. The parameterless and capacity constructors build a growable stream in writing
 * mode; the byte-array constructor wraps the given bytes read-only and leaves writing false. The
 * Serialize(ref ...) overloads branch on that flag, so one routine can both save and load a value,
 * while the Read, Peek and Write methods act regardless of mode. Reads pass through a shared
 * 16-byte scratch buffer sized for the largest fixed read, a quaternion. Values use BitConverter's
 * machine byte order.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace GAS.GameIndependent.Shared.Serialisation
{
	public class ByteStream {
		public MemoryStream 			data;
		/// <summary>
		/// Scratch space for Read and Peek calls; each read overwrites it, so its contents must be
		/// decoded before the next read.
		/// </summary>
		byte[]							buf;
		bool							writing;

		public ByteStream () {
			data = new MemoryStream();
			writing = true;
			buf = new byte[16];
		}

		public ByteStream(int initialCapacity)
		{
			data = new MemoryStream(initialCapacity);
			writing = true;
			buf = new byte[16];
		}

		public ByteStream (byte[] bytes) {
			// The stream is neither writable nor publicly visible, so Write calls and the Bytes
			// property fail on a stream built here.
			data = new MemoryStream(bytes, false);
			buf = new byte[16];
		}

		public bool isWriting {
			get {
				return writing;
			}
		}

		public byte[] Bytes {
			get {
				// Grab buffer without copying its contents
				data.Capacity = (int)data.Length;
				return data.GetBuffer();
			}
		}

		/// <summary>
		/// Settable so callers can rewind, as the Peek methods and Serialiser do.
		/// </summary>
		public long Position {
			get { return data.Position; }
			set	{ data.Position = value; }
		}

		// Transient overloaded Serialize methods
		public void Serialize(ref Vector3 v)
		{
			if (writing) {
				data.Write(BitConverter.GetBytes(v.x), 0, 4);
				data.Write(BitConverter.GetBytes(v.y), 0, 4);
				data.Write(BitConverter.GetBytes(v.z), 0, 4);
			}
			else {
				// Reads 12 bytes in x, y, z order, the same order the writing branch uses.
				data.Read(buf, 0, 12);
				v.x = BitConverter.ToSingle(buf, 0);
				v.y = BitConverter.ToSingle(buf, 4);
				v.z = BitConverter.ToSingle(buf, 8);
			}
		}

		public void Serialize(ref Quaternion q) {
			if (writing) {
				data.Write(BitConverter.GetBytes(q.x), 0, 4);
				data.Write(BitConverter.GetBytes(q.y), 0, 4);
				data.Write(BitConverter.GetBytes(q.z), 0, 4);
				data.Write(BitConverter.GetBytes(q.w), 0, 4);
			}
			else {
				data.Read(buf, 0, 16);
				q.x = BitConverter.ToSingle(buf, 0);
				q.y = BitConverter.ToSingle(buf, 4);
				q.z = BitConverter.ToSingle(buf, 8);
				q.w = BitConverter.ToSingle(buf, 12);
			}
		}

		public void Serialize(ref float f) {
			if (writing) {
				data.Write(BitConverter.GetBytes(f), 0, 4);
			}
			else {
				data.Read(buf, 0, 4);
				f = BitConverter.ToSingle(buf, 0);
			}
		}

		public void Serialize(ref double d) {
			if (writing) {
				data.Write(BitConverter.GetBytes(d), 0, 8);
			}
			else {
				data.Read(buf, 0, 8);
				d = BitConverter.ToDouble(buf, 0);
			}
		}

		public void Serialize(ref int i) {
			if (writing) {
				data.Write(BitConverter.GetBytes(i), 0, 4);
			}
			else {
				data.Read(buf, 0, 4);
				i = BitConverter.ToInt32(buf, 0);
			}
		}

		public void Serialize(ref byte b)
		{
			if (writing) {
				data.WriteByte(b);
			}
			else {
				b = (byte)data.ReadByte();
			}
		}


		// Transient overloaded Stream reading methods
		public byte ReadByte()
		{
			return (byte)data.ReadByte();
		}

		/// <summary>
		/// Throws at end of stream, where there is no byte to peek, so a reader looking for a
		/// terminator stops there.
		/// </summary>
		public byte PeekByte() {
			int b = data.ReadByte();
			if (b < 0)
				throw new EndOfStreamException("No byte left to peek");
			data.Position--;
			return (byte)b;
		}
		
		public byte[] ReadBytes(int size) {
			byte[] b = new byte[size];
			data.Read(b, 0, size);
			return b;
		}

		public bool ReadBool() {
			data.Read(buf, 0, 1);
			return BitConverter.ToBoolean(buf, 0);
		}

		public Int16 ReadInt16() {
			data.Read(buf, 0, 2);
			return BitConverter.ToInt16(buf, 0);
		}

		/// <summary>
		/// Reads and then rewinds 2 bytes, leaving Position where it was.
		/// </summary>
		public Int16 PeekInt16() {
			data.Read(buf, 0, 2);
			Int16 l = BitConverter.ToInt16(buf, 0);
			data.Position -= 2;
			return l;
		}

		public Int32 ReadInt32() {
			data.Read(buf, 0, 4);
			return BitConverter.ToInt32(buf, 0);
		}

		public Int32 PeekInt32() {
			data.Read(buf, 0, 4);
			Int32 i = BitConverter.ToInt32(buf, 0);
			data.Position -= 4;
			return i;
		}

		public Int64 ReadInt64() {
			data.Read(buf, 0, 8);
			return BitConverter.ToInt64(buf, 0);
		}

		public Int64 PeekInt64() {
			data.Read(buf, 0, 8);
			Int64 i = BitConverter.ToInt64(buf, 0);
			data.Position -= 8;
			return i;
		}

		public float ReadSingle() {
			data.Read(buf, 0, 4);
			return BitConverter.ToSingle(buf, 0);
		}

		public double ReadDouble() {
			data.Read(buf, 0, 8);
			return BitConverter.ToDouble(buf, 0);
		}

		public Vector3 ReadVector3() {
			// C# evaluates arguments left to right, so the three ReadSingle calls consume x, y and
			// then z, as written by Write(Vector3).
			return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
		}

		public Quaternion ReadQuaternion() {
			// The argument order matches Write(Quaternion): x, y, z, then w.
			return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
		}

		public string ReadString() {
			int length = ReadInt32();
			// Guards the allocation below, so a negative or oversized prefix throws. Example: at
			// Position 14 of a 20-byte stream, a length of 12 exceeds the 6 bytes left.
			if (length < 0 || length > data.Length - data.Position) {
				throw new EndOfStreamException("String length exceeds available data");
			}
			byte[] stringBytes = new byte[length];
			data.Read(stringBytes, 0, length);
			return Encoding.UTF8.GetString(stringBytes);
		}

		/// <summary>
		/// Reads the 2-byte prefixed form written by WriteShort; the length is unsigned, so it
		/// allows up to 65535 bytes.
		/// </summary>
		public string ReadShortString() 
		{
			data.Read(buf, 0, 2);
			int length = BitConverter.ToUInt16(buf, 0);
			byte[] stringBytes = new byte[length];
			data.Read(stringBytes, 0, length);
			return Encoding.UTF8.GetString(stringBytes);
		}
		//
		// Transient overloaded Stream writing methods
		//
		public void Write(ByteStream other) {
			// MemoryStream.WriteTo copies the other stream's whole contents, whatever its
			// Position.
			other.data.WriteTo(data);
		}

		public void Write(byte[] b, int offset, int length) {
			data.Write(b, offset, length);
		}

		public void Write(byte[] b) {
			data.Write(b, 0, b.Length);
		}

		public void Write(byte b) {
			data.WriteByte(b);
		}

		public void Write(bool b) {
			// BitConverter gives one byte for a bool: 1 for true, 0 for false.
			data.Write(BitConverter.GetBytes(b), 0, 1);
		}

		public void Write(short s) {
			data.Write(BitConverter.GetBytes(s), 0, 2);
		}

		public void Write(int i) {
			data.Write(BitConverter.GetBytes(i), 0, 4);
		}

		public void Write(long l) {
			data.Write(BitConverter.GetBytes(l), 0, 8);
		}

		public void Write(float f) {
			data.Write(BitConverter.GetBytes(f), 0, 4);
		}

		public void Write(double d) {
			data.Write(BitConverter.GetBytes(d), 0, 8);
		}

		public void Write(Vector3 v) {
			data.Write(BitConverter.GetBytes(v.x), 0, 4);
			data.Write(BitConverter.GetBytes(v.y), 0, 4);
			data.Write(BitConverter.GetBytes(v.z), 0, 4);
		}
		
		public void Write(Quaternion q) {
			data.Write(BitConverter.GetBytes(q.x), 0, 4);
			data.Write(BitConverter.GetBytes(q.y), 0, 4);
			data.Write(BitConverter.GetBytes(q.z), 0, 4);
			data.Write(BitConverter.GetBytes(q.w), 0, 4);
		}

		/// <summary>
		/// Writes a 4-byte Int32 UTF-8 length followed by the bytes, the form ReadString expects.
		/// </summary>
		public void Write(string s) {
			byte[] stringBytes = Encoding.UTF8.GetBytes(s);
			Write(stringBytes.Length);
			data.Write(stringBytes, 0, stringBytes.Length);
		}

		public void WriteShort(string s) {
			// ToBytesShortLength writes the 2-byte length prefix and refuses lengths it can't hold.
			byte[] stringBytes = ByteConverter.ToBytesShortLength(s);
			data.Write(stringBytes, 0, stringBytes.Length);
		}
	}
}
