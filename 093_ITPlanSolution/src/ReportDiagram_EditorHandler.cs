/*
 * Drives the editor for a report diagram instance. It offers a choice of diagram definitions and
 * allows that choice only while the instance is new. On confirmation it records the chosen
 * definition's caption, and for a new instance whose definition has queries it creates and saves a
 * runtime diagram tied to the instance. OnEnterView fills the two fields read later, the
 * new-instance flag and the definitions passed in the view's globals under "AvailableDefs", so it
 * must run first.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
#pragma warning disable 1591.

namespace ITPlanSolution
{
        // This class is referenced from Alfa
        [AlfaClass("EditorHandler")]
        public class ReportDiagram_EditorHandler : AlfaExecutable
        {
           	/// <summary>
           	/// Definitions offered in the list; null when the global is missing or of another type,
           	/// in which case only the current value is listed.
           	/// </summary>
           	private AlfaDiagramDescriptionArray availableDefs;
			/// <summary>
			/// Recorded on entry, because a diagram is created on exit only for an instance that
			/// was new when the view opened.
			/// </summary>
			private bool bIsInstanceNew;

			public ReportDiagram_EditorHandler()
			{
			}

			[AlfaMethod("EditorHandler", "OnEnterView")]
            public void OnEnterView(IAlfaView aView)
            {
                try
                {
					bIsInstanceNew = Cntx.IsInstanceNew(aView.BaseReference);
					availableDefs = aView.Globals["AvailableDefs"] as AlfaDiagramDescriptionArray;
                    IAlfaControl aNameCtrl = aView.FindControl("DIAGRAMDEF");
                    if(aNameCtrl != null)
                        aNameCtrl.Enabled = bIsInstanceNew;
                }
                catch (Exception e)
                {
                    aView.ErrorState.Set(e, AppError.Error);
                }
            }

			[AlfaMethod("EditorHandler", "OnGetControlData")]
            public void OnGetDiagramDefs(IAlfaView aView, IAlfaControl aCtrl)
            {
                try
                {
					// The full definition dictionary is used only to caption a current value that
					// is not among the offered definitions.
					Dictionary<string, AlfaDiagramDescription> availableDiags = Cntx.ModelSource.DiagramManager.GetDescriptionDictionary();
                    string sDefName = Cntx.GetStrValue(aView.BaseReference, "DIAGRAMDEF");
					AlfaDataSet ds = Cntx.CreateDataSet();
					ds.AddColumn("Name", AlfaValueType.String, false);
					var found = false;

					if(availableDefs != null)
					{
						foreach(var desc in availableDefs)
						{
							var row = ds.AddEmptyRow();
							row[0].Set(desc.Name);
							row[0].TranslatedDatum = Tr.TranslateMM(desc.Caption);
							if(desc.Name == sDefName)
								found = true;
						}
					}
					// Keeps a stored definition selectable even when it is not offered. For
					// example, with A and B offered and C stored, the rows become A, B, C and an
					// empty row, with C shown by its caption if the dictionary knows it and by its
					// name otherwise.
					if(!found && sDefName != "")
					{
						string sName = sDefName;
						if(availableDiags.TryGetValue(sDefName, out AlfaDiagramDescription desc))
							sName = Tr.TranslateMM(desc.Caption);
						var row = ds.AddEmptyRow();
						row[0].Set(sDefName);
						row[0].TranslatedDatum = sName;
					}
					// The empty row lets no definition be chosen, and rows are sorted by Name
					// before the current value is selected.
					ds.AddEmptyRow();
					ds.SortColumns.Add("Name");
					ds.Sort();
					ds.Select(sDefName, true);
					aCtrl.DataSet = ds;
                }
                catch (Exception e)
                {
                    aView.ErrorState.Set(e, AppError.Error);
                }
            }

            [AlfaMethod("EditorHandler", "OnExitView")]
            public void OnExitView(IAlfaView aView, Boolean bRes)
            {
                if (!bRes)
                    return;
                try
                {
					AlfaInstance instance = Cntx.GetInstance(aView.BaseReference);
					string sDefName = Cntx.GetStrValue(instance, "DIAGRAMDEF");
                    // A definition name the dictionary does not know leaves the instance unchanged
                    // here.
                    if (Cntx.ModelSource.DiagramManager.GetDescriptionDictionary().TryGetValue(sDefName, out AlfaDiagramDescription aDesc))
                    {
						Cntx.PutValue(aView.BaseReference, "DIAGRAMDEF_CAPTION", aDesc.Caption);
						// 228291_creación al generar report
						if (bIsInstanceNew && aDesc.Queries.Count > 0)
						{
							// NAME is copied before the diagram is created and put back
							// afterwards, so the entered name survives whatever creation and
							// saving do to it.
							var aValue = instance.GetValue("NAME").GetCopy();
							AlfaDiagramManager dManager = Cntx.ModelSource.DiagramManager;
							AlfaDiagramCreateInfo info = new AlfaDiagramOperationInfo().CreateInfo;
							info.DiagramClass = "ReportDiagram";
							info.DiagramName = "";
							info.DiagramDef = sDefName;
							// The diagram is based on the MASTEROBJECT reference and then given
							// the view's reference before saving, so the saved diagram belongs to
							// this instance.
							info.BaseReference = Cntx.GetRefValue(instance, "MASTEROBJECT");
							AlfaDiagram diagram = dManager.CreateNewDiagram(info, Cntx.ModelSource);
							diagram.Reference = aView.BaseReference;
							dManager.SaveRuntimeDiagram(diagram, Cntx.ModelSource);
							instance.PutValue("NAME", aValue);
						}
					}
				}
                catch (Exception e)
                {
                    aView.ErrorState.Set(e, AppError.Error);
                }
            }
        }
}
#pragma warning restore 1591.
