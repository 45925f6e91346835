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
	public class BOCLNDR_Overview : ObjectRelationDataSet
	{
		protected AlfaReference copyFromCalendar = AlfaReference.Empty;
		/// <summary>
		/// Executes when the object is open. Successor of AlfaBaseHandler.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				//Erase the result of the previous execution
				(anObject as PageableDataSetBasedPO).DataSet = null;
				ReadDefinition(anObject);
				// The year filter comes from the context object and may be empty or non-numeric;
				// in both cases all calendars are listed.
				string yearFilter = Cntx.GetStrValue(anObject.ContextReference, "Year");
				string propsToShow = vx.GetClassShowProps("BlockoutCalendar");
				string propsToSort = vx.GetClassSortProps("BlockoutCalendar");
				AlfaSql sql = new AlfaSql("BlockoutCalendar", propsToShow, propsToSort);
				sql.AutoDSInfo = true;
				if (!string.IsNullOrEmpty(yearFilter) && int.TryParse(yearFilter, out int yearValue))
				{
					sql.Where = string.Format("Year = {0}", yearValue);
				}
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				if (ds.Info != null)
				{
					// Fixed column count comes from the definition read above, so ReadDefinition
					// must run first.
					ds.Info.FixedColCount = vx.NumberOfFixedColumns;
				}
				//Assign DataSet to the object
				(anObject as PageableDataSetBasedPO).DataSet = ds;
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}


		/// <summary>
		/// Executes when the DataSetPO object is going to edit properties of an selected instance.
		/// To import a calendar FROM the source calendar instance the current CntxBlockoutCalendar instance must be passed as an instance of editor.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "ImportCalendar")
				{
					AlfaClass cntxClass = Cntx.FindClassByName("CntxBlockoutCalendar");
					if (cntxClass == null)
					{
						throw new AlfaSolutionException(SolTr.Translate("Class CntxBlockoutCalendar has not been found"));
					}
					// The editor is given the context instance, not a selected row, so the import
					// edits the CntxBlockoutCalendar values; the class lookup guards against a
					// model without that class.
					anInfo.Instance = anObject.ContextInstance;
				}
				else
				{
					base.OnBeforeEdit(anObject, anInfo);
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		/// <summary>
		/// Executes when the DataSetPO object is going to create an object instance.
		/// If the anInfo.Name = "CreateNewCalendar" - Sets the year property of the new Calendar item to the Year of the current CntxBlockoutCalendar instance.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "CreateNewCalendar")
				{
					string strYear = Cntx.GetStrValue(anObject.ContextReference, "Year");
					if (!string.IsNullOrEmpty(strYear))
					{
						// Int32.Parse throws on a non-numeric context year; the exception ends up
						// in ErrorState and the year is left unset.
						int year = Int32.Parse(strYear);
						anInfo.Instance.PutValue("Year", year);
					}

				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		/// <summary>
		/// Executes when the DataSetPO object is going to copy an object instance.
		/// If anInfo.Name = CopyCalendar 
		/// Copies the values of the simple properties Name,ShortName,Description,Year from the selected calendar to the new calendar item.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				if (anInfo.Name == "CopyCalendar")
				{
					Cntx.CopyInstance(aSrcRef, anInfo.Reference, "Name,ShortName,Description,Year");
					Cntx.CopyInstancePublicProperties(aSrcRef, anInfo.Reference);
					// The source is remembered on the handler so OnAfterEdit can copy the items;
					// this relies on the same handler instance serving both calls.
					copyFromCalendar = aSrcRef;
					//If CopyCalendarItems is placed here - the child objects will not be permanently created
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		/// <summary>
		/// Executes when the object edit form is closed. 
		/// If anInfo.Name = CopyCalendar (after editing properties of the copy of calendar)
		/// Copies the calendar items of the source calendar to the destination calendar.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
		public virtual void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
		{
			// A cancelled edit skips the item copy, and copyFromCalendar keeps its value until the
			// next copy.
			if (!bRes)
            {
				return;
            }
			try
			{
				if (anInfo.Name == "CopyCalendar")
				{
					//All the calendar children must be copied in one transaction!!!
					//Otherwise the children of the calendar destination will not be permanently created!
					//Ref e50e457e-3c06-4d39-883c-0a83a4cb9ac9
					Cntx.StartTransaction();
					// bRes is reused as the commit flag: it becomes true only when the copy
					// completes, so an exception rolls the transaction back.
					bRes = false;
					try
					{
						BlockoutCalendarManager calManager = new BlockoutCalendarManager(Cntx);
						calManager.CopyCalendarItems(copyFromCalendar, anInfo.Reference);
						// The source is cleared only after a successful copy, so a failed copy can
						// be retried with the same source.
						copyFromCalendar = AlfaReference.Empty;
						bRes = true;
					}
					finally
					{
						Cntx.EndTransaction(bRes);
					}
				}
			}

			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}

		}

	} // end BOCLNDR_Overview class
} // end namespace
