/*
 * Assembles a group of language records as a 4-byte record count followed by records, each
 * prefixed with its 4-byte length, which is the layout Lv.ImportGroup reads. Existing bytes are
 * copied into a growable stream and their count is read; the empty constructor writes a zero
 * count. AddRecord appends at the end, then rewrites the header count in place.
 */
#region Using Directives

using System;
using System.IO;

#endregion

namespace GAS.UnityEditor.Lang
{
	public class LvBinaryGroup
	{
		
		MemoryStream data;
		int count;
		int pointer = -1;
		
		public LvBinaryGroup(byte[] data) {
			if (data.Length < 4)
				throw new Exception("Invalid byte array passed to binary group");
			// Copied into an expandable stream, so records can be added and the data written back.
			this.data = new MemoryStream();
			this.data.Write(data, 0, data.Length);
			this.data.Position = 0;
			count = ReadInt();
			pointer = 0;
		}
		
		public LvBinaryGroup() {
			data = new MemoryStream();
			WriteInt(0);
			count = 0;
			pointer = 0;
		}
		
		public int Count {
			get { return count; }
		}
		
		private int ReadInt() {
			byte[] i = new byte[4];
			data.Read(i, 0, 4);
			return BitConverter.ToInt32(i, 0);
		}
		
		private void WriteInt(int i) {
			data.Write(BitConverter.GetBytes(i), 0, 4);
		}
		
		private void UpdateCount() {
			int p = (int)data.Position;
			data.Position = 0;
			WriteInt(count);
			data.Position = p;
		}
		
		public void AddRecord(byte[] @record) {
			data.Position = data.Length;
			WriteInt(@record.Length);
			data.Write(@record, 0, @record.Length);
			count++;
			UpdateCount();
			pointer = count;
		}
		
		public void SaveAs(string path) {
			using (FileStream f = new FileStream(path, FileMode.Create))
				f.Write(data.GetBuffer(), 0, (int)data.Length);
		}

		public byte[] GetData() {
			// Trimming capacity to the length makes GetBuffer return exactly the written bytes,
			// with no spare space.
			data.Capacity = (int)data.Length;
			return data.GetBuffer();
		}
		
	}
}
