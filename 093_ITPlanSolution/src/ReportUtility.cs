using System;

namespace ITPlanSolution
{
	/// <summary>
	/// Class with useful constant and methods when handling reports
	/// </summary>
	public class ReportUtility
	{
		/// <summary>
		/// Creates a datset with a range of years, with years from current year going back and forth...
		/// </summary>
		/// <param name="aCntx">COntext</param>
		/// <param name="aRange">Number of years in the selection</param>
		/// <param name="aSelection">Year to be by default selected</param>
		public static AlfaCore.AlfaDataSet CreateYearsDataSet(AlfaCore.IAlfaContext aCntx, int aRange, int aSelection)
		{
			//Creates the years to be selected
			QuanoLix.AlfaStrArray years = new QuanoLix.AlfaStrArray();

			// The range is centred on the current year using integer division. For year Y, range 5
			// gives Y-2 to Y+2 and range 4 gives Y-2 to Y+1. A range of 0 or less gives an empty
			// list.
			int year = DateTime.Today.Year - (aRange / 2);
			for (int j = 0; j < aRange; j++)
			{
				years.Add((year + j).ToString());
			}

			AlfaCore.AlfaDataSet ds = aCntx.CreateStringDataSet(years, false, false, false);

			// aSelection is matched against the year strings.
			ds.Select(aSelection.ToString(), true);

			return ds;
		}

		/// <summary>
		/// Gets the components on which to execute the Report based on the parameters and the base engine and object
		/// </summary>
		public static ReportBaseObjectsInfo GetReportBaseObjectsInfo(AlfaCore.IAlfaContext aCntx, PrideRen.AlfaPresentationObject anObject, QuanoLix.AlfaReference aDefBaseRef)
		{
			ReportBaseObjectsInfo rpbRes = new ReportBaseObjectsInfo();
			rpbRes.Refs = new AlfaCore.AlfaRefArray(aDefBaseRef);
			QuanoLix.AlfaReference aObjectRef = aDefBaseRef;


			
			#region		Manual References from Globals
			// ReportRefs in Globals replace the default reference. Once they are used, this
			// object's name is stored under the activator key.
			string sKeyUniqueActivator = "ReportRefsActivator";
			if(anObject.Globals["ReportRefs"] != null)
			{
				rpbRes.UseReportRefs = true;
				if((string)anObject.Globals[sKeyUniqueActivator] != null)
				{
					rpbRes.UseReportRefs = false;
					string[] aKeys = anObject.Globals.AllKeys;
					foreach(string key in aKeys)
					{
						if(key == sKeyUniqueActivator)
						{
							rpbRes.UseReportRefs = true;
							break;
						}
					}
				}
				if(rpbRes.UseReportRefs)
				{
					AlfaCore.AlfaRefArray aReportRefs = (AlfaCore.AlfaRefArray)anObject.Globals["ReportRefs"];
					rpbRes.Refs.Clear();
					rpbRes.Refs.Add(aReportRefs);
					anObject.Globals[sKeyUniqueActivator] = anObject.Name;

					// With an empty ReportRefs, Refs is empty while Reference keeps the default
					// reference.
					if(rpbRes.Refs.Count > 0)
					{
						aObjectRef = rpbRes.Refs[0];
					}
				}
			}
			#endregion	Manual References from Globals


			rpbRes.Reference = aObjectRef;
			rpbRes.ClassName = aCntx.GetClassName(aObjectRef);

			return rpbRes;	
		}
	}//Fim de class ReportUtility


	public class ReportBaseObjectsInfo
	{
		public bool UseReportRefs = false;
		public AlfaCore.AlfaRefArray Refs = new AlfaCore.AlfaRefArray();
		public QuanoLix.AlfaReference Reference = QuanoLix.AlfaReference.Empty;
		public string ClassName = "";
	}//Fim da classe ReportBaseObjectInfo
}
