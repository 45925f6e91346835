using System;
using QuanoLix;
using Designers = AlfaCore.Design.ExpandModule.Designers;

namespace AlfaCore
{
	public partial class ProfileMenuItem
	{
		/// <summary>Arguments handed to the target when the item is opened.</summary>
		public string Arguments { get; set; } = "";

		/// <summary>
		/// The target type as the designers' property grid shows it (its description); set with
		/// the enum name, as the grid's descriptor stores it.
		/// </summary>
		public string TargetType_Design
		{
			get { return TargetType.GetDescription(); }
			set
			{
				AlfaViewType vt;
				if (Enum.TryParse(value, out vt))
					TargetType = vt;
			}
		}

		/// <summary>
		/// The descriptions of the target types an item of aProfile can open: the kinds whose
		/// targets the designers list; designer views only in an Expand profile.
		/// </summary>
		public AlfaStrArray GetTargetTypes_Design(AlfaUserProfile aProfile)
		{
			AlfaStrArray result = new AlfaStrArray();
			foreach (AlfaViewType vt in new[] { AlfaViewType.BusinessFunction, AlfaViewType.Report, AlfaViewType.DataWorkbench,
				AlfaViewType.ObjectView, AlfaViewType.GuidePage, AlfaViewType.GuidePageView })
				result.Add(vt.GetDescription());
			if (aProfile != null && aProfile.IsExpand)
				result.Add(AlfaViewType.ExpandDesigner.GetDescription());
			return result;
		}

		/// <summary>The descriptions of the designers a designer-view item can open.</summary>
		public AlfaStrArray GetTargetDesigner_Design()
		{
			AlfaStrArray result = new AlfaStrArray();
			foreach (Designers d in Enum.GetValues(typeof(Designers)))
				if (d != Designers.UNDEF)
					result.Add(d.GetDescription());
			return result;
		}
	}
}
