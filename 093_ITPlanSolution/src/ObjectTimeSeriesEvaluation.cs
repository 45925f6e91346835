/*
 * Shows and maintains the indicator data set of an object's time series evaluation. OnGetData
 * lazily creates a TimeSeriesEvaluationManager held in evMngr and builds the data set. It disables
 * all buttons when the set is empty and adds a legend entry when indicators were computed.
 * OnExecuteAction uses fresh managers, either to create default indicators or to compute automatic
 * indicators for every series aspect. OnBeforeEdit relies on evMngr already created by an earlier
 * OnGetData call. It rejects edits of missing, externally computed or aggregated indicator types
 * and passes the type on through Globals.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using AlfaCore;
using ZendeLin;
using MibeNor;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
[AlfaClass("ViewHandler")]
	public class ObjectTimeSeriesEvaluation : AlfaExecutable
	{
		/// <summary>
		/// Created on the first OnGetData call and reused by later calls and by OnBeforeEdit.
		/// </summary>
		TimeSeriesEvaluationManager evMngr = null;
		
		
		public ObjectTimeSeriesEvaluation()
		{
		}
		
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}
		
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				anObject.ObjectDef.AllowWizardOverload = false;
				if (evMngr == null)
					evMngr = new TimeSeriesEvaluationManager(Cntx);			

				bool indicatorsComputed = false;
				// The manager reports through the ref flag whether any indicators in the set were
				// computed.
				anObject.DataSet = evMngr.CreateIndicatorDataSet(anObject.BaseReference, true, ref indicatorsComputed);
				
				// A null or empty set disables every button and skips the legend.
				if (AlfaDataSet.IsNullOrEmpty(anObject.DataSet))
				{
					anObject.EnableAllButtons(false);
					return;
				}

				anObject.DataSet.IsSortable = false;
				
				if (anObject.DataSet != null && anObject.DataSet.Count > 0)
				{
					anObject.EnableButton("EditEvaluation", true);
					anObject.EnableButton("SetDefaultValues", true);
				}
				else
				{
					anObject.EnableButton("EditEvaluation", false);
					anObject.EnableButton("SetDefaultValues", false);
				}

				if (indicatorsComputed)
				{
					// The legend gets one rectangle labelled "Calculated Indicators", drawn 40 by
					// 18 in Bisque and RosyBrown.
					AlfaPOLegendGroup legGroup = anObject.CreateLegend(110).CreateGroup();
					anObject.Legend.VisibleSize = new Size(0, 40);
					AlfaPOLegendItem r = legGroup.CreateRectangle(SolTr.Translate("Calculated Indicators"), Color.Bisque, Color.RosyBrown);
					r.RectangleSize = new Size(40, 18);
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "SetDefaultValues":
						AlfaDataSet indDataSet = ((AlfaPresentationDataSet)anObject).DataSet;
						// Default indicators are created only while the displayed set has rows.
						if (indDataSet == null || indDataSet.Count == 0)
							return;
						TimeSeriesEvaluationManager evMngr1 = new TimeSeriesEvaluationManager(Cntx);
						evMngr1.CreateDefaultIndicators(anObject.BaseReference);
						break;
					case "ComputeIndicators":
						TimeSeriesEvaluationManager evMngr2 = new TimeSeriesEvaluationManager(Cntx);
						// ComputeIndicators is switched on before SeriesDataSet is read. Each
						// series row then becomes the Aspect for one ComputeAutoIndicator call, so
						// three series rows give three calls on the same base object.
						evMngr2.ComputeIndicators = true;
						if (AlfaDataSet.IsNullOrEmpty(evMngr2.SeriesDataSet))
							return;
						
						for (int i = 0; i < evMngr2.SeriesDataSet.Count; i++)
						{
							AlfaReference aspectRef = evMngr2.SeriesDataSet[i].Reference;
							evMngr2.Aspect = aspectRef;
							evMngr2.ComputeAutoIndicator(anObject.BaseReference);
						}
						
						break;
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try 
			{
				if (anObject.DataSet == null)
					return;
				
				// Only the "Edit" action is checked; any other action passes through untouched.
				if (anInfo.Name == "Edit")
				{
					AlfaReference anIndRef = anInfo.Reference;
					IndicatorType anIndType = evMngr.GetIndicatorType(anIndRef);
					if (anIndType == null)
						throw new AlfaSolutionException(SolTr.Translate("The indicator type does not exist."));
					
					if (anIndType.ExternComputed)
						throw new AlfaSolutionException(SolTr.Translate("This is an externally computed indicator type and therefore cannot be edited."));

					if (anIndType.IsComputation)
						throw new AlfaSolutionException(SolTr.Translate("This is an aggregated indicator type and therefore cannot be edited."));

					// The indicator type is handed to the edit step under the "IndicatorType" key,
					// and the edited instance is the evaluated object itself.
					anObject.Globals["IndicatorType"] = anIndType;
					anInfo.Instance = Cntx.GetInstance(anObject.BaseReference);
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}		
	}
}
