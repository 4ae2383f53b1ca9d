namespace tar_cs
{
	/// <summary>
	/// This interface allows to write data into an archive
	/// in a stream-like manner. This is required if the entry
	/// data is not already available in a byte array
	/// </summary>
	public interface IArchiveDataWriter
	{
		bool CanWrite { get; }

		/// <summary>
		/// Writes count bytes from buffer and returns an int count.
		/// </summary>
		int Write(byte[] buffer, int count);
	}
}
