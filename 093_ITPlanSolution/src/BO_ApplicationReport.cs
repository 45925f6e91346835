using System;
using System.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	/// <summary>
	/// Represents a handler of a DataSetPO object
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class BO_ApplicationReport : AlfaExecutable
	{
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				string parentClassName = Cntx.GetClassName(anObject.BaseReference);
				// Each listed class is queried separately and the results appended; a class
				// missing from the model stops the whole report.
				AlfaStrArray _allowedClasses = new AlfaStrArray("Application,ICTObject,SolutionApplication,Component,SolutionComponent," +
					"BusinessService,SolutionBusinessService,BusinessFunction,BusinessProcess,LocalComponent,SolutionLocalComponent," +
					"SystemBuildingBlock", ',');
				AlfaDataSet ds = null;
				for (int i = 0; i < _allowedClasses.Count; i++)
				{
					AlfaClass objClass = Cntx.FindClassByName(_allowedClasses[i]);
					if (objClass == null)
					{
						throw new AlfaSolutionException(string.Format(SolTr.Translate("Class {0} does not exist."), _allowedClasses[i]));
					}
					AlfaStrArray selProps = new AlfaStrArray("Name,Version", ',');
					// Parent Name and Version come first so that column 0 holds the business data
					// and column 1 the using object.
					selProps.AddPrefix(parentClassName + ".");
					// Need to add same props for joined class for easier GridRowTemplate processing
					selProps.Add(objClass.Name + ".Name");
					if (objClass.HasProperty("Version"))
					{
						selProps.Add(objClass.Name + ".Version");
					}
					AlfaSql sql = new AlfaSql(objClass.Name, selProps.ToCommaString(), selProps.ToCommaString());
					// Create join
					sql.Join = "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Object = " + objClass.Name + ".REFSTR\r\n" +
						"INNERJOIN " + parentClassName + " ON BusinessDataUsage.Data = " + parentClassName + ".REFSTR";
					// Where statement
					sql.Where = parentClassName + ".REFSTR = '" + anObject.BaseReference?.ToString() + "'";
					AlfaDataSet recDs = Cntx.GetDataSet(sql);
					// Copy back same columns so that we don't have to specify names in the GridRowTemplate object
					recDs.JoinColumns(parentClassName + ".Name," + parentClassName + ".Version", parentClassName + ".Name", " v.");
					if (objClass.HasProperty("Version"))
					{
						recDs.JoinColumns(objClass.Name + ".Name," + objClass.Name + ".Version", objClass.Name + ".Name", " v.");
					}
					// If it's BusinessObject, need to join Business data with
					if (parentClassName.Equals("BusinessObject"))
					{
						// Need to add same props for joined class for easier GridRowTemplate processing
						selProps = new AlfaStrArray("Name,Version", ',');
						selProps.AddPrefix("BusinessData.");
						selProps.Add(objClass.Name + ".Name");
						if (objClass.HasProperty("Version"))
						{
							selProps.Add(objClass.Name + ".Version");
						}
						sql = new AlfaSql(objClass.Name, selProps.ToCommaString(), selProps.ToCommaString());
						// Add second join from BusineDataUsage to BusinessObject
						sql.Join = "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Object = " + objClass.Name + ".REFSTR\r\n" +
							"INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR\r\n" +
							"INNERJOIN BusinessObject ON BusinessData.Type = BusinessObject.REFSTR";
						sql.Where = "BusinessObject.REFSTR = '" + anObject.BaseReference?.ToString() + "'";
						AlfaDataSet busDataSet = Cntx.GetDataSet(sql);
						// Copy back same columns so that we don't have to specify names in the GridRowTemplate object
						busDataSet.JoinColumns("BusinessData.Name,BusinessData.Version", "BusinessData.Name", " v.");
						if (objClass.HasProperty("Version"))
						{
							busDataSet.JoinColumns(objClass.Name + ".Name," + objClass.Name + ".Version", objClass.Name + ".Name", " v.");
						}
						// Merge tables
						recDs.AddDataSet(busDataSet, false);
					}
					// The class caption becomes column 2, "Object Type", so rows from different
					// classes can be told apart.
					recDs.AddColumn("ClassCaption", AlfaValueType.String, true);
					recDs.SetColumnValue("ClassCaption", Tr.TranslateMM(objClass.Caption));

					if (ds == null)
					{
						ds = recDs;
					}
					else
					{
						ds.AddDataSet(recDs, false);
					}
				}
				AlfaClass parentClass = Cntx.FindClassByName(parentClassName);
				// ds is non-null here because the class list is not empty and a missing class
				// throws before this point.
				ds.Info = new AlfaDataSetInfo();
				//Crerate column headers
				ds.Info.CreateColInfo(SolTr.Translate("Business Data"), 0, 50);
				ds.Info.CreateColInfo(SolTr.Translate("Used By"), 1, 30);
				ds.Info.CreateColInfo(SolTr.Translate("Object Type"), 2, 20);
				(anObject as PageableDataSetBasedPO).DataSet = ds;
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}
	}
}
