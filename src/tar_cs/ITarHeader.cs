/*
 * Describes one archive entry's header: name, owner, group, mode, size, modification time and
 * entry type, plus a read-only header size.
 */
using System;

namespace tar_cs
{
	public interface ITarHeader
	{
		string FileName { get; set; }

		int Mode { get; set; }

		int UserId { get; set; }

		string UserName { get; set; }

		int GroupId { get; set; }

		string GroupName { get; set; }

		long SizeInBytes { get; set; }

		DateTime LastModification { get; set; }

		int HeaderSize { get; }

		EntryType EntryType { get; set; }
	}
}
