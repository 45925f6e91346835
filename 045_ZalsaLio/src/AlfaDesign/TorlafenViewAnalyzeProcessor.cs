/*
 * Reads a ViewAnalyzer export spreadsheet and removes each model object it flags from the view
 * manager of a model source. DeleteNotUsedObjectFromExcel checks the file, reads it into a data
 * set and passes it to ProcessDataSet. ProcessDataSet picks the flagged rows and hands each type
 * and name to Delete, which routes by type string to a method that removes the first object with
 * that name from one collection. The shared bChanged flag records whether any removal happened,
 * and the public method returns it.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Excel;
using BellaTra;

using System.IO;

namespace AlfaDesign
{
    /// <summary>
    /// To be useable on another Computer
    /// Requirement: Use TorlafenViewAnalyzer
    /// </summary>
    internal class AlfaViewAnalyzeProcessor
    {
        private AlfaCore.AlfaModelSource ms;
        /// <summary>
        /// Taken from the model source once in the constructor; every Delete method searches and
        /// removes through this manager.
        /// </summary>
        private AlfaCore.AlfaViewManager vm;
        /// <summary>
        /// Set to true on the first removal and never reset, so a later call on the same instance
        /// still returns true.
        /// </summary>
        private bool bChanged;

        public AlfaViewAnalyzeProcessor(AlfaCore.AlfaModelSource aMS)
        {
            this.ms = aMS;
            this.vm = aMS.ViewManager;
        }

        /// <summary>
        /// Returns true if this call or an earlier call on this instance removed at least one
        /// object.
        /// </summary>
        public bool DeleteNotUsedObjectFromExcel(string aFilePath)
        {
            FileInfo fi = new FileInfo(aFilePath);

            // The comparison is exact and case-sensitive, so "a.xls" passes while "a.XLS" and
            // "a.xlsx" go to the error branch.
            if (fi.Exists && fi.Extension == ".xls")
            {
                AlfaExcelImport excImp = new AlfaExcelImport();
                AlfaDataSet ds = excImp.ReadDataSet(aFilePath);

                this.ProcessDataSet(ds);
            }
            else
            {
                // Nothing is read or removed on this path, and the return value is just the
                // current flag.
                AlfaGui.ShowError("The supplied file does not seem to be a valid ViewAnalyzer export file!");
            }

            return bChanged;
        }

        private void ProcessDataSet(AlfaDataSet aDataSet)
        {
            string name = "";
            string objectType = "";


            for (int i = 0; i < aDataSet.Rows.Count; i++)
            {
                AlfaDataSetRow row = aDataSet.Rows[i];

                // Column 2 is the flag, checked case-insensitively by prefix, so "TRUE" and "True
                // " both select the row and "false" skips it.
                if (row.Values[2].Datum.ToString().ToLowerInvariant().StartsWith("true"))
                {
                    // Column 1 holds the object name and column 0 its type string.
                    name = row.Values[1].Datum.ToString();
                    objectType = row.Values[0].Datum.ToString();

                    this.Delete(name, objectType);
                }
            }
        }

        /// <summary>
        /// The type must match one of the case labels exactly; "EditView" and "Editor" both search
        /// the edit views.
        /// </summary>
        private void Delete(string anElementName, string anElementType)
        {
            switch (anElementType)
            {
                case "Application":
                    this.DeleteApplication(anElementName);
                    break;
                case "BusinessFunction":
                    this.DeleteBusinessFunction(anElementName);
                    break;
                case "View":
                    this.DeleteView(anElementName);
                    break;
                case "Explorer":
                    this.DeleteExplorer(anElementName);
                    break;
                case "ObjectView":
                    this.DeleteObjectView(anElementName);
                    break;
                case "WorkSpace":
                    this.DeleteWorkSpace(anElementName);
                    break;
                case "EditView":
                case "Editor":
                    this.DeleteEditView(anElementName);
                    break;
                case "PresentationObject":
                    this.DeletePresentationObject(anElementName);
                    break;

                // Unknown type strings are skipped silently and leave the flag unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Only the first application with an exactly equal name is removed; if no name matches,
        /// nothing changes.
        /// </summary>
        private void DeleteApplication(string aName)
        {
            for (int i = 0; i < vm.Applications.Count; i++)
            {
                AlfaAppDef def = vm.Applications[i];

                if (def.Name == aName)
                {
                    // Removing inside the index loop is fine because both branches below leave the
                    // loop right away, so the shifted indices are never used.
                    vm.RemoveObject(def);

                    // If the flag is already true, the loop ends here and the method returns with
                    // one object removed.
                    if (bChanged)
                        break;

                    this.bChanged = true;

                    // Returning here means a second object with the same name stays in the model.
                    return;
                }
            }
        }

        /// <summary>
        /// Same first-match removal as DeleteApplication, applied to business functions.
        /// </summary>
        private void DeleteBusinessFunction(string aName)
        {
            for (int i = 0; i < vm.BusinessFunctions.Count; i++)
            {
                AlfaBFunction def = vm.BusinessFunctions[i];

                if (def.Name == aName)
                {
                    vm.RemoveObject(def);

                    if (bChanged)
                        break;

                    this.bChanged = true;

                    return;
                }
            }
        }

        /// <summary>
        /// Same first-match removal, applied to views.
        /// </summary>
        private void DeleteView(string aName)
        {
            for (int i = 0; i < vm.Views.Count; i++)
            {
                AlfaViewDef def = vm.Views[i];

                if (def.Name == aName)
                {
                    vm.RemoveObject(def);

                    if (bChanged)
                        break;

                    this.bChanged = true;

                    return;
                }
            }
        }

        /// <summary>
        /// Same first-match removal, applied to explorers.
        /// </summary>
        private void DeleteExplorer(string aName)
        {
            for (int i = 0; i < vm.Explorers.Count; i++)
            {
                AlfaExplorerDef def = vm.Explorers[i];

                if (def.Name == aName)
                {
                    vm.RemoveObject(def);

                    if (bChanged)
                        break;

                    this.bChanged = true;

                    return;
                }
            }
        }

        /// <summary>
        /// Same first-match removal, applied to object views.
        /// </summary>
        private void DeleteObjectView(string aName)
        {
            for (int i = 0; i < vm.ObjectViews.Count; i++)
            {
                AlfaObjectViewDef def = vm.ObjectViews[i];

                if (def.Name == aName)
                {
                    vm.RemoveObject(def);

                    if (bChanged)
                        break;

                    this.bChanged = true;

                    return;
                }
            }
        }

        /// <summary>
        /// Same first-match removal, applied to workspaces.
        /// </summary>
        private void DeleteWorkSpace(string aName)
        {
            for (int i = 0; i < vm.WorkSpaces.Count; i++)
            {
                AlfaWorkSpaceDef def = vm.WorkSpaces[i];

                if (def.Name == aName)
                {
                    vm.RemoveObject(def);

                    if (bChanged)
                        break;

                    this.bChanged = true;

                    return;
                }
            }
        }

        /// <summary>
        /// Searches the edit views collection, whose items are view definitions like those of
        /// DeleteView.
        /// </summary>
        private void DeleteEditView(string aName)
        {
            for (int i = 0; i < vm.EditViews.Count; i++)
            {
                AlfaViewDef def = vm.EditViews[i];

                if (def.Name == aName)
                {
                    vm.RemoveObject(def);

                    if (bChanged)
                        break;

                    this.bChanged = true;

                    return;
                }
            }
        }

        /// <summary>
        /// Same first-match removal, applied to presentations.
        /// </summary>
        private  void DeletePresentationObject(string aName)
        {
            for (int i = 0; i < vm.Presentations.Count; i++)
            {
                AlfaPresentationDef def = vm.Presentations[i];

                if (def.Name == aName)
                {
                    vm.RemoveObject(def);

                    if (bChanged)
                        break;

                    this.bChanged = true;

                    return;
                }
            }
        }
    }
}
