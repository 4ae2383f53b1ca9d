/*
 * Tar entry type bytes: ASCII digits, except File, which is zero.
 */
namespace tar_cs
{
	public enum EntryType : byte
	{
		File = 0,
		FileObsolete = (byte)'0',
		HardLink = (byte)'1',
		SymLink = (byte)'2',
		CharDevice = (byte)'3',
		BlockDevice = (byte)'4',
		Directory = (byte)'5',
		Fifo = (byte)'6',
	}
}
