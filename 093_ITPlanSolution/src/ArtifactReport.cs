/*
 * Shows, for one report, every user profile with three boolean columns, setting the one that
 * matches how the report is used by that owner (user decides, included or excluded), and writes
 * changed choices back. OnGetData loads owners through the overridable GetAllOwners and reads the
 * report's usage records. It keeps the data set in a field and each row's usage record in the
 * row's Tag. OnExecuteAction reads that cached data set, so OnGetData must run first on the same
 * handler. REP_UserGroups reuses the whole flow with user groups as owners.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ObdaLix;
using ZendeLin;


namespace ITPlanSolution
{
	[AlfaClassAttribute("PresentationObjectHandler")]
    public class REP_Profiles : AlfaExecutable
	{
		protected AlfaReportUsageArray	usageArary;
		protected AlfaDataSet			ds;

		public REP_Profiles()
		{
		}

		protected virtual AlfaDataSet GetAllOwners(AlfaPresentationDataSet anObject)
		{
			// Owner rows come from the profile table sorted by name; captions are set here because
			// OnGetData adds its own column infos to this same Info.
			AlfaSql lSql = new AlfaSql("ALFA_USERPROFILE", "NAME,ADMINISTRATIVE", "NAME");
			AlfaDataSet lDS = Cntx.GetDataSet(lSql);
			lDS.Info = new AlfaDataSetInfo();
			lDS.Info.CreateColInfo(SolTr.Translate("User Profile"), lDS.GetColIndex("NAME"), 50);
			lDS.Info.CreateColInfo(SolTr.Translate("Administrative"), lDS.GetColIndex("ADMINISTRATIVE"), 30);
			return lDS;
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Cleared first, so if a step below throws, the presentation object is left with
				// no data set rather than the earlier one.
				anObject.DataSet = null;

				usageArary  = AlfaReportManager.ReadReportUsage(Cntx, anObject.BaseReference);
				ds = GetAllOwners(anObject);

				ds.AddColumn(AlfaReportUsage.Types.Personal.ToString(), AlfaValueType.Boolean, true);	
				ds.AddColumn(AlfaReportUsage.Types.Included.ToString(), AlfaValueType.Boolean, true);		
				ds.AddColumn(AlfaReportUsage.Types.Excluded.ToString(), AlfaValueType.Boolean, true);		
				ds.Info.CreateColInfo(SolTr.Translate("User Decides"), ds.GetColIndex(AlfaReportUsage.Types.Personal.ToString()), 30);
				ds.Info.CreateColInfo(SolTr.Translate("Included"), ds.GetColIndex(AlfaReportUsage.Types.Included.ToString()), 30);
				ds.Info.CreateColInfo(SolTr.Translate("Excluded"), ds.GetColIndex(AlfaReportUsage.Types.Excluded.ToString()), 30);

				for (int i = 0; i < ds.Count; i++)
				{
					AlfaReference lRef  = ds[i].Reference;

					// Owners without a usage record count as Personal, so every row gets one
					// column set true; the enum name doubles as the column name.
					AlfaReportUsage.Types lUsage = AlfaReportUsage.Types.Personal;
					AlfaReportUsage lRow = usageArary.FindByOwner(lRef);
					if (lRow != null)
						lUsage = lRow.Type;

					ds[i].Values[ds.GetColIndex(lUsage.ToString())].Set(true);
					// The usage record, or null, stays on the row so OnExecuteAction can update it
					// in place.
					ds[i].Tag = lRow;
				}

				anObject.DataSet = ds;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReportUsageArray	lNewArray = new AlfaReportUsageArray();
				AlfaRefArray			lSel = ds.Selection;

				for (int i = 0; i < lSel.Count; i++)
				{
					// Selection entries that match no row of the cached data set are skipped.
					AlfaDataSetRow lRow = ds.Rows.FindRowByReference(lSel[i]);
					if (lRow == null) continue;

					AlfaReportUsage lUsg		= (AlfaReportUsage)lRow.Tag;
					if (lUsg			== null) 
					{
						lUsg			= new AlfaReportUsage();
						lUsg.Report     = anObject.BaseReference;
						lUsg.Owner      = lRow.Reference;
					}

					// Include maps to Included, Exclude to Excluded, and any other action name to
					// Personal; only records whose type changes are collected and saved in one
					// call, and nothing is saved when none changed.
					AlfaReportUsage.Types lType = AlfaReportUsage.Types.Personal;
					switch (anInfo.Name)
					{
						case "Include":				lType = AlfaReportUsage.Types.Included; break;
						case "Exclude":				lType = AlfaReportUsage.Types.Excluded; break;
					}

					if (lUsg.Type != lType)  
					{
						lUsg.Type = lType;
						lNewArray.Add(lUsg);
					}
				}

				if (lNewArray.Count > 0)
					AlfaReportManager.UpdateUsage(Cntx, lNewArray);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}

	/**************************************************************************
	* REP_UserGroups
	**************************************************************************/
	[AlfaClassAttribute("PresentationObjectHandler")]
    public class REP_UserGroups : REP_Profiles
	{
		public REP_UserGroups() : base()
		{
		}

		protected override AlfaDataSet GetAllOwners(AlfaPresentationDataSet anObject)
		{
			// Only the group name column is shown; groups get no Administrative column.
			AlfaSql lSql = new AlfaSql("UserGroup", "Name", "Name");
			AlfaDataSet lDS = Cntx.GetDataSet(lSql);
			lDS.Info = new AlfaDataSetInfo();
			lDS.Info.CreateColInfo(SolTr.Translate("User Group"), lDS.GetColIndex("Name"), 50);
			return lDS;
		}
	}
}
