/*
 * Builds a comparison report between a platform and the standard platform chosen in the context,
 * laid out as a tier by layer grid. The method first works out two references from the base
 * object: the architecture whose components are read, and the platform whose template supplies the
 * tiers and layers. It then gathers (Component, Tier, Layer) rows for both sides. For each tier
 * and layer pair it lists components found on both sides, only on the first side, or only on the
 * standard side. The caption bar shows how many of the standard's components were matched, as a
 * percentage.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore;
using ObdaLix;

using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PLATCOM_StandardizationReport : AlfaExecutable
	{
		public PLATCOM_StandardizationReport()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaReference appArchRef = anObject.BaseReference;
				// Both references start at the base object; the class checks below change at most
				// one of them.
				AlfaReference platformRef = anObject.BaseReference;
				String className = Cntx.GetClassName(platformRef);
				// Application and component classes keep their own reference as the architecture
				// and point to their linked platform. A platform class keeps itself as the
				// platform and takes its "Object" as the architecture. Any other class uses the
				// base object for both.
				if ((className != "Application") && (className != "Component") && (className != "SolutionApplication") && (className != "SolutionComponent"))
				{
					if ((className == "Platform") || (className == "SolutionPlatform"))
					{
						appArchRef = Cntx.GetRefValue(platformRef, "Object");
					}
				}
				else
				{
					platformRef = Cntx.GetRefValue(platformRef, "Platform");
				}

				// source
				AlfaInstance platformInst = Cntx.GetInstance(platformRef);
				if (platformInst == null)
				{
					return;
				}

				// base or target standard platform
				AlfaReference stdPlatformRef = Cntx.GetRefValue(anObject.ContextReference, "CompareStandardPlatform");
				// A report needs a standard to compare with, so an empty or deleted selection just
				// leaves the object unchanged.
				if (stdPlatformRef.IsEmpty)
				{
					return;
				}
				AlfaInstance stdPlatformInst = Cntx.GetInstance(stdPlatformRef);
				if (stdPlatformInst == null)
				{
					return;
				}

				// components' DS
				AlfaRefArray platformElements = ApplicationManager.GetPlatformComponentsRecursive(Cntx, appArchRef);
				AlfaDataSet AAComponentsDS = Cntx.GetDataSet(platformElements, "Component,Tier,Layer", "");

				platformElements = StandardPlatformManager.GetPlatformElementsRecursive(Cntx, stdPlatformInst.Reference);
				AlfaDataSet stdPlatformDS = Cntx.GetDataSet(platformElements, "Component,Tier,Layer", "");

				// The union of component references from both sides, with empties and repeats
				// removed, is loaded once with name and version. This gives one lookup table for
				// the captions of every row written below.
				platformElements = AAComponentsDS.GetColumnRefArray("Component");
				platformElements.Adjoin(stdPlatformDS.GetColumnRefArray("Component"));
				platformElements.RemoveEmpty();
				platformElements.RemoveDuplications();
				AlfaDataSet componentsDS = Cntx.GetDataSet(platformElements, "Name,Version", "Name,Version");

 				// write result ds
				stdPlatformRef = Cntx.GetRefValue(platformInst, "PlatformTemplate");
				// The tiers and layers come from the template of the first platform, not the
				// standard one. Components placed on a tier or layer outside that template do not
				// appear in the grid.
				AlfaDataSet stdPlatformTemplateDS = Cntx.GetDataSet(stdPlatformRef, "Tiers,Layers", "");
				platformElements = stdPlatformTemplateDS.GetColumnRefArray("Tiers");
				AlfaDataSet tiersDS = Cntx.GetDataSet(platformElements, "Name", "");

				platformElements = stdPlatformTemplateDS.GetColumnRefArray("Layers");
				AlfaDataSet layersDS = Cntx.GetDataSet(platformElements, "Name", "");

				// create result DS, write tier/layer pairs
				String thisCaption = Cntx.GetStrValue(platformInst, "Name");
				// The second column caption joins the standard's name and version with a space,
				// e.g. "Base 2".
				String sndCaption = Cntx.GetStrValue(stdPlatformInst, "Name") + " " + Cntx.GetStrValue(stdPlatformInst, "Version");

				AlfaDataSet resultDS = Cntx.CreateDataSet("", "");
				resultDS.AddColumn("Tier", AlfaValueType.Reference, false);
				resultDS.AddColumn("Layer", AlfaValueType.Reference, false);
				resultDS.AddColumn("Obj1", AlfaValueType.Reference, false);
				resultDS.AddColumn("Obj2", AlfaValueType.Reference, false);
				resultDS.AddColumn("Equal", AlfaValueType.Boolean, false);

				int intersectionCount = 0;
				int propertyCount = 0;

				for (int i = 0; i < tiersDS.Count; i++)
				{
					AlfaReference tierRef = tiersDS[i].Reference;
					// Each tier gets a header row keyed by the tier reference with only the Tier
					// cell filled. Each layer under it gets a similar row with only the Layer cell
					// filled. Component rows follow under each layer.
					resultDS.AddEmptyRow(tierRef)[resultDS.Columns.IndexOf("Tier")].Set(tiersDS.GetString(i, "Name"));
					for (int j = 0; j < layersDS.Count; j++)
					{
						AlfaReference layerRef = layersDS[j].Reference;
						resultDS.AddEmptyRow(layerRef)[resultDS.Columns.IndexOf("Layer")].Set(layersDS.GetString(j, "Name"));

						// create material DSs
						AlfaRefArray thisComponentsList = new AlfaRefArray();
						for (int k = 0; k < AAComponentsDS.Count; k++)
						{
							// A component belongs to the current cell only when both its tier and
							// its layer match the loop's references.
							if (tierRef.Equals(AAComponentsDS.GetReference(k, "Tier")) && layerRef.Equals(AAComponentsDS.GetReference(k, "Layer")))
							{
								thisComponentsList.Adjoin(AAComponentsDS.GetReference(k, "Component"));
							}
						}
						AlfaRefArray sndComponentsList = new AlfaRefArray();
						for (int k = 0; k < stdPlatformDS.Count; k++)
						{
							if (tierRef.Equals(stdPlatformDS.GetReference(k, "Tier")) && layerRef.Equals(stdPlatformDS.GetReference(k, "Layer")))
							{
								sndComponentsList.Adjoin(stdPlatformDS.GetReference(k, "Component"));
							}
						}

						// fill internal things
						AlfaRefArray comparisonResults = thisComponentsList.Intersection(sndComponentsList);
						// propertyCount sums the standard side's components over all cells, so the
						// rate measures coverage of the standard. Components only on the first
						// side do not lower it.
						intersectionCount += comparisonResults.Count;
						propertyCount += sndComponentsList.Count;
						for (int k = 0; k < comparisonResults.Count; k++)
						{
							// Components missing from the lookup table are skipped silently (row
							// is -1).
							int row = componentsDS.Rows.IndexOf(comparisonResults[k]);
							if (row != -1)
							{
								AlfaDataSetRow resultDSRow = resultDS.AddEmptyRow(componentsDS[row].Reference);
								// A match writes the same "Name Version" text into both object
								// columns and marks Equal true.
								resultDSRow[resultDS.Columns.IndexOf("Obj1")].Set(componentsDS.GetCombinedString(row, "Name,Version", " ", true));
								resultDSRow[resultDS.Columns.IndexOf("Obj2")].Set(componentsDS.GetCombinedString(row, "Name,Version", " ", true));
								resultDSRow[resultDS.Columns.IndexOf("Equal")].Set(true);
							}
						}

						// fill things not in second one
						comparisonResults = thisComponentsList.Difference(sndComponentsList);
						for (int k = 0; k < comparisonResults.Count; k++)
						{
							int row = componentsDS.Rows.IndexOf(comparisonResults[k]);
							if (row != -1)
							{
								AlfaDataSetRow resultDSRow = resultDS.AddEmptyRow(componentsDS[row].Reference);
								resultDSRow[resultDS.Columns.IndexOf("Obj1")].Set(componentsDS.GetCombinedString(row, "Name,Version", " ", true));
							}
						}

						// fill things not in this one
						comparisonResults = sndComponentsList.Difference(thisComponentsList);
						for (int k = 0; k < comparisonResults.Count; k++)
						{
							int row = componentsDS.Rows.IndexOf(comparisonResults[k]);
							if (row != -1)
							{
								AlfaDataSetRow resultDSRow = resultDS.AddEmptyRow(componentsDS[row].Reference);
								resultDSRow[resultDS.Columns.IndexOf("Obj2")].Set(componentsDS.GetCombinedString(row, "Name,Version", " ", true));
							}
						}
					}
				}

				// apply datasetinfo
				resultDS.Info = new AlfaDataSetInfo();
				AlfaDataSetColInfo colInfo = resultDS.Info.CreateColInfo(SolTr.Translate("Tier"), 0);
				colInfo.Height = 3;
				resultDS.Info.CreateColInfo(SolTr.Translate("Layer"), 1);
				resultDS.Info.CreateColInfo(thisCaption, 2);
				resultDS.Info.CreateColInfo(sndCaption, 3);
				resultDS.Info.CreateColInfo(SolTr.Translate("Equal"), 4);

				// fill object
				((PageableDataSetBasedPO) anObject).DataSet = resultDS;
				Double matchRate = 0.0;
				// Worked example: 3 matched of 4 standard components gives 3 / 4 * 100 = 75, shown
				// as "75.00%". When the standard side has no components in any cell, the rate
				// stays 0.
				if (propertyCount != 0)
				{
					matchRate = (Convert.ToDouble(intersectionCount) / Convert.ToDouble(propertyCount)) * 100;
				}
				anObject.CaptionBarString = SolTr.Translate("Match with Selected Standard Platform: ") + matchRate.ToString("F2") + "%";
			}
			catch (Exception ex)
			{
				// Any exception is reported through the object's error state instead of being
				// thrown to the caller.
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
