/*
 * Builds a matrix that compares the components of a chosen master application with those of the
 * other applications in an application group. The master comes from the view's edtMaster context
 * value and the group from the matrix's base reference; two SQL queries fetch the master's
 * components and the other applications' components. Row 0 holds the master's component headers,
 * column 0 the application names, and column 1 gathers components the master does not have.
 * SetItemAttributes gives the items the stereotype, colours and picture configured for their
 * class.
 */
using System;
using System.Collections;

using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Drawing;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class APP_PlatformComparison_ViewHandler : AlfaExecutable
    {
        public APP_PlatformComparison_ViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetReport(AlfaMatrix aMatrix)
        {
            try
            {
                AlfaReference master = aMatrix.View.GetCntxRefValue("edtMaster");
                // Without a master nothing is built and the matrix is left as it is.
                if (master.IsEmpty)
                {
                    return;
                }

                string sql = @"SELECT COMP.REFSTR COMPREF, COMP.NAME COMPNAME, COMP.VERSION COMPVER, COMP.STEREOTYPE COMPSTEREOTYPE, APP.REFSTR APPREF, APP.NAME APPNAME, APP.VERSION APPVER, APP.STEREOTYPE APPSTEREOTYPE
FROM COMPONENT COMP
INNER JOIN LOCALCOMPONENT LCOMP ON LCOMP.COMPONENT = COMP.REFSTR AND LCOMP.OWNER = '{0}'
INNER JOIN APPLICATION APP ON LCOMP.OWNER = APP.REFSTR AND LCOMP.OWNER = '{0}'
ORDER BY COMP.NAME, COMP.VERSION";

                // Both {0} placeholders receive the same master reference, with single quotes
                // doubled for the SQL literal.
                sql = string.Format(sql, master.ToString().Replace("'", "''"));

                AlfaDataSet masterComponents = Cntx.ModelSource.GetDataSetSql(sql);
                if (AlfaDataSet.IsNullOrEmpty(masterComponents))
                {
                    // Nothing to compare with
                    return;
                }

                AlfaRefArray apps = new AlfaRefArray();

                // Only an ApplicationGroup base supplies applications; for any other class apps
                // stays empty, compatibleComponents stays null and the method returns below.
                if (Cntx.GetClassName(aMatrix.BaseReference) == "ApplicationGroup")
                {
                    apps = Cntx.GetRefArrayValue(aMatrix.BaseReference, "Applications");
                }

                AlfaDataSet compatibleComponents = null;

                // The master is taken out so it is not compared with itself.
                apps.Remove(master);
                if (apps.Count > 0)
                {
                    sql = @"SELECT COMP.REFSTR COMPREF, COMP.NAME COMPNAME, COMP.VERSION COMPVER, COMP.STEREOTYPE COMPSTEREOTYPE, APP.REFSTR APPREF, APP.NAME APPNAME, APP.VERSION APPVER, APP.STEREOTYPE APPSTEREOTYPE
FROM COMPONENT COMP
INNER JOIN LOCALCOMPONENT LCOMP ON LCOMP.COMPONENT = COMP.REFSTR
INNER JOIN APPLICATION APP ON LCOMP.OWNER = APP.REFSTR
WHERE APP.REFSTR IN {0}
ORDER BY APP.NAME, APP.VERSION, COMP.NAME, COMP.VERSION";
                    sql = string.Format(sql, apps.ToString_NativeSql());
                    compatibleComponents = Cntx.ModelSource.GetDataSetSql(sql);
                }
                if (AlfaDataSet.IsNullOrEmpty(compatibleComponents))
                {
                    // Nothing to compare with
                    return;
                }

                AlfaClass appClass = Cntx.FindClassByName("Application");
                AlfaClass compClass = Cntx.FindClassByName("Component");

                // Rows come from the applications that actually own components, each once; an
                // application's matrix row is its position in this array plus one.
                apps = compatibleComponents.GetColumnRefArray("APPREF");
                apps.RemoveDuplications();

                // Size takes width then height: columns are the master's component rows plus two,
                // rows are the applications plus one. For example 3 master components and 2 other
                // applications give 5 columns by 3 rows: column 0 for names, column 1 for
                // non-standard components, columns 2 to 4 for the master's components.
                aMatrix.MatrixSize = new Size(masterComponents.Count + 2, apps.Count + 1);
                aMatrix.FixedColCount = 1;
                aMatrix.FixedRowCount = 1;

                AlfaMatrixItem item = null;

                // Add header for 1 column 
                AlfaReference appRef = masterComponents.GetReference(0, "APPREF");
                // Every row of masterComponents carries the master application, since the query
                // filters on it, so row 0 supplies the top-left header.
                string name = masterComponents.GetCombinedString(0, "APPNAME,APPVER", " .v", true);
                item = aMatrix.CreateItem(0, 0, new AlfaRefImage(appRef, name));
                string stereo = masterComponents.GetString(0, "APPSTEREOTYPE");
                item.Stereotype = appClass.GetStereotypeIndex(stereo);

                SetItemAttributes(item, stereo);

                // Add header for 1 column 
                item = aMatrix.CreateItem(0, 1, SolTr.Translate("Non-Standard Component"));

                // Maps each master component reference to its column; a component met twice keeps
                // the column of its first row.
                Hashtable masterComponentIndices = new Hashtable();

                // Add headers for 1 row
                for (int i = 0; i < masterComponents.Count; i++)
                {
                    AlfaReference componentRef = masterComponents.GetReference(i, "COMPREF");
                    if (!masterComponentIndices.ContainsKey(componentRef))
                    {
                        name = masterComponents.GetCombinedString(i, "COMPNAME,COMPVER", " .v", true);
                        item = aMatrix.CreateItem(0, i + 2, new AlfaRefImage(componentRef, name));
                        stereo = masterComponents.GetString(i, "COMPSTEREOTYPE");
                        SetItemAttributes(item, stereo);

                        masterComponentIndices[componentRef] = i + 2;
                    }
                }

                Hashtable cachedApps = new Hashtable();
                Hashtable cachedMatrixItems = new Hashtable();

                for (int i = 0; i < compatibleComponents.Count; i++)
                {
                    appRef = compatibleComponents.GetReference(i, "APPREF");
                    name = compatibleComponents.GetCombinedString(i, "APPNAME,APPVER", " .v", true);

                    int rowIndex = apps.IndexOf(appRef) + 1;

                    // An application's name repeats on each of its component rows, so its row
                    // header is created only the first time the application is met.
                    if (!cachedApps.ContainsKey(appRef))
                    {
                        cachedApps[appRef] = appRef;
                        item = aMatrix.CreateItem(rowIndex, 0, new AlfaRefImage(appRef, name));
                        stereo = compatibleComponents.GetString(i, "APPSTEREOTYPE");
                        item.Stereotype = appClass.GetStereotypeIndex(stereo);

                        SetItemAttributes(item, stereo);
                    }

                    AlfaReference componentRef = compatibleComponents.GetReference(i, "COMPREF");
                    name = compatibleComponents.GetCombinedString(i, "COMPNAME,COMPVER", " .v", true);

                    // The key joins application and component, so a pair returned twice creates
                    // only one cell.
                    string cellKey = appRef + "_" + componentRef;
                    if (!cachedMatrixItems.ContainsKey(cellKey))
                    {
                        cachedMatrixItems[cellKey] = componentRef;
                        // A component the master does not use has no entry here and goes to column
                        // 1, the Non-Standard Component column; all such components of one
                        // application share that cell.
                        object tmp = masterComponentIndices[componentRef];
                        int colIndex = 1;
                        if (tmp != null)
                            colIndex = (int)tmp;

                        item = aMatrix.CreateItem(rowIndex, colIndex, new AlfaRefImage(componentRef, name));
                        stereo = compatibleComponents.GetString(i, "COMPSTEREOTYPE");

                        SetItemAttributes(item, stereo);
                    }
                }
            }
            catch (Exception aErr)
            {
                aMatrix.ErrorState.Set(aErr, AppError.Error);
            }
        }

        /// <summary>
        /// Looks up the class of the item's reference and copies background, foreground and picture
        /// from the solution's class settings; returns without changes when the class is unknown.
        /// </summary>
        public void SetItemAttributes(AlfaMatrixItem anItem, string aStereotype)
        {
            AlfaClass objectClass = Cntx.FindClassById(anItem.Reference.ClassId);

            if (objectClass == null)
                return;

            // With a stereotype the settings are looked up under ClassName:Stereotype and the
            // item's stereotype index is set; without one the plain class name is used. Colours
            // and picture change only when settings are found.
            if (!String.IsNullOrEmpty(aStereotype))
            {
                AlfaClassSettings settings = Cntx.ModelSource.Solution.GetClassSettings(objectClass.Name + ":" + aStereotype, false);
                anItem.Stereotype = objectClass.GetStereotypeIndex(aStereotype);
                if (settings != null)
                {
                    anItem.BColor = settings.BackColor;
                    anItem.FColor = settings.ForeColor;
                    anItem.Picture = settings.Picture;
                }
            }
            else
            {
                AlfaClassSettings settings = Cntx.ModelSource.Solution.GetClassSettings(objectClass.Name, false);
                if (settings != null)
                {
                    anItem.BColor = settings.BackColor;
                    anItem.FColor = settings.ForeColor;
                    anItem.Picture = settings.Picture;
                }
            }
        }
    }
} //namespace
