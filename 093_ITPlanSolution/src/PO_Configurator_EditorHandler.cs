/*
 * Builds an editable grid that controls which properties each class shows in a presentation
 * object, and saves the choice to the user's own configuration or to the view scheme's. The nested
 * Configurator reads the presentation definition and the stored configuration, then lays them out
 * as one category row per class followed by one row per property. The handler methods pass button
 * clicks and control events to the Configurator created in OnEnterView, so that method must run
 * first. When the view closes with a positive result, the grid is read back into the configuration
 * in row order, the configuration is written, and CONFIGCHANGED is set on the base reference.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using QuanoLix.Cryptography;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class PO_Configurator_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Holds the base definition (baseDef) and the stored configuration (confDef) for one
		/// presentation object, plus the grid (ds) built from them. In the grid, category rows
		/// carry their AlfaClassEntry in Tag and a non-empty Class value, and property rows have a
		/// null Tag and an empty Class. The move, select and read-back methods all depend on this
		/// layout.
		/// </summary>
		public class Configurator
		{
			protected AlfaDataSetConfigManager mngr;
			protected ObjectDataSetDef baseDef;
			protected ObjectDataSetDef confDef;
			protected AlfaViewScheme viewScheme;
			protected AlfaDataSet ds;
			/// <summary>
			/// Set from the UserSpecific global and used on both the read and the save, so the
			/// configuration is written back to the same store it was read from.
			/// </summary>
			protected bool bUserSpecific;
			protected String poName = "";
			protected AlfaReference baseReference = AlfaReference.Empty;
			protected IAlfaContext cntx;
			public Configurator(IAlfaContext aContext, AlfaReference aBaseReference)
			{
				cntx = aContext;
				baseReference = aBaseReference;
				mngr = new AlfaDataSetConfigManager(aContext);
			}
			public AlfaDataSet Dataset
			{
				get
				{
					return ds;
				}
			}
			/// <summary>
			/// Set from confDef when the grid is built, changed through the fixed-columns control,
			/// and copied back into confDef by ReadConfiguratorData.
			/// </summary>
			public int NumberOfFixedColumns
			{
				get;
				set;
			}
			public ObjectDataSetDef ConfigurationDef
			{
				get
				{
					return confDef;
				}
			}
			/// <summary>
			/// Finds the presentation definition by the base object's OBJECTNAME, falling back to
			/// the POObjectDef global. If no definition or XML is found it returns early and ds
			/// stays null, and the null checks in the other methods then do nothing. Ref properties
			/// are kept only when IgnoreRefProperties is exactly "false".
			/// </summary>
			public void Init(AlfaGlobalVars globals, bool bCreateConfiguratorData)
			{
				viewScheme = cntx.ModelSource.Solution.CurrentViewScheme;
				if (viewScheme == null)
				{
					throw new AlfaSolutionException(SolTr.Translate("The configuration cannot be performed for a user profile which has not been assigned a view scheme."));
				}
				poName = cntx.GetStrValue(baseReference, "OBJECTNAME");
				AlfaPresentationDef poDef = cntx.ModelSource.ViewManager.GetPresentationDef(poName);
				if (poDef == null)
				{
					Object tmp = globals["POObjectDef"];
					if (tmp is AlfaPresentationDef)
					{
						poDef = (AlfaPresentationDef)tmp;
					}
				}
				if (poDef == null)
				{
					return;
				}
				baseDef = new ObjectDataSetDef(cntx);
				String val = (String)globals["IgnoreRefProperties"];
				if (val != null && val == "false")
				{
					baseDef.IgnoreRefProperties = false;
				}
				val = (String)globals["UserSpecific"];
				if (val != null && val.Equals("true"))
				{
					bUserSpecific = true;
				}
				String xmlPO = cntx.ModelSource.ViewManager.GetPresentationObjectXmlDef(poDef).Trim();
				if (xmlPO == "")
				{
					return;
				}
				baseDef.ReadXml(xmlPO); // Convert presentation xml into ObjectDataSetDef.
				if (bUserSpecific)
				{
					confDef = mngr.ReadUserConfiguration(baseDef, poName);
				}
				else
				{
					confDef = mngr.ReadViewSchemeConfiguration(baseDef, poName, null);
				}
				if (bCreateConfiguratorData == true)
				{
					CreateConfiguratorData();
				}
			}
			/// <summary>
			/// CONF_CLASSES is a comma list of class names, each optionally carrying a role that
			/// ParseClassName splits off. Classes the context cannot find are dropped. An empty
			/// filter list lets every configured class through. The grid columns are created before
			/// the null check on the definitions, so the grid exists even when it has no rows.
			/// </summary>
			protected void CreateConfiguratorData()
			{
				AlfaStrArray classes = new AlfaStrArray(cntx.GetStrValue(baseReference, "CONF_CLASSES"), ",");
				AlfaStrArray cls = new AlfaStrArray();
				AlfaStrArray role = new AlfaStrArray();
				for (int i = 0; i < classes.Count; i++)
				{
					String roleName = "";
					String className = AlfaClass.ParseClassName(classes[i], ref roleName);
					if (cntx.FindClassByName(className) == null)
					{
						continue;
					}
					cls.Add(className);
					role.Add(roleName);
				}
				ds = cntx.CreateDataSet("", "");
				ds.AddColumn("Class", AlfaValueType.String, false);
				ds.AddColumn("Visible", AlfaValueType.Boolean, false);
				ds.AddColumn("Property", AlfaValueType.String, false);
				ds.AddColumn("Caption", AlfaValueType.String, false);
				ds.Info = new AlfaDataSetInfo();
				ds.Info.ShowRowNumbers = false;
				ds.Info.CreateColInfo(SolTr.Translate("Class"), ds.Columns.IndexOf("Class"), 40, true);
				ds.Info.CreateColInfo(SolTr.Translate("Visible"), ds.Columns.IndexOf("Visible"), 10, true);
				ds.Info.CreateColInfo(SolTr.Translate("Property"), ds.Columns.IndexOf("Property"), 40, true);
				ds.Info.CreateColInfo(SolTr.Translate("Caption"), ds.Columns.IndexOf("Caption"), 40, true);
				if (baseDef == null || confDef == null)
				{
					return;
				}
				AlfaDataSetRowInfo catInfo = DSStyle.GetCategoryInfo(ds);
				for (int i = 0; i < confDef.Entries.Count; i++)
				{
					AlfaClassEntry specEntry = confDef.Entries[i];
					AlfaClassEntry baseEntry = baseDef.Entries.Find(specEntry.ClassName);
					// Skips classes that are not in the CONF_CLASSES filter, but only when that
					// filter is not empty.
					if (cls.Count > 0 && !cls.Contains(baseEntry.ClassName))
					{
						continue;
					}
					String roleName = "";
					String className = AlfaClass.ParseClassName(baseEntry.ClassName, ref roleName);
					AlfaClass cl = cntx.FindClassByName(className);
					AlfaStrArray baseProps = new AlfaStrArray(baseEntry.ShowProps, ',');
					AlfaStrArray showProps = new AlfaStrArray(specEntry.ShowProps, ',');
					AlfaStrArray optProps = new AlfaStrArray(specEntry.OptionalShowProps, ',');
					AlfaDataSetRow row = ds.AddEmptyRow();
					row.RowInfo = catInfo;
					ds.SetValue(row, "Class", baseEntry.ClassName);
					row.Tag = specEntry;
					// Visible properties come first and optional ones are added after them. For
					// example, ShowProps "Name,Version" and OptionalShowProps "Owner" give three
					// rows, with Visible set to true, true and false.
					AlfaStrArray unionProps = new AlfaStrArray(showProps);
					unionProps.Adjoin(optProps);
					int roleIndex = cls.IndexOf(baseEntry.ClassName);
					// When the class came with a role, properties excluded for "Class:Role" are
					// removed from the list before any rows are made.
					if (roleIndex != -1)
					{
						roleName = role[roleIndex];
						if (roleName != "")
						{
							AlfaStrArray excludedProperties = cntx.ModelSource.Solution.GetClassExcludedProperties(cls[roleIndex] + ":" + roleName);
							unionProps = unionProps.Difference(excludedProperties);
						}
					}
					for (int j = 0; j < unionProps.Count; j++)
					{
						String prop = unionProps[j];
						ds.AddEmptyRow();
						if (showProps.Contains(prop))
						{
							ds.SetValue(ds.Count - 1, "Visible", true);
						}
						else
						{
							ds.SetValue(ds.Count - 1, "Visible", false);
						}
						ds.CreateCellInfo(ds.Count - 1, 1, false); // Create a cell info for enabling the checkbox representing the visiblity 
						ds.SetValue(ds.Count - 1, "Property", prop);
						AlfaProperty aProp = cl.GetProperty(prop);
						String propCaption = prop;
						if (aProp != null)
						{
							propCaption = cntx.GetPropertyCaption(cl, aProp, true);
						}
						ds.SetValue(ds.Count - 1, "Caption", propCaption);
					}
				}
				// Captures the stored fixed-column count last, so the value reflects the
				// configuration that was just loaded, including after a reset.
				NumberOfFixedColumns = confDef.NumberOfFixedColumns;
			}
			/// <summary>
			/// Swaps the first selected property row with the row below it and keeps the selection
			/// on the moved row. A swap is refused if either row is a category row (non-null Tag),
			/// so properties never cross into another class's group. Row 0 and the last row are
			/// refused outright.
			/// </summary>
			public void OnMoveDown()
			{
				if (ds == null)
				{
					return;
				}
				AlfaIntArray idxArr = ds.SelectedIndexes;
				if (idxArr.Count == 0)
				{
					return;
				}
				int idx = idxArr[0];
				if (idx == 0 || idx >= ds.Count - 1)
				{
					return;
				}
				AlfaDataSetRow row1 = ds[idx];
				if (row1.Tag != null)
				{
					return;
				}
				AlfaDataSetRow row2 = ds[idx + 1];
				if (row2.Tag != null)
				{
					return;
				}
				ds.ClearSelect();
				ds.Rows[idx] = row2;
				ds.Rows[idx + 1] = row1;
				ds.Select(idx + 1, true);
			}
			public void OnMoveUp()
			{
				if (ds == null)
				{
					return;
				}
				AlfaIntArray idxArr = ds.SelectedIndexes;
				if (idxArr.Count == 0)
				{
					return;
				}
				int idx = idxArr[0];
				// Row 0 is always a category row, so row 1 is the first property that could move
				// up. The Tag checks below also stop a move across a class boundary.
				if (idx == 1)
				{
					return;
				}
				AlfaDataSetRow row1 = ds[idx];
				if (row1.Tag != null)
				{
					return;
				}
				AlfaDataSetRow row2 = ds[idx - 1];
				if (row2.Tag != null)
				{
					return;
				}
				ds.ClearSelect();
				ds.Rows[idx - 1] = row1;
				ds.Rows[idx] = row2;
				ds.Select(idx - 1, true);
			}
			/// <summary>
			/// Discards unsaved edits in the grid by rereading the view-scheme configuration and
			/// rebuilding the rows. It reads the view scheme's configuration even when the
			/// user-specific mode is on.
			/// </summary>
			public void OnResetToDefault()
			{
				if (ds == null)
				{
					return;
				}
				confDef = mngr.ReadViewSchemeConfiguration(baseDef, poName, null);
				CreateConfiguratorData();
			}
			/// <summary>
			/// The order matters: the grid must be copied into confDef before it is written.
			/// </summary>
			public void OnExitView()
			{
				ReadConfiguratorData();
				SaveConfiguration();
			}
			public void SaveConfiguration()
			{
				if (bUserSpecific == true)
				{
					mngr.WriteUserConfiguration(confDef, poName);
				}
				else
				{
					mngr.WriteViewSchemeConfiguration(confDef, poName);
				}
				cntx.PutValue(baseReference, "CONFIGCHANGED", true);
			}
			/// <summary>
			/// Walks the grid top to bottom. Each category row closes the previous class by writing
			/// its collected visible properties, and the last class is closed after the loop.
			/// Because the list follows row order, moving rows up or down changes the ShowProps
			/// order. Every entry's OptionalShowProps and SortProps are then cleared, so properties
			/// left unchecked are dropped rather than kept as optional.
			/// </summary>
			private void ReadConfiguratorData()
			{
				AlfaClassEntry curClass = null;
				AlfaStrArray showProps = new AlfaStrArray();
				for (int i = 0; i < ds.Count; i++)
				{
					if (ds[i].Tag != null)
					{
						if (curClass != null)
						{
							curClass.ShowProps = showProps.ToCommaString();
						}
						curClass = (AlfaClassEntry)ds[i].Tag;
						showProps.Clear();
					}
					else
					{
						if (ds.GetBool(i, "Visible") == true)
						{
							showProps.Adjoin(ds.GetString(i, "Property"));
						}
					}
				}
				if (curClass != null)
				{
					curClass.ShowProps = showProps.ToCommaString();
				}
				for (int i = 0; i < confDef.Entries.Count; i++)
				{
					curClass = confDef.Entries[i];
					curClass.OptionalShowProps = "";
					curClass.SortProps = "";
				}
				confDef.NumberOfFixedColumns = NumberOfFixedColumns;
			}
			public virtual void OnSelectAll()
			{
				if (ds == null)
				{
					return;
				}
				PerformSelectionStateChange(ds.Rows, true);
			}
			public virtual void OnUnselectAll()
			{
				if (ds == null)
				{
					return;
				}
				PerformSelectionStateChange(ds.Rows, false);
			}
			/// <summary>
			/// Sets Visible on property rows only, which are the rows with an empty Class. It also
			/// recurses into any child rows.
			/// </summary>
			private void PerformSelectionStateChange(AlfaDataSetRowArray aRows, bool bSelectAll)
			{
				int visIdx = ds.GetColIndex("Visible");
				int objIdx = ds.GetColIndex("Class");
				for (int i = 0; i < aRows.Count; i++)
				{
					AlfaDataSetRow row = aRows[i];
					if (string.IsNullOrEmpty((string)row[objIdx].Datum))
					{
						row[visIdx].Set(bSelectAll);
						if (row.Rows != null) PerformSelectionStateChange(row.Rows, bSelectAll);
					}
				}
			}
		}

		protected Configurator configurator = null;
		public PO_Configurator_EditorHandler()
		{
		}

		// Button "Select all" click:
		[AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
		public virtual void OnSelectAll(IAlfaView aView, IAlfaControl aBtn)
		{
			configurator.OnSelectAll();
		}
		// Button "Unselect all" click:
		[AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
		public virtual void OnUnselectAll(IAlfaView aView, IAlfaControl aBtn)
		{
			configurator.OnUnselectAll();
		}
		[AlfaMethodAttribute("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				configurator = new Configurator(Cntx, aView.BaseReference);
				configurator.Init(aView.Globals, true);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		[AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				anObject.RunTimeSettings.Clear();
				anObject.MultiSelect = false;
				anObject.DataSet = configurator.Dataset;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
				anObject.CaptionBarString = ex.Message;
			}
		}

		[AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
		public void OnGetNumberOfFixedColumns(IAlfaView aView, IAlfaControl aCtrl)
		{
			AlfaControl ctrl = aCtrl as AlfaControl;
			if (ctrl == null)
			{
				return;
			}
			// Offers the choices "0" up to ds.Count minus 1. For example, a grid of 5 rows gives
			// "0" to "4". The stored count is preselected only when it falls inside that range.
			AlfaDataSet ds = configurator.Dataset;
			if (ds == null)
			{
				return;
			}
			int fcIndx = configurator.NumberOfFixedColumns;
			var range = Enumerable.Range(0, ds.Count).Select(i => i.ToString("0")).ToArray();
			string[] values = new string[range.Count()];
			range.ToArray().CopyTo(values, 0);
			var stringRange = Cntx.CreateStringDataSet(new AlfaStrArray(values), false, false);
			AlfaDataSet ctrlDS = ctrl.DataSet = stringRange;
			if (fcIndx >= 0 && fcIndx < ctrlDS.Count)
			{
				ctrlDS.Select(fcIndx, true);
			}
		}
		[AlfaMethodAttribute("EditorHandler", "OnPutControlData")]
		public void OnPutNumberOfFixedColumns(IAlfaView aView, IAlfaControl aCtrl)
		{
			AlfaControl ctrl = aCtrl as AlfaControl;
			if (ctrl == null)
			{
				return;
			}
			AlfaDataSet ctrlDS = ctrl.DataSet;
			if (AlfaDataSet.IsNullOrEmpty(ctrlDS) || ctrlDS.SelectedIndexes.Count <= 0)
			{
				return;
			}
			// The choices start at "0", so the selected index is the fixed-column count itself.
			int fcIndx = ctrlDS.SelectedIndexes[0];
			configurator.NumberOfFixedColumns = fcIndx;
		}
		[AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
		public void OnMoveDown(IAlfaView aView, IAlfaControl aCtrl)
		{
			configurator.OnMoveDown();
		}

		[AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
		public void OnMoveUp(IAlfaView aView, IAlfaControl aCtrl)
		{
			configurator.OnMoveUp();
		}

		[AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
		public void OnResetToDefault(IAlfaView aView, IAlfaControl aCtrl)
		{
			configurator.OnResetToDefault();
		}

		[AlfaMethodAttribute("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// Saves only when the view was confirmed and Init produced both a configuration and a
			// grid. Otherwise nothing is written.
			if (bRes == true && configurator.ConfigurationDef != null && configurator.Dataset != null)
			{
				try
				{
					configurator.OnExitView();
				}
				catch (Exception ex)
				{
					aView.ErrorState.Set(ex);
				}
			}
		}
	}
}
