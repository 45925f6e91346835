using System;

namespace AlfaCore
{
	/// <summary>
	/// Database an ADIF SQL command runs against, stored by name in the scheme XML (attribute
	/// "ApplyTo"): local is the Briritor database of the process, external the database of the
	/// set (e.g. the export database of a DB export set).
	/// </summary>
	public enum ADIF_SqlCommandObject
	{
		local,
		external,
	}
}
