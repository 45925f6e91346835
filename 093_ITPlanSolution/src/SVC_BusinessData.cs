/*
 * Builds the business-data table for a service, service operation or other object, and keeps that
 * table in step with editing. OnGetData finds the business data offered by the owning component
 * through GetAvailableBusinessData, then GetDataSet lists the usages of the base object and adds
 * the offered items that have no usage here as grey rows. Those grey rows carry a BusinessData
 * reference instead of a usage reference. For that reason the edit handlers create usages for
 * them, and OnDetachInstance leaves them alone. OnBeforeEdit stores the usage array and the
 * references it was made from in Globals, and OnAfterEdit reads both to rewrite the edited rows in
 * place.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using System.Collections;
using System.Collections.Generic;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SVC_BusinessData : ObjectRelationDataSet
	{
		/// <summary>
		/// When true, GetDataSet also selects the usage flags and adds the derived CRUDP and In/Out
		/// summary columns.
		/// </summary>
		protected bool bCreateCRUDColumns = true;
		public SVC_BusinessData() : base()
		{
		}

		/// <summary>
		/// The offered data must be resolved first because GetDataSet merges it into the usage
		/// table. Any exception is stored in the error state instead of propagating.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				ReadDefinition(anObject);

				string sClass = this.Cntx.GetClassName(anObject.BaseReference);

				AlfaDataSet dsData = GetAvailableBusinessData(anObject.BaseReference);
				AlfaDataSet ds = GetDataSet(anObject, anObject.BaseReference, dsData);
				anObject.DataSet = ds;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// Only BusinessDataUsage references are deleted. Detaching a grey row, whose reference is
		/// a BusinessData, does nothing.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (this.Cntx.GetClassName(anInfo.Reference) == "BusinessDataUsage")
				{
					this.Cntx.DeleteInstance(anInfo.Reference);
				}

			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// The base handler runs before the action-specific handling. The two usage-edit actions
		/// leave "BusinessDataUsageArray" and "ServiceContext" in Globals, and OnAfterEdit pairs
		/// them by position.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnBeforeEdit")]
		public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			base.OnBeforeEdit(anObject, anInfo);

			try
			{
				string action = anInfo.Name;
				switch(action)
				{
				case "EditBusinessData":
					if (this.Cntx.GetClassName(anInfo.Reference) != "BusinessDataUsage")
					{
						break;
					}

					// The row shows a usage, but this action edits the BusinessData it points to,
					// so the instance opened for update is swapped to the Data target.
					AlfaReference dataRef = this.Cntx.GetRefValue(anInfo.Reference, "Data");
					anInfo.Instance = this.Cntx.GetInstanceForUpdate(dataRef);

					break;
				case "EditDataUsage":
					AlfaRefArray isaRefs = new AlfaRefArray(anInfo.Reference);
					// A grey BusinessData row gets a new usage on the base object here, so the
					// editor always opens a usage.
					AlfaRefArray iArray = this.GetEditableDataUsage(isaRefs, anObject.BaseReference);

					// The action edits the first entry of the resulting array.
					anInfo.Reference = iArray[0];
					anObject.Globals["BusinessDataUsageArray"] = iArray;
					anObject.Globals["ServiceContext"] = isaRefs;

					break;
				case "DataUsageGroupEdit":
					if(anObject.DataSet == null || anObject.DataSet.Count == 0)
					{
						// With no rows there is nothing to edit, and Globals are left as they
						// were.
						return;
					}
					anInfo.Reference = anObject.BaseReference;
					AlfaRefArray selected = anObject.GetSelection();
					// When nothing is selected, the group edit covers every row of the table.
					if(selected.Count == 0)
					{
						selected = anObject.DataSet.GetRowsReferences();
					}
					AlfaRefArray iArray1 = this.GetEditableDataUsage(selected, anObject.BaseReference);
					anObject.Globals["BusinessDataUsageArray"] = iArray1;
					anObject.Globals["ServiceContext"] = selected;

					break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// Runs only after a successful edit. It patches row references in place instead of
		/// reloading, so grey rows now point to the usage created for them.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnAfterEdit")]
		public void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
		{
			if(bRes == false)
			{
				return;
			}

			AlfaRefArray iUsageRefs = (AlfaRefArray)anObject.Globals["BusinessDataUsageArray"];
			AlfaRefArray iSrvRefs = (AlfaRefArray)anObject.Globals["ServiceContext"];

			// Pairing is by index, so both arrays must have the same length. GetEditableDataUsage
			// drops references of other classes, which would break the length match, and then no
			// row is changed.
			if(iUsageRefs!=null && iSrvRefs!=null && iUsageRefs.Count == iSrvRefs.Count && anObject.DataSet!=null)
			{
				anObject.NewReferences.Clear();

				Dictionary<AlfaReference,AlfaReference> dict = new Dictionary<AlfaReference,AlfaReference>();

				// Es können neue Usages entstehen, obwohl in der Tableine eine Usage stand
				// Diese neuen Usages liegen auf derselben Stelle, wie die urprünglichen DataUsage
				// an denen sie neu angelegt wurden
				for (int i = 0; i < iSrvRefs.Count; ++i)
				{
					dict.Add(iSrvRefs[i],iUsageRefs[i]);
				}

				// Tabelle updaten
				for (int i = 0; i < anObject.DataSet.Count; ++i)
				{
					AlfaDataSetRow row = anObject.DataSet[i];
					AlfaReference usageRef;
					// Example: a grey row holding BusinessData B was paired with new usage U, so
					// the row now holds U and is selected. A row that already held a usage maps to
					// itself.
					if (dict.TryGetValue(row.Reference, out usageRef))
					{
						row.Reference = usageRef;
						row.IsSelected = true;
					}
				}
			}
		}

		[AlfaMethod("PresentationObjectHandler","OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string sAction = anInfo.Name;

				// Navigating from a usage row opens the BusinessData it refers to, not the usage.
				if (sAction == "NavigateToBusinessData" && this.Cntx.GetClassName(anInfo.Reference) == "BusinessDataUsage")
				{
					AlfaReference dataRef = this.Cntx.GetRefValue(anInfo.Reference, "Data");
					anInfo.Reference = dataRef;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// Walks from the base object to the owner whose usages supply the offered data. A class
		/// with parent ServiceOperation is first replaced by its Service, and a Service by its
		/// Owner. Returns null when no owner is found or the owner is none of the four component
		/// classes below.
		/// </summary>
		private AlfaDataSet GetAvailableBusinessData(AlfaReference aSvcRef)
		{
			AlfaDataSet availableBusinessData = null;

			AlfaReference objRef = AlfaReference.Empty;

			AlfaClass cl = this.Cntx.ModelSource.FindClassById(aSvcRef.ClassId);

			if (cl != null && cl.HasParent("ServiceOperation"))
			{
				aSvcRef = this.Cntx.GetRefValue(aSvcRef, "Service");
				cl = this.Cntx.ModelSource.FindClassById(aSvcRef.ClassId);
			}

			if (cl != null && cl.HasParent("Service"))
			{
				objRef = this.Cntx.GetRefValue(aSvcRef, "Owner");
			}

			if(objRef.IsEmpty)
			{
				return null;
			}

			//First we evaluate the local object then we evaluate other classes (See #5178943)
			string classNameOfOwner = this.Cntx.GetClassName(objRef);
			switch (classNameOfOwner)
			{
				case "SolutionComponent":
				case "Component":
					availableBusinessData = this.GetComponentBusinessData(objRef);
					break;
				// Local components fall back first to their Component reference, then to their
				// Owner, and stop at the first step that yields rows.
				case "SolutionLocalComponent":
				case "LocalComponent":
					availableBusinessData = this.GetComponentBusinessData(objRef);

					// local archetype (Component)
					if (AlfaDataSet.IsNullOrEmpty(availableBusinessData))
					{
						AlfaReference componentRef = this.Cntx.GetRefValue(objRef, "Component");

						if (!componentRef.IsEmpty)
						{
							availableBusinessData = this.GetComponentBusinessData(componentRef);
						}
					}

					// owner (Application Component)
					if (AlfaDataSet.IsNullOrEmpty(availableBusinessData))
					{
						AlfaReference componentRef = this.Cntx.GetRefValue(objRef, "Owner");

						if (!componentRef.IsEmpty)
						{
							availableBusinessData = this.GetComponentBusinessData(componentRef);
						}
					}
					break;
			}
			return availableBusinessData;
		}

		/// <summary>
		/// Usage references pass through unchanged, each BusinessData reference is replaced by a
		/// newly created usage on anObjRef, and references of any other class are dropped. The
		/// result therefore keeps the input order but can be shorter.
		/// </summary>
		private AlfaRefArray GetEditableDataUsage(AlfaRefArray refs, AlfaReference anObjRef)
		{
			int usageClassID = this.Cntx.GetClassId("BusinessDataUsage");
			int businessDataID = this.Cntx.GetClassId("BusinessData");

			AlfaRefArray editableRef = new AlfaRefArray(refs.Count);

			for (int i = 0; i < refs.Count; ++i)
			{
				AlfaReference iRef = refs[i];

				if (iRef.ClassId == usageClassID)
				{
					editableRef.Add(iRef);
				}
				else if (iRef.ClassId == businessDataID)
				{
					// Usage nur anlegen wenn noch nicht vorhanden
					AlfaReference iUsgeRef = this.CreateBusinessDataUsage(iRef, anObjRef);

					editableRef.Add(iUsgeRef);
				}
			}

			return editableRef;
		}

		/// <summary>
		/// The new usage links the data item (Data) to the object (Object); its reference is what
		/// callers store and edit.
		/// </summary>
		private AlfaReference CreateBusinessDataUsage(AlfaReference aDataRef, AlfaReference anObjRef)
		{
			AlfaInstance iInst = this.Cntx.CreateInstance("BusinessDataUsage");
			this.Cntx.PutValue(iInst, "Data", aDataRef);
			this.Cntx.PutValue(iInst, "Object", anObjRef);
			return iInst.Reference;
		}

		/// <summary>
		/// Selects the BusinessData items that some usage attaches to the component, using the same
		/// prefixed show columns as the main table so GetDataSet can copy values by column name.
		/// Returns null when the query yields no dataset.
		/// </summary>
		private AlfaDataSet GetComponentBusinessData(AlfaReference aCompRef)
		{
			//Usage
			//-------------
			AlfaStrArray saProps = new AlfaStrArray(this.vx.GetClassShowProps("BusinessData"), ',');
			saProps.AddPrefix("BusinessData.");

			AlfaSql sqlUsage = new AlfaSql("BusinessData", saProps.ToCommaString(), saProps.ToCommaString());

			sqlUsage.Join  = "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Data = BusinessData.REFSTR\r\n";
			sqlUsage.Where = "BusinessDataUsage.Object = " + aCompRef.ToSqlString();

			AlfaDataSet dsComponentData = this.Cntx.GetDataSet(sqlUsage);

			if (dsComponentData == null)
			{
				return null;
			}

			// Name and Version are merged into the Name column with " v." between them, only when
			// both are shown.
			if (dsComponentData.Columns.Contains("BusinessData.Name") && dsComponentData.Columns.Contains("BusinessData.Version"))
			{
				dsComponentData.JoinColumns("BusinessData.Name,BusinessData.Version", "BusinessData.Name", " v.");
			}

			return dsComponentData;
		}

		/// <summary>
		/// Builds the usage table of aRef: BusinessData columns first, then the summary columns,
		/// usage columns and retention policy columns, followed by grey rows for offered data not
		/// yet used.
		/// </summary>
		private AlfaDataSet GetDataSet(AlfaPresentationDataSet anObject, AlfaReference aRef, AlfaDataSet dsData)
		{
			AlfaRefArray refsFromBuilder = dsData?.GetRowsReferences();
			AlfaStrArray saProps = new AlfaStrArray(this.vx.GetClassShowProps("BusinessData"), ',');
			saProps.AddPrefix("BusinessData.");
			saProps.Adjoin("BusinessData.REFSTR");
			// iProppieCount marks where the BusinessData columns end, which is where CRUDP and
			// In/Out are inserted.
			int iProppieCount = saProps.Count;

			AlfaStrArray saFlags = new AlfaStrArray("Create,Read,Update,Delete,Processing,IsInput,IsOutput", ',');

			if(bCreateCRUDColumns)
			{
				//Usage
				//-------------
				AlfaStrArray saUsageProps = new AlfaStrArray(this.vx.GetClassShowProps("BusinessDataUsage"), ',');
				// The flags are selected even if not shown, because the summary columns are
				// computed from them.
				saUsageProps.Adjoin(saFlags);
				saUsageProps.AddPrefix("BusinessDataUsage.");
				saProps.Add(saUsageProps);
			}

			string sDRPProps = this.vx.GetClassShowProps("DataRetentionPolicy");
			if (string.IsNullOrWhiteSpace(sDRPProps) == false)
			{
				AlfaStrArray saProperties = new AlfaStrArray(sDRPProps, ',');
				saProperties.AddPrefix("DataRetentionPolicy.");
				saProps.Add(saProperties);
			}

			AlfaSql sqlUsage = new AlfaSql("BusinessDataUsage", saProps.ToCommaString(),saProps.ToCommaString());

			sqlUsage.Join  = "INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR\r\n";
			if (string.IsNullOrWhiteSpace(sDRPProps) == false)
			{
				// A left join, so usages without a retention policy still appear.
				sqlUsage.Join += "\r\nLEFTJOIN DataRetentionPolicy ON DataRetentionPolicy.REFSTR = BusinessDataUsage.DataRetentionPolicy";
			}

			sqlUsage.Where = "BusinessDataUsage.Object = " + aRef.ToSqlString();

			AlfaDataSet dsUsage = this.Cntx.GetDataSet(sqlUsage);

			if (dsUsage == null)
			{
				return null;
			}

			dsUsage.TranslateStereotype(this.Cntx.ModelSource, "BusinessData.REFSTR", "BusinessData.Stereotype");

			if (dsUsage.Columns.Contains("BusinessData.Name") && dsUsage.Columns.Contains("BusinessData.Version"))
			{
				dsUsage.JoinColumns("BusinessData.Name,BusinessData.Version", "BusinessData.Name", " v.");
				// Example: with BusinessData show properties Name,Version,Owner plus REFSTR, the
				// count is 4. Merging Version into Name drops it to 3, so CRUDP goes in at index 3
				// and In/Out at 4.
				iProppieCount -= 1;
			}

			if (this.bCreateCRUDColumns)
			{
				dsUsage.InsertColumn(iProppieCount, "CRUDP", AlfaValueType.String, true);
				dsUsage.InsertColumn(iProppieCount + 1, "In/Out", AlfaValueType.String, true);

				for (int i = 0; i < dsUsage.Count; ++i)
				{
					// Letters are appended in fixed order, so Create and Update give "CU" and no
					// flags give an empty string. In/Out becomes "In", "Out", "In/Out" or empty.
					string s = "";

					if (dsUsage.GetBool(i, "BusinessDataUsage.Create"))
					{
						s += "C";
					}
					if (dsUsage.GetBool(i, "BusinessDataUsage.Read"))
					{
						s += "R";
					}
					if (dsUsage.GetBool(i, "BusinessDataUsage.Update"))
					{
						s += "U";
					}
					if (dsUsage.GetBool(i, "BusinessDataUsage.Delete"))
					{
						s += "D";
					}
					if (dsUsage.GetBool(i, "BusinessDataUsage.Processing"))
					{
						s += "P";
					}

					dsUsage.PutValue(i, "CRUDP", s);

					s = "";

					if (dsUsage.GetBool(i, "BusinessDataUsage.IsInput"))
					{
						s += "In";
					}
					if (dsUsage.GetBool(i, "BusinessDataUsage.IsOutput"))
					{
						if (s != "") s += "/";
						s += "Out";
					}

					dsUsage.PutValue(i, "In/Out", s);
				}
			}


			dsUsage.Info = new AlfaDataSetInfo();
			dsUsage.Info.FixedColCount = this.vx.NumberOfFixedColumns;

			// The REFSTR column and the raw flag columns get no column info. The three derived
			// columns get translated captions. Every other Class.Property column takes its caption
			// and width from the model.
			for(int i = 0; i < dsUsage.Columns.Count; ++i)
			{
				if (dsUsage.Columns[i].Equals("BusinessData.REFSTR"))
				{
					continue;
				}
				if (dsUsage.Columns[i].Equals("CRUDP"))
				{
					dsUsage.Info.CreateColInfo(SolTr.Translate("CRUD"), i, 10);
					continue;
				}
				if (dsUsage.Columns[i].Equals("In/Out"))
				{
					dsUsage.Info.CreateColInfo(SolTr.Translate("In/Out"), i, 10);
					continue;
				}
				if (dsUsage.Columns[i].Equals("DataRetentionPolicy.Name"))
				{
					dsUsage.Info.CreateColInfo(SolTr.Translate("Retention Policy"), i, 10);
					continue;
				}

				AlfaStrArray nvp = new AlfaStrArray(dsUsage.Columns[i], '.');
				if (nvp.Count != 2 || saFlags.Contains(nvp[1]))
				{
					continue;
				}

				// nvp[0] is the column prefix, such as BusinessData, BusinessDataUsage or
				// DataRetentionPolicy.
				AlfaClass cl = this.Cntx.FindClassByName(nvp[0]);
				AlfaProperty prop = cl.GetProperty(nvp[1]);

				string caption = this.Cntx.GetPropertyCaption(cl, prop, true);

				int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);

				dsUsage.Info.CreateColInfo(caption, i, width);

			}

			//BusinessDaten holen, wenn ihnen kein Usage am Service oder Komponent hängt
			if (dsData != null)
			{
				// Usage rows are indexed by their BusinessData reference string. Each offered item
				// missing from that index becomes a grey row keyed by its BusinessData reference,
				// which is the row kind the edit and detach handlers treat specially.
				Hashtable iHash = dsUsage.CreateHashTableForColumn("BusinessData.REFSTR");

				string cols = dsData.Columns.ToCommaString();

				for(int i = 0; i < dsData.Count; ++i)
				{
					AlfaReference iDataRef = dsData[i].Reference;

					if(iHash[iDataRef.ToRefString()] == null)
					{
						AlfaDataSetRow iRow = dsUsage.AddEmptyRow(iDataRef);
						// Values are copied by dsData's column names, which share the
						// BusinessData. prefix with this table.
						dsUsage.CopyRowValues(dsData[i], iRow, cols);

						iRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Gray);
					}
				}
			}

			dsUsage.Sort();
			return dsUsage;
		}

	}
}
