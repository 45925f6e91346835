/*
 * Holds a table name, either taken from an AlfaClass's DBTableName together with that class or
 * given directly.
 */
using QuanoLix;
using AlfaCore;
using BellaTra;
using System.Windows.Forms;

namespace ADIF_Debugger
{
	internal class ADIF_Debug_Table
	{
		private AlfaClass alfaClass;
		private string name = "";

		internal ADIF_Debug_Table(AlfaClass aClass)
		{
			alfaClass = aClass;
			name = aClass.DBTableName;
		}

		/// <summary>
		/// Class stays null here.
		/// </summary>
		internal ADIF_Debug_Table(string aName)
		{
			name = aName;
		}

		internal AlfaClass Class { get { return alfaClass; } }
		internal string Name { get { return name; } }
	}
}
