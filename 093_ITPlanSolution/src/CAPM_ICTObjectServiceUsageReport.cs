/*
 * Builds a flat table in which rows for ICT objects, their applications and the business functions
 * each application provides follow each other in tree order, and marks each function with the
 * other applications that provide the same function. It needs a CapabilityUsage in
 * Globals["CapabilityUsage"], which CAPM_ICTSupportReport.OnBeforeNavigate stores for the
 * "CapabilityUsage" action. The code queries that object at each level of a three-deep loop. Each
 * row is added empty, keyed by the reference of the item it shows, and then filled through the
 * index result.Count - 1, so each row carries one filled text column and, on function rows, the
 * Overlap cell.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{	
	[AlfaClass("PresentationObjectHandler")]
	public class CAPM_ICTObjectServiceUsageReport : AlfaExecutable
	{
		public CAPM_ICTObjectServiceUsageReport()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaDataSet result;
				((PageableDataSetBasedPO)anObject).DataSet = (AlfaDataSet)null;
                // The data set was cleared just before this, so a missing CapabilityUsage leaves
                // the view empty rather than showing a previous result.
                CapabilityUsage _capUsage = (CapabilityUsage)anObject.Globals["CapabilityUsage"];
                if (_capUsage == null)
                {
                    return;
                }
                // ICT objects are looked up for anObject.BaseReference, and the same reference is
                // passed again when functions are fetched per application.
                AlfaRefImageArray _objectArray = _capUsage.GetICTObjectsByCapability(anObject.BaseReference);
                result = Cntx.CreateDataSet("", "");
                result.AddColumn("ICTObject", AlfaValueType.String);
                result.AddColumn("Application", AlfaValueType.String);
                result.AddColumn("Function", AlfaValueType.String);
                result.AddColumn("Overlap", AlfaValueType.ByteArray);
                for (int _index = 0; _index < _objectArray.Count; _index++)
                {
                    // Rows are appended depth first: an ICT object row, then for each of its
                    // applications an application row followed directly by that application's
                    // function rows.
                    result.AddEmptyRow(_objectArray[_index].Reference);
                    result.PutValue(result.Count - 1, "ICTObject", _objectArray[_index].Image);
                    AlfaRefImageArray _appArray = _capUsage.GetApplicationsByICTObjects(_objectArray[_index].Reference);
                    for (int _appIndex = 0; _appIndex < _appArray.Count; _appIndex++)
                    {
                        result.AddEmptyRow(_appArray[_appIndex].Reference);
                        result.PutValue(result.Count - 1, "Application", _appArray[_appIndex].Image);
                        AlfaRefImageArray _funArray = _capUsage.GetFunctionsByApplication(anObject.BaseReference, _appArray[_appIndex].Reference);
                        for (int _funIndex = 0; _funIndex < _funArray.Count; _funIndex++)
                        {
                            result.AddEmptyRow(_funArray[_funIndex].Reference);
                            result.PutValue(result.Count - 1, "Function", _funArray[_funIndex].Image);
                            // All applications providing this function are fetched and the current
                            // application is skipped; if the providers are A, B and C and the row
                            // belongs to A, the cell holds B and C, each followed by CRLF.
                            AlfaRefImageArray _overlapArray = _capUsage.GetApplicationsByFunction(_funArray[_funIndex]);
                            string _overlapString = "";
                            for (int _oIndex = 0; _oIndex < _overlapArray.Count; _oIndex++)
                            {
                                if (!_overlapArray[_oIndex].Reference.Equals(_appArray[_appIndex].Reference))
                                {
                                    _overlapString = _overlapString + _overlapArray[_oIndex]?.ToString() + "\r\n";
                                }
                            }
                            // An empty string is stored when no other application provides the
                            // function.
                            result.PutValue(result.Count - 1, "Overlap", _overlapString);
                            
                        }
                    }
                }
                // Captions are set after the rows are built; the Function column takes the
                // BusinessFunction class caption while its internal name stays Function.
                result.Info = new AlfaDataSetInfo();
                result.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, "ICTObject"), result.GetColIndex("ICTObject"));
                result.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, "Application"), result.GetColIndex("Application"));
                result.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, "BusinessFunction"), result.GetColIndex("Function"));
                result.Info.CreateColInfo(Tr.Translate("Overlap"), result.GetColIndex("Overlap"));
				((PageableDataSetBasedPO)anObject).DataSet = result;
			}
			catch (Exception ex)
			{
				Exception ex2 = ex;
				// The data set stays null on failure, because it is assigned only at the end of
				// the try block.
				anObject.ErrorState.Set(ex2, AppError.Error);
			}
		}
	}
}
