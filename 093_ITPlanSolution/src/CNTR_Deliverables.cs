/*
 * Lists the deliverables of one contract and shows, for each one, the name of the architecture
 * element it is linked to. OnGetData queries the deliverables and loads all linked elements' names
 * in one call. It copies those names into an added Artifact column, then builds column captions. A
 * guarded pass then replaces raw stereotype values with translated captions.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CNTR_Deliverables : ObjectRelationDataSet
	{
		public CNTR_Deliverables()
			: base()
		{
		}

		#region PresentationObject Functions

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				ReadDefinition(anObject);

				AlfaStrArray cols = new AlfaStrArray(vx.GetClassShowProps("ContractDeliverable"), ',');
				if (cols.Count == 0)
					return;

				// ArchitectureElement is added to the queried columns so the linked element
				// reference is there for the name lookup below.
				cols.Adjoin("ArchitectureElement");
				AlfaSql sql = new AlfaSql("ContractDeliverable", cols.ToCommaString(), cols.ToCommaString());
				sql.Where = "Contract = '" + anObject.BaseReference + "'";
				AlfaDataSet dataSet = Cntx.GetDataSet(sql);

				AlfaRefArray refs = dataSet.GetColumnRefArray("ArchitectureElement");
				// One call fetches the Name of every linked element, instead of one query per row.
				AlfaDataSet artifacts = Cntx.GetDataSet(refs, "Name", "");

				dataSet.AddColumn("Artifact", AlfaValueType.String, false);
				int refCol = dataSet.GetColIndex("ArchitectureElement");
				int artifactCol = dataSet.GetColIndex("Artifact");

				for (int i = 0; i < dataSet.Count; i++)
				{
					AlfaReference aRef = dataSet[i].GetReference(refCol);
					if (!aRef.IsEmpty)
					{
						// Rows with an empty reference, or whose element is not in the fetched
						// set, keep a blank Artifact value.
						int index = artifacts.Rows.IndexOf(aRef);
						if (index != -1)
							dataSet[i][artifactCol].Set(artifacts.GetString(index, "Name"));
					}
				}

				// ---- FIX COLUMN INFO ----
				dataSet.Info = new AlfaDataSetInfo();
				dataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
				AlfaClass cls = Cntx.FindClassByName("ContractDeliverable");
				for (int i = 0; i < dataSet.Columns.Count; i++)
				{
					// The raw ArchitectureElement column gets no column info. Its value is shown
					// through Artifact.
					if (!((string)dataSet.Columns[i]).Equals("ArchitectureElement"))
					{
						AlfaProperty prop = cls.GetProperty((string)dataSet.Columns[i]);

						if (prop != null)
						{
							// The deliverable's Name column gets the fixed deliverable caption and
							// a width of 20.
							if (prop.Name == "Name")
								dataSet.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.ContractDeliverable), i, 20);
							else
								dataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), i, AlfaDataSet.GetDataSetColDefaultWidth(prop));
						}
						else
							dataSet.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.Object), i, 20);
					}
				}

				// workaround, stereotype infos are lost when incremental profile load is used and this PO is opened at start from landscape
				if (dataSet.GetColIndex("Stereotype") > -1)
				{
					try
					{
						// Each stereotype value is replaced with a value that keeps the raw name
						// and adds a translated caption. When no caption is defined, the raw name
						// is used as the caption.
						for (int i = 0; i < dataSet.Count; i++)
						{
							string stereotype = dataSet.GetString(i, "Stereotype");
							if (!string.IsNullOrEmpty(stereotype))
							{
								// determine classes by ermtype entry
								if (cls.Stereotypes.Count > 0)
								{
									AlfaStereotype st = cls.Stereotypes.Find(stereotype);
									if (st != null)
									{
										string caption = !string.IsNullOrEmpty(st.Caption) ? st.Caption : stereotype;
										dataSet.PutValue(i, "Stereotype", new AlfaStrValue(stereotype, Tr.TranslateMM(caption)));
									}
								}
								// determine classes by systemtype entry (stereotype==class name)
								else if (cls.Name == stereotype)
								{
									string caption = !string.IsNullOrEmpty(cls.Caption) ? cls.Caption : stereotype;
									dataSet.PutValue(i, "Stereotype", new AlfaStrValue(stereotype, Tr.TranslateMM(caption)));
								}
							}
						}
					}
					catch (Exception ex)
					{
						// A failure here is only logged, so the data set is still assigned with
						// the stereotype values it already had.
						LogHelper.WriteDebug(LogSubjects.Model, ex.Message, ex);
					}
				}

				((PageableDataSetBasedPO)anObject).DataSet = dataSet;
			}
			catch (Exception e)
			{
				// Any other failure is shown on the caption bar, and the data set is left
				// unassigned.
				anObject.CaptionBarException = e;
			}
		}

		#endregion PresentationObject Functions
	}
}
