/*
 * Builds and serves "DomainFunctionDiagram" diagrams that belong to a base object. It lists them,
 * links newly created ones to that object, and supplies the data needed to open one. New diagrams
 * get a generated layout: the base object's "ConsistsOf" items become group boxes sized to hold
 * their contents, and the business functions whose Domain contains the base object are placed in
 * rows beneath them. CreatePrimaryDiagram and OnCreateInstance both add the
 * "Diagrams"/"MASTEROBJECT" relation pair and then call the reference overload of
 * CreateDiagramContent. That overload loads the runtime diagram, fills it through the diagram
 * overload, and saves it.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Drawing;

namespace ITPlanSolution
{
    /// <summary>
    /// Presentation handler whose methods are bound to presentation events through the AlfaMethod
    /// attributes.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DOM_DiagramsDataSet : ObjectDiagramsDataSet
    {
        public DOM_DiagramsDataSet() { }

        /// <summary>
        /// Fills the presentation with the "DomainFunctionDiagram" diagrams of the base object.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so if the lookup throws, the presentation shows no data and the
                // error goes to ErrorState.
                anObject.DataSet = null;

                anObject.DataSet = GetOtherDiagramsDataSet("DomainFunctionDiagram", anObject.BaseReference);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Links the newly created diagram instance to the base object and generates its initial
        /// content.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference objRef = anObject.BaseReference;
                // The relation is written in both directions: the base object lists the diagram
                // under "Diagrams", and the diagram points back through "MASTEROBJECT".
                base.Cntx.AddRelation(objRef, "Diagrams", anInfo.Reference);
                base.Cntx.AddRelation(anInfo.Reference, "MASTEROBJECT", objRef);

                CreateDiagramContent(Cntx, anInfo.Reference, objRef);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Sets anInfo.Parameters to plain-mode open data for the chosen diagram; an empty
        /// reference leaves the parameters unchanged.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnOpenPresentationDiagram")]
        public void OnOpenDiagram(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference diagRef = anInfo.Reference;
                if (!diagRef.IsEmpty)
                    anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, diagRef, AlfaDiagramOpenInfo.OpenMode.Plain);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Creates the object's primary diagram inside one transaction and returns its reference.
        /// AlfaReference.Empty is returned when CreateInstance yields null.
        /// </summary>
        internal static AlfaReference CreatePrimaryDiagram(IAlfaContext aCntx, AlfaReference aBaseRef)
        {
            AlfaReference diagramRef = AlfaReference.Empty;
            bool success = false;
            // Everything below, the instance, relations, name and content, is committed together
            // or not at all.
            aCntx.StartTransaction();
            try
            {
                AlfaInstance diagram = aCntx.CreateInstance("DomainFunctionDiagram");
                if (diagram != null)
                {
                    diagramRef = diagram.Reference;

                    aCntx.AddRelation(aBaseRef, "Diagrams", diagramRef);
                    aCntx.AddRelation(diagramRef, "MASTEROBJECT", aBaseRef);
                    // Marks this diagram as the object's primary one, as opposed to diagrams
                    // created through OnCreateInstance.
                    diagram.PutValue("PRIMARY", true);

                    String busObjectName = aCntx.GetInstanceImage(aBaseRef);
                    diagram.PutValue("NAME", busObjectName);

                    CreateDiagramContent(aCntx, diagramRef, aBaseRef);

                    success = true;
                }
            }
            finally
            {
                // Commits only when every step succeeded; an exception or a null instance leaves
                // success false.
                aCntx.EndTransaction(success);
            }
            return diagramRef;
        }

        /// <summary>
        /// Loads the runtime form of a stored diagram, lays it out for the base object, then saves
        /// it back and disposes of it.
        /// </summary>
        internal static void CreateDiagramContent(IAlfaContext aCntx, AlfaReference aDiagramRef, AlfaReference aBaseRef)
        {
            AlfaModelSource src = aCntx.ModelSource;
            // A default draw state must exist before user items can be added by the other
            // overload.
            AlfaDiagram diagram = src.DiagramManager.LoadRuntimeDiagram(aDiagramRef, src);
            diagram.CreateDefaultDrawState(src.GuiScheme);

            CreateDiagramContent(aCntx, diagram, aBaseRef);

            src.DiagramManager.SaveRuntimeDiagram(diagram, src);
            diagram.Dispose();
        }

        /// <summary>
        /// Generates the layout: one group box per "ConsistsOf" item, followed by rows of the
        /// business functions whose Domain contains the base object. The page format is then
        /// enlarged when the content exceeds the initial frame.
        /// </summary>
        internal static void CreateDiagramContent(IAlfaContext aCntx, AlfaDiagram aDiagram, AlfaReference aBaseRef)
        {
            AlfaModelSource src = aCntx.ModelSource;
            // These child items, ordered by LevelIDNum, become the group boxes.
            AlfaRefArray funcRefs = aCntx.GetRefArrayValue(aBaseRef, "ConsistsOf");

            //get function items
            AlfaDataSet functions = aCntx.GetDataSet(funcRefs,
                "LevelIDNum,LevelID,ConsistsOf",
                "LevelIDNum");
            AlfaSql sql = null;
            AlfaDataSet funcCaps = null;
            // The query runs only when there are children; with none, funcCaps stays null and no
            // grouping is done.
            if (funcRefs.Count > 0)
            {
                sql = new AlfaSql("BusinessFunction", "LevelIDNum,LevelID,Name,Domain", "LevelIDNum");
                sql.Where = "Domain CONTAINSOR '" + funcRefs.ToCommaString() + "'";
                funcCaps = aCntx.GetDataSet(sql);
                funcCaps.RemoveColumn("LevelIDNum");
            }

            // Maps each reference returned for a function row's "Domain" column to the functions
            // under it. This mapping is used only to count how much each group box must hold.
            Hashtable groups = new Hashtable();
            if (funcCaps != null)
            {
                for (int i = 0; i < funcCaps.Count; i++)
                {
                    AlfaReference domainRef = funcCaps.GetReference(i, "Domain");

                    AlfaRefArray aRefs = (AlfaRefArray)groups[domainRef];
                    if (aRefs == null)
                    {
                        aRefs = new AlfaRefArray();
                        groups.Add(domainRef, aRefs);
                    }
                    aRefs.Adjoin(funcCaps[i].Reference);
                }
            }

            // Independent of the grouping above: these are the functions whose Domain contains the
            // base object itself. They are laid out as loose items.
            sql = new AlfaSql("BusinessFunction", "LevelIDNum,LevelID,Name,Domain", "LevelIDNum");
            sql.Where = "Domain CONTAINS '" + aBaseRef + "'";
            funcCaps = aCntx.GetDataSet(sql);
            funcCaps.RemoveColumn("LevelIDNum");

            //create cap groups
            if (functions.Count == 0 && funcCaps.Count == 0)
                return;

            // Reached only when there is at least one child or one function; otherwise the diagram
            // is left untouched.
            String sName = aCntx.GetStrValue(aBaseRef, "Name");
            aDiagram.Name = sName;
            aDiagram.Landscape = true;
            aDiagram.SetDefaultFormat();

            //calculations
            Size funcSize = new Size(50, 29);
            // Item sizes come from the "DomainItems" diagram templates when they exist, falling
            // back to 50x29.
            AlfaDiagram funcDiagram = src.DiagramManager.GetDiagram("DomainItems", "BusinessFunction");
            if (funcDiagram != null)
                funcSize = funcDiagram.FormatSize;

            Size groupSize = new Size(50, 29);
            funcDiagram = src.DiagramManager.GetDiagram("DomainItems", "Domain");
            if (funcDiagram != null)
                groupSize = funcDiagram.FormatSize;

            Point pp = new Point(1, 1);
            Point np = pp;

            // xMax and yMax start at the initial frame size and only grow as items are placed past
            // it.
            Size initFrameSize = aDiagram.GetLogInitSize();
            int xMax = initFrameSize.Width;
            int yMax = initFrameSize.Height;

            AlfaDPoint dp = new AlfaDPoint(0, 0);
            AlfaDiagramUserItemArray domItems = new AlfaDiagramUserItemArray();
            // Column count passed to ActualizeGroups; it stays 4 unless the child counts below
            // replace it.
            int groupColumns = 4;

            //create items
            if (functions.Count > 0)
            {
                int max = 0;
                for (int i = 0; i < functions.Count; i++)
                {
                    int count = 0;
                    AlfaRefArray fnRefs = functions.GetRefArray(i, "ConsistsOf");
                    count = fnRefs.Count;

                    // A group's load is its own "ConsistsOf" count plus the functions grouped
                    // under it. The largest load sizes every group box alike.
                    fnRefs = (AlfaRefArray)groups[functions[i].Reference];
                    if (fnRefs == null)
                        fnRefs = new AlfaRefArray();
                    count += fnRefs.Count;

                    if (max < count)
                        max = count;
                }

                int cols = 0;
                int rows = 0;

                if (max > 0)
                {
                    // A near-square grid for the busiest group: for max = 5, columns = ceil(sqrt
                    // 5) = 3 and rows = 5/3 + 1 = 2.
                    int columns = (int)Math.Ceiling(Math.Sqrt(max));
                    cols = columns;
                    rows = max / columns;
                    if (max % columns != 0)
                        rows++;
                    groupColumns = cols;

                    // Each cell takes the item size plus 1, plus a 1-unit border. With 50x29 and a
                    // 3x2 grid this gives (51*3+1, 30*2+1) = (154, 61).
                    groupSize = new Size((funcSize.Width + 1) * cols + 1, (funcSize.Height + 1) * rows + 1);
                }

                int fcols = 0;
                int frows = 0;

                int fcount = functions.Count;
                // The group boxes themselves form a near-square grid: 5 children give 3 columns
                // and 2 rows, with the second row holding 2 boxes.
                fcols = (int)Math.Ceiling(Math.Sqrt(fcount));
                frows = fcount / fcols;
                if (fcount % fcols != 0)
                    frows++;

                for (int iRow = 0; iRow < frows; iRow++)
                {
                    for (int iCol = 0; iCol < fcols; iCol++)
                    {
                        int iItem = iRow * fcols + iCol;
                        if (iItem >= functions.Count)
                            break;

                        AlfaReference funcRef = functions[iItem].Reference;

                        AlfaDiagramUserItem domItem = aDiagram.CreateUserItem(funcRef, dp);
                        domItem.Box = new AlfaDRect(np, groupSize);
                        aDiagram.Modified = true;
                        domItems.Add(domItem);

                        // xMax records the right edge before the 5-unit gap is added, so the gap
                        // after the last box does not count toward the extent.
                        np.X += groupSize.Width;

                        if (xMax < np.X)
                            xMax = np.X;

                        np.X += 5;
                    }
                    np.X = pp.X;
                    np.Y += groupSize.Height;

                    if (yMax < np.Y)
                        yMax = np.Y;

                    np.Y += 5;
                }
            }

            // The loose functions start at the left margin, on the Y position left after the group
            // rows.
            np.X = pp.X;

            //create caption groups
            if (funcCaps.Count > 0)
            {
                int lenght = funcCaps.Count;
                // The column count fits the width reached so far. For xMax = 1000 and width 50
                // that is 1000/55 = 18, so 40 functions take 3 rows.
                int maxCol = xMax / (funcSize.Width + 5);
                int maxRow = lenght / maxCol;

                if (lenght % maxCol != 0)
                    maxRow++;

                for (int iRow = 0; iRow < maxRow; iRow++)
                {
                    for (int iCol = 0; iCol < maxCol; iCol++)
                    {
                        int iItem = iRow * maxCol + iCol;
                        if (iItem >= funcCaps.Count)
                            break;

                        AlfaReference funcRef = funcCaps[iItem].Reference;

                        AlfaDiagramUserItem domItem = aDiagram.CreateUserItem(funcRef, dp);
                        domItem.Box = new AlfaDRect(np, funcSize);
                        aDiagram.Modified = true;

                        np.X += funcSize.Width;
                        if (xMax < np.X)
                            xMax = np.X;

                        np.X += 5;
                    }
                    np.X = pp.X;
                    np.Y += funcSize.Height;

                    if (yMax < np.Y)
                        yMax = np.Y;

                    np.Y += 5;
                }
            }

            // Only the group boxes get table layout; the loose function items are not in domItems.
            if (domItems.Count > 0)
                ActualizeGroups(aDiagram, domItems, groupColumns);

            // The diagram is landscape, so a standard format's Height is compared with the
            // horizontal extent and its Width with the vertical one. The first format larger in
            // both is chosen.
            if (xMax > initFrameSize.Width || yMax > initFrameSize.Height)
            {
                AlfaDiagramFormatArray formats = AlfaDiagram.StandardFormats;
                bool findFormat = false;

                for (int i = 0; i < formats.Count; i++)
                {
                    AlfaDiagramFormat format = formats[i];
                    if (xMax < format.Height && yMax < format.Width)
                    {
                        aDiagram.SetFormat(format.Name);
                        findFormat = true;
                        break;
                    }
                }

                if (!findFormat)
                {
                    // No standard format fits, so a custom size is used, again given as (vertical,
                    // horizontal) extent plus 1.
                    aDiagram.CustomFormatSize = new Size(yMax + 1, xMax + 1);
                    aDiagram.SetFormat(AlfaDiagramFormat.CustomFormatName);
                }
            }
        }

        /// <summary>
        /// Arranges the children of each group box in a table of groupColumns columns, letting the
        /// rows follow from the item count.
        /// </summary>
        internal static void ActualizeGroups(AlfaDiagram aDiagram, AlfaDiagramUserItemArray domItems, int groupColumns)
        {
            DiagramBaseEngine diagramEngine = (DiagramBaseEngine)aDiagram.Engine;
            // Layout mode is switched off while groups are rearranged and restored in finally,
            // even if actualizing throws.
            bool lm = aDiagram.LayoutMode;
            aDiagram.LayoutMode = false;
            try
            {
                bool change = false;
                for (int i = 0; i < domItems.Count; i++)
                {
                    AlfaDiagramUserItem domItem = domItems[i];
                    domItem.GroupTableLayout = true;
                    domItem.GroupColumns = groupColumns;
                    // -1 leaves the row count open, so only the column count constrains the table.
                    domItem.GroupRows = -1;
                    domItem.Modified = true;

                    if (diagramEngine.ActualizeGroup(domItem))
                        change = true;
                }

                if (change)
                {
                    aDiagram.Modified = true;
                    aDiagram.Dirty = true;
                    aDiagram.Rescan();

                    // Table layout is switched off again after the rescan, but only when some
                    // group actually changed.
                    for (int i = 0; i < domItems.Count; i++)
                        domItems[i].GroupTableLayout = false;
                }
            }
            finally
            {
                aDiagram.LayoutMode = lm;
            }
        }
    }
}
