namespace tar_cs
{
	/// <summary>
	/// This delegate allows to write data into an archive in a stream-like manner
	/// </summary>
	/// <param name="writer">
	/// Use the given stream to write to the archive
	/// </param>
	public delegate void WriteDataDelegate(IArchiveDataWriter writer);
}
