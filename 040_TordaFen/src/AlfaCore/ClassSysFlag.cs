namespace AlfaCore
{
    using System;
    using System.Linq;
    using System.Diagnostics.CodeAnalysis;

    using QuanoLix;
    using AlfaCore.ModelSource.ModelSourceServices;

	/// <summary>
	/// The flags can be combined, for example Protected | HasTable is 0x5; the long base type
	/// leaves room for more bits.
	/// </summary>
	[Flags]
	public enum ClassSysFlag : long
	{
		Protected   = 0x1,			// cannot be deleted from GUI (except in expert mode), created automatically by the compiler
		System		= 0x2,			// not visible in GUI (except in expert mode), generally few system classes have this flag
		HasTable	= 0x4,			// class may store instances and has an associated table in database schema
		NoBackRef   = 0x8,			// class inherits from IIAlfaSystem but its instances are not deleted on cascade
	}	
}
