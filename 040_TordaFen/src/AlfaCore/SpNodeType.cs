/*
 * Byte-backed node kinds numbered zero to five: unknown, document, folder, list, list pointer and
 * site.
 */
namespace AlfaCore
{
	public enum SpNodeType : byte
	{
		UNKNOWN     =  0,
		Document    =  1,
		Folder      =  2,
		List        =  3,
		ListPointer =  4,
		Site        =  5
	}
}
