/*
 * Fills a presentation data set with the objects in the base object's DataProviders reference
 * array and prepares its add button. OnGetData picks the shown and sorted properties by base
 * class, queries the referenced objects of that class and attaches the result; SetButtons
 * retargets the AddObject button to the base class first.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;
using ZendeLin;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	
	public class BO_DataProviders : ObjectRelationDataSet
	{

		#region Construction

		// ---------------------------------------------
		// Construction part ---------------------------
		// ---------------------------------------------

		public BO_DataProviders ()
		{
			bAllowClipboard = false;
		}
		#endregion
				

		#region Methods
		// ---------------------------------------------
		// Messages part ---------------------------
		// ---------------------------------------------

		
		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		
		public override void OnGetData (AlfaPresentationDataSet anObject)
		{
			try
			{
				ReadDefinition(anObject);

				string sBaseClassName = Cntx.GetClassName(anObject.BaseReference);
				// The button is set up before the empty-provider check, so it is configured even
				// when no data set is attached.
				SetButtons((AlfaPresentationObject) anObject,sBaseClassName);

				string showProps;
				string sortProps;
				// Any base class other than BusinessObject takes the BusinessData property lists.
				if(sBaseClassName == "BusinessObject")
				{
					showProps = vx.GetClassShowProps("BusinessObject");
					sortProps = vx.GetClassSortProps("BusinessObject");
				}
				else
				{
					showProps = vx.GetClassShowProps("BusinessData");
					sortProps = vx.GetClassSortProps("BusinessData");
				}

				
				AlfaRefArray dataProviderRefs = Cntx.GetRefArrayValue(anObject.BaseReference,"DataProviders");
				if(dataProviderRefs.Count == 0)
				{
					// With no providers, the object's DataSet is left as it was and no query runs.
					return;
				}
				
				AlfaSql sql = new AlfaSelectSql(sBaseClassName,dataProviderRefs,showProps,sortProps);
				sql.AutoDSInfo = true;
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				anObject.DataSet = ds;
			}
			catch(Exception anException)
			{
				// A failure in any step is stored on the presentation object's error state instead
				// of being thrown to the caller.
				anObject.ErrorState.Set(anException,AppError.Error);
			}
		}

		private void SetButtons(AlfaPresentationObject anObject,string aBaseClassName)
		{
			AlfaClassSettings classSettings = Cntx.ModelSource.Solution.GetClassSettings(aBaseClassName,false);
			AlfaButton button = anObject.FindButtonByName("AddObject");
			if(button != null)
			{
				button.ClassName = aBaseClassName;
				button.Caption = string.Format(SolTr.Translate("Add {0}..."),CommonUtil.GetClassTrCaption(Cntx,aBaseClassName));
				// The button starts disabled and is enabled only when the solution has settings
				// for the base class, whose selector it then takes.
				button.Enabled = false;
				if(classSettings != null)
				{
					button.Enabled = true;
					button.ObjectSelector = classSettings.Selector;
				}
			}

		}
		#endregion
	}
}
