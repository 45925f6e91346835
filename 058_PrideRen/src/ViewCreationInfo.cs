/*
 * Carries the parameters for creating a view: its name, base reference, show mode and view scheme.
 * The defaults are an empty name, AlfaReference.Empty, false and null.
 */
using AlfaCore;
using QuanoLix;


namespace PrideRen
{
	/// <summary>
	/// Summary description for AlfaViewCreator.
	/// </summary>
	public class ViewCreationInfo
	{
		#region Constructors

		public ViewCreationInfo()
		{
		}

		public ViewCreationInfo(string aViewName, AlfaReference aBaseRef, bool aShowMode, QuanoLix.AlfaViewScheme aViewScheme)
		{
			viewName = aViewName;
			baseRef = aBaseRef;
			bShowMode = aShowMode;
			viewScheme = aViewScheme;
		}

		/// <summary>
		/// Copies all four fields one to one from the other instance.
		/// </summary>
		public ViewCreationInfo(ViewCreationInfo anInfo)
		{
			viewName = anInfo.viewName;
			baseRef = anInfo.baseRef;
			bShowMode = anInfo.bShowMode;
			viewScheme = anInfo.viewScheme;
		}

		#endregion

		#region Public properties

		public string ViewName
		{
			get { return viewName; }
			set { viewName = value; }
		}

		public AlfaReference BaseReference
		{
			get { return baseRef; }
			set { baseRef = value; }
		}

		public bool ShowMode
		{
			get { return bShowMode; }
			set { bShowMode = value; }
		}


		public QuanoLix.AlfaViewScheme ViewScheme
		{
			get { return viewScheme; }
			set { viewScheme = value; }
		}

		#endregion

		#region Private Variables

		private string viewName = "";
		private AlfaReference baseRef = AlfaReference.Empty;
		private bool bShowMode = false;
		private QuanoLix.AlfaViewScheme viewScheme = null;
		#endregion
	}
}
