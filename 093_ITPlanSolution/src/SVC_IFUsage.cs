/*
 * Builds a tree of the information flows tied to a service or service operation through
 * InterfaceSystem entries. One query joins flows to their interface systems, technical services
 * and operations. The reference columns are then resolved to display names with a single extra
 * lookup. Each flow row is placed under a "Source Interface" or "Target Interface" group row
 * according to its interface type. Extra columns show the named source and target interfaces and
 * the interface systems of each flow.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using System.Collections.Generic;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SVC_IFUsage : ObjectRelationDataSet
	{
		protected bool bCreateCRUDColumns = true;
		/// <summary>
		/// These class names are spliced into the SQL text and the column names, so a subclass can
		/// aim the same query at other classes.
		/// </summary>
		protected string serviceClass = "Service";
		protected string serviceOperationClass = "ServiceOperation";
		protected string ifClass = "InformationFlow";

		public SVC_IFUsage() : base()
		{
			bAllowClipboard = false;
		}

		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				ReadDefinition(anObject);

				string sClass = this.Cntx.GetClassName(anObject.BaseReference);

				AlfaReference svcOperRef = anObject.BaseReference;
				AlfaReference serviceRef = AlfaReference.Empty;
				// For an operation, svcOperRef becomes the operation's Service and serviceRef the
				// operation itself, and the filter uses them under these names.
				if(sClass == this.serviceOperationClass)
				{
					svcOperRef = this.Cntx.GetRefValue(anObject.BaseReference,"Service");
					serviceRef = anObject.BaseReference;
				}

				AlfaStrArray saProps;
				// saClasses gathers every selected column. saProps1 also sets the sort order:
				// interface type, then operation name, then flow name.
				AlfaStrArray saClasses = new AlfaStrArray("InformationFlow,InterfaceType",',');
				saClasses.AddPrefix("InterfaceSystem.");

				saProps = new AlfaStrArray("REFSTR,Name",',');
				saProps.AddPrefix(this.serviceClass + ".");
				saClasses.Add(saProps);

				saProps = new AlfaStrArray(this.vx.GetClassShowProps(this.ifClass),',');
				saProps.Adjoin("Name");
				saProps.Adjoin("NameSuffix");
				saProps.Adjoin("From");
				saProps.Adjoin("To");
				saProps.Adjoin("FromOwner");
				saProps.Adjoin("ToOwner");
				// These two properties are held on the connection object
				saProps.Adjoin("SourceInterface");
				saProps.Adjoin("TargetInterface");
				saProps.AddPrefix(this.ifClass + ".");
				saClasses.Add(saProps);

				AlfaStrArray saProps1 = new AlfaStrArray();
				saProps1.Add("InterfaceSystem.InterfaceType");
				saProps1.Add(this.serviceOperationClass + ".Name");
				saProps1.Add(this.ifClass + ".Name");

				saClasses.Add(saProps1);

				AlfaSql sql = new AlfaSql(this.ifClass, saClasses.ToCommaString(), saProps1.ToCommaString());
				// The operation joins are left joins, so flows linked only to the service still
				// appear. SVC is the Service that owns the linked operation.
				sql.Join = string.Format("INNERJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = {0}.REFSTR" +
					"\r\nINNERJOIN {1} ON InterfaceSystem.TechnicalServices = {1}.REFSTR" +
					"\r\nLEFTJOIN {2} ON InterfaceSystem.TechnicalOperations = {2}.REFSTR" +
					"\r\nLEFTJOIN {1} AS SVC ON {2}.Service = SVC.REFSTR",this.ifClass, this.serviceClass, this.serviceOperationClass);

				// A row matches when its technical service is the target, or its operation belongs
				// to it. For an operation base, the result is further narrowed to rows of that
				// operation.
				sql.Where = string.Format("(OR {0}.REFSTR CONTAINS {1} SVC.REFSTR CONTAINS {1})",this.serviceClass, svcOperRef.ToSqlString());

				if(sClass == this.serviceOperationClass)
				{
					sql.Where = string.Format("(AND {0} {1}.REFSTR CONTAINS {2})",sql.Where,this.serviceOperationClass, serviceRef.ToSqlString());
				}


				AlfaDataSet dsUsage = this.Cntx.GetDataSet(sql);
				// With no rows, anObject.DataSet is left untouched.
				if(AlfaDataSet.IsNullOrEmpty(dsUsage))
				{
					return;
				}

				// htm_formaants are read in without the real class name info we should remove this from
				// dsUsage columns, so that property descriptions are found
				dsUsage.Columns.RemovePrefix(this.ifClass + ".");
				dsUsage.SortColumns.RemovePrefix(this.ifClass + ".");

				// A flow can occur once per InterfaceSystem row, so its references are
				// de-duplicated before looking up interface systems.
				AlfaRefArray ifs = dsUsage.GetRowsReferences();
				ifs.RemoveDuplications();

				RefHashArray connectionNodes = new RefHashArray();
				connectionNodes.Adjoin(dsUsage.GetColumnRefArray("From"));
				connectionNodes.Adjoin(dsUsage.GetColumnRefArray("FromOwner"));
				connectionNodes.Adjoin(dsUsage.GetColumnRefArray("To"));
				connectionNodes.Adjoin(dsUsage.GetColumnRefArray("ToOwner"));
				connectionNodes.Adjoin(dsUsage.GetColumnRefArray("SourceInterface"));
				connectionNodes.Adjoin(dsUsage.GetColumnRefArray("TargetInterface"));

				// Every node referenced by any row is read in one query. Its display name is Name
				// and Version joined by a space, and those names fill the interface columns and
				// feed ReviseConnectionDataSet.
				AlfaDataSet dsConnectionNodes = this.Cntx.GetDataSet(connectionNodes.RefArray, "Name,Version", "");

				Dictionary<AlfaReference, string> dictConnecitionNodeNames = new Dictionary<AlfaReference, string>();

				AlfaIntArray ia = dsConnectionNodes.GetColIndexes("Name,Version");
				foreach(AlfaDataSetRow row in dsConnectionNodes.Rows)
				{
					AlfaReference iRef = row.Reference;
					AlfaRefImage iImage = row.GetRefImage(ia, " ", true);
					dictConnecitionNodeNames[iRef] = iImage.Image;
				}

				InformationFlowManager.ReviseConnectionDataSet(this.Cntx, dsUsage, dictConnecitionNodeNames);

				AlfaDataSet dsSvcOpIS = InformationFlowManager.GetInterfaceSystemsWithNames(this.Cntx, ifs);

				dsUsage.AddColumn("IF.Source", AlfaValueType.String, false);
				dsUsage.AddColumn("IF.Target", AlfaValueType.String, false);
				dsUsage.AddColumn("IF.IS", AlfaValueType.String, false);

				// dsOutput has dsUsage's columns but no rows. Two group rows, labelled in the
				// operation-name column, become the tree parents.
				AlfaDataSet dsOutput = dsUsage.CreateEmptyCopy(false);
				int caption = dsOutput.GetColIndex(this.serviceOperationClass + ".Name");

				AlfaDataSetRow pRow = dsOutput.AddEmptyRow();
				pRow[caption].Set(SolTr.Translate("Source Interface"));

				AlfaDataSetRow rRow = dsOutput.AddEmptyRow();
				rRow[caption].Set(SolTr.Translate("Target Interface"));

				// Map IF name to SO and Ports
				for (int i = 0; i < dsUsage.Count; i++)
				{
					AlfaReference ifRef = dsUsage[i].Reference;
					AlfaReference ifSourceRef = dsUsage.GetReference(i, "SourceInterface");
					AlfaReference ifTargetRef = dsUsage.GetReference(i, "TargetInterface");

					AlfaDataSet ds = InformationFlowManager.GetInterfaceSystems(dsSvcOpIS, ifRef);

					if(!ifSourceRef.IsEmpty && dictConnecitionNodeNames.TryGetValue(ifSourceRef, out string sIFSource))
					{
						dsUsage.PutValue(i, "IF.Source", sIFSource);
					}
					if(!ifTargetRef.IsEmpty && dictConnecitionNodeNames.TryGetValue(ifTargetRef, out string sIFTarget))
					{
						dsUsage.PutValue(i, "IF.Target", sIFTarget);
					}

					// Collect interface systems
					if(AlfaDataSet.IsNullOrEmpty(ds) == false)
					{
						AlfaStrArray saIS = new AlfaStrArray();
						for (int j = 0; j < ds.Count; j++)
						{
							saIS.Add(ds.GetString(j,"Name"));
						}
						if(saIS.Count > 0 )
						{
							dsUsage.PutValue(i, "IF.IS", new AlfaStrCValue(saIS));
						}
					}

					// Add source or target interface to extra rows
					switch (dsUsage.GetString(i,"InterfaceSystem.InterfaceType",false))
					{
						case "Source":
							pRow.AddRow(dsUsage[i]);
							break;

						case "Target":
							rRow.AddRow(dsUsage[i]);
							break;
					}
				}

				// Headers follow the InformationFlow show properties, with Name forced to the
				// front. The prefix was stripped earlier, so GetColIndex finds them by bare
				// property name.
				saProps = new AlfaStrArray(this.vx.GetClassShowProps(this.ifClass), ',');
				if(saProps.Contains("Name") == false)
				{
					saProps.Insert(0, "Name");
				}

				dsUsage.Info = new AlfaDataSetInfo();
				dsUsage.Info.FixedColCount = this.vx.NumberOfFixedColumns;

				dsUsage.Info.CreateColInfo(SolTr.Translate("Interface Type") + " / " + SolTr.Translate("Technical Service Operation"), caption, 10);

				AlfaClass cl = this.Cntx.FindClassByName(this.ifClass);
				for(int i = 0; i < saProps.Count; ++i)
				{
					AlfaProperty prop = cl.GetProperty(saProps[i]);
					string propCap = Tr.TranslateMM(this.Cntx.GetPropertyCaption(cl, prop, false));
					if(prop.Name == "Name")
					{
						propCap = Tr.TranslateMM(cl.Caption) + " " + propCap;
					}
					int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);

					dsUsage.Info.CreateColInfo(propCap, dsUsage.GetColIndex(saProps[i]), width);
				}

				dsUsage.Info.CreateColInfo(SolTr.Translate("Source Interface"), dsUsage.GetColIndex("IF.Source"), 10);
				dsUsage.Info.CreateColInfo(SolTr.Translate("Target Interface"), dsUsage.GetColIndex("IF.Target"), 10);
				dsUsage.Info.CreateColInfo(SolTr.Translate("Interface Systems"), dsUsage.GetColIndex("IF.IS"), 10);

				// The output shares dsUsage's column info and is shown as a fully expanded tree.
				dsOutput.Info = dsUsage.Info;
				dsOutput.IsTree = true;
				dsOutput.ExpandAllRows();

				anObject.DataSet = dsOutput;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
	}
}
