/*
 * Carries a cell's old and new text as event data.
 */
using System;
using System.Windows.Forms;
using AlfaCore;

namespace BellaTra
{
	public class CellChangedEventArgs : EventArgs
	{
		string	oldValue 	= string.Empty;
		string	newValue 	= string.Empty;
		
		#region "Constructors"

		public CellChangedEventArgs() 
		{
		}

		/// <summary>
		/// The fields start as empty strings, so the parameterless form never yields null. This
		/// form stores whatever it is given, null included.
		/// </summary>
		public CellChangedEventArgs(string OldValue, string NewValue) 
		{
			oldValue 	 = OldValue;
			this.NewValue 	 = NewValue;
		}

		#endregion
		
		#region "Properties"
		
		public string OldValue { get { return oldValue; } set { oldValue = value; } }
		public string NewValue { get { return newValue; } set { newValue = value; } }
		
		#endregion
	}	
}
