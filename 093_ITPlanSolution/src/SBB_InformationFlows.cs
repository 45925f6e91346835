/*
 * Lists the information flows of a system building block in one grid. It runs four queries:
 * outgoing flows to another block or a Peripheral, and incoming flows from another block or a
 * Peripheral. Each result is tagged Outgoing or Incoming in an inserted IFTYPE column and appended
 * into one data set. The two end names are then merged into a single "From->To" column.
 * OnDuplicateInstance fills From and To for the create buttons, or copies an existing flow.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SBB_InformationFlows : ObjectRelationDataSet
	{
		public SBB_InformationFlows()
		{
		}

		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Left null when all four queries return nothing.
				anObject.DataSet = null;

				ReadDefinition(anObject);

				AlfaReference bbRef = anObject.BaseReference;
				// Column order is O1.Name, then O2.Name, then the SBBInformationFlow properties.
				// IFTYPE is later inserted before them at index 0.
				AlfaStrArray flowProps = new AlfaStrArray(vx.GetClassShowProps("SBBInformationFlow"),',');
				flowProps.AddPrefix("SBBInformationFlow.");
				flowProps.Insert(0,"O2.Name");
				flowProps.Insert(0,"O1.Name");

				// The first query result becomes the data set, and each later result is appended
				// to it.
				AlfaDataSet dataSet = null;
				AlfaSql sql;

				sql = new AlfaSql("SBBInformationFlow", flowProps.ToCommaString(), flowProps.ToCommaString() );
				sql.Join = "INNERJOIN SystemBuildingBlock AS O1 ON O1.REFSTR = SBBInformationFlow.From\r\n" +
				"INNERJOIN SystemBuildingBlock AS O2 ON O2.REFSTR = SBBInformationFlow.To\r\n";
				// Outgoing flows are those whose From is this block.
				sql.Where = "O1.REFSTR = '" + bbRef + "'";

				AlfaDataSet outputFlows = Cntx.GetDataSet(sql);
				outputFlows.InsertColumn(0, "IFTYPE", AlfaValueType.String, false);
				outputFlows.SetColumnValue("IFTYPE", SolTr.Translate("Outgoing"));

				if( dataSet == null )
					dataSet = outputFlows;
				else
					dataSet.AddDataSet(outputFlows, false);
	
				sql = new AlfaSql("SBBInformationFlow", flowProps.ToCommaString(), flowProps.ToCommaString() );
				// Same outgoing filter as above, but the target is a Peripheral.
				sql.Join = "INNERJOIN SystemBuildingBlock AS O1 ON O1.REFSTR = SBBInformationFlow.From\r\n" +
					"INNERJOIN Peripheral AS O2 ON O2.REFSTR = SBBInformationFlow.To\r\n";
				sql.Where = "O1.REFSTR = '" + bbRef + "'";

				outputFlows = Cntx.GetDataSet(sql);
				outputFlows.InsertColumn(0, "IFTYPE", AlfaValueType.String, false);
				outputFlows.SetColumnValue("IFTYPE", SolTr.Translate("Outgoing"));

				if( dataSet == null )
					dataSet = outputFlows;
				else
					dataSet.AddDataSet(outputFlows, false);
	
				sql = new AlfaSql("SBBInformationFlow", flowProps.ToCommaString(), flowProps.ToCommaString() );
				sql.Join = "INNERJOIN SystemBuildingBlock AS O1 ON O1.REFSTR = SBBInformationFlow.From\r\n" +
					"INNERJOIN SystemBuildingBlock AS O2 ON O2.REFSTR = SBBInformationFlow.To\r\n";
				// Incoming flows are those whose To is this block.
				sql.Where = "O2.REFSTR = '" + bbRef + "'";

				AlfaDataSet inputFlows = Cntx.GetDataSet(sql);
				inputFlows.InsertColumn(0, "IFTYPE", AlfaValueType.String, false);
				inputFlows.SetColumnValue("IFTYPE", SolTr.Translate("Incoming"));

				if( dataSet == null )
					dataSet = inputFlows;
				else
					dataSet.AddDataSet(inputFlows, false);

				sql = new AlfaSql("SBBInformationFlow", flowProps.ToCommaString(), flowProps.ToCommaString() );
				sql.Join = "INNERJOIN Peripheral AS O1 ON O1.REFSTR = SBBInformationFlow.From\r\n"+
					"INNERJOIN SystemBuildingBlock AS O2 ON O2.REFSTR = SBBInformationFlow.To\r\n";
				sql.Where = "O2.REFSTR = '" + bbRef + "'";

				inputFlows = Cntx.GetDataSet(sql);
				inputFlows.InsertColumn(0, "IFTYPE", AlfaValueType.String, false);
				inputFlows.SetColumnValue("IFTYPE", SolTr.Translate("Incoming"));

				if( dataSet == null )
					dataSet = inputFlows;
				else
					dataSet.AddDataSet(inputFlows, false);

				if(AlfaDataSet.IsNullOrEmpty(dataSet))
					return;

				// The two names are merged into O1.Name with "->", so "A" and "B" become "A->B".
				dataSet.JoinColumns("O1.Name,O2.Name", "O1.Name", "->");

				dataSet.Info = new AlfaDataSetInfo();
				dataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
				dataSet.Info.CreateColInfo(SolTr.Translate("Type"), dataSet.GetColIndex("IFTYPE"), 10);
				dataSet.Info.CreateColInfo(SolTr.Translate("Information Flow"), dataSet.GetColIndex("O1.Name"), 40);

				// The loop starts at 2, past IFTYPE and the merged name column, which already have
				// headers.
				for( int i = 2; i < dataSet.Columns.Count; i++ )
				{
					AlfaStrArray pr = new AlfaStrArray(dataSet.Columns[i], '.');
					if( pr.Count == 2 )
					{
						// The class is found from the column prefix, and columns with an unknown
						// prefix get no header.
						AlfaClass cls = Cntx.FindClassByName(pr[0]);
						if( cls == null )
							continue;

						AlfaProperty prop = cls.GetProperty(pr[1]);
						if( prop != null )
							dataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), i, AlfaDataSet.GetDataSetColDefaultWidth(prop));
					}
				}

				anObject.DataSet = dataSet;
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler","OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Branches on the button name, not on the action name.
				switch(anInfo.Button.Name)
				{
					case "CopyIF":
					{
						// Copies the listed properties and the public properties of the source
						// flow into the new flow.
						Cntx.CopyInstance(aSrcRef, anInfo.Reference, "From,To,Name,Description,BusinessObjects");

						Cntx.CopyInstancePublicProperties(aSrcRef, anInfo.Reference);
						break;
					}
					case "CreateInput":
					{
						// For an input, the picked object is the source and this block is the
						// target. CreateOutput below reverses the two.
						anInfo.Instance.PutValue("From", aSrcRef);
						anInfo.Instance.PutValue("To", anObject.BaseReference);
						break;
					}
					case "CreateOutput":
					{
						anInfo.Instance.PutValue("From", anObject.BaseReference);
						anInfo.Instance.PutValue("To", aSrcRef);
						break;
					}
				}
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error );
			}
		}
	}
}
