/*
 * Four screen handlers share this file. PRJ_ToBeIFDiagram draws a ring diagram of as-is and
 * solution applications, linked by the information flows between them. PRNCP_Manager lists the
 * top-level principles. PRNCP_SubPrinciples blocks sub-principle links that would close a loop.
 * BPMF_Content shows a model's business processes as a tree, merged with the filter items of the
 * base filter. Its cached data set ds is built in OnGetData, and its edit and delete handlers read
 * and update that same set, so OnGetData must run before them.
 */
using System;
using AlfaCore;
using QuanoLix;
using ObdaLix;
using PrideRen;
using MibeNor;
using ZendeLin;
using System.Collections;
using System.Drawing;

namespace ITPlanSolution
{
   [AlfaClass("PresentationObjectHandler")]
   public class PRJ_ToBeIFDiagram : APP_InformationFlowDiagram
   {
      /// <summary>
      /// As-is InformationFlow rows gathered across all base objects, kept free of repeated row
      /// references by the rowRefs check in ReadInfo.
      /// </summary>
      AlfaDataSet dsAsIsCons;
      /// <summary>
      /// Solution flow rows gathered across all base objects; appended to dsMerged after the as-is
      /// rows.
      /// </summary>
      AlfaDataSet dsToBeCons;
      /// <summary>
      /// As-is rows followed by solution rows; the integer lists in appOutputs and appInputs are
      /// row numbers into this set, which GetSolutionInformationFlowIfPossible relies on.
      /// </summary>
      AlfaDataSet dsMerged;
      RefHashArray appRefs = new RefHashArray();
      RefHashArray tobeAppRefs = new RefHashArray();
      /// <summary>
      /// Maps a ToOwner value to the list of dsMerged row numbers where it is the receiver;
      /// appOutputs does the same for FromOwner.
      /// </summary>
      Hashtable appInputs = new Hashtable();
      Hashtable appOutputs = new Hashtable();

      public PRJ_ToBeIFDiagram()
      {
         this.bCheckViewOptionsMenu = false;
      }

      /// <summary>
      /// Resolves the base objects through ReportUtility, optionally widens a project to its child
      /// projects, builds the diagram, then names it, marks it dirty, rescans it and sets the
      /// solution-application state on its semantic nodes.
      /// </summary>
      protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
      {
         Init(anObject);
         ReportBaseObjectsInfo reportInfo = ReportUtility.GetReportBaseObjectsInfo(Cntx, anObject, aBaseRef);
         AlfaRefArray baseRefs = reportInfo.Refs;
         aBaseRef = reportInfo.Reference;
         String aBaseClassName = reportInfo.ClassName;

         // With "AggregatedChildren" on a Project base, the base list is replaced by the project's
         // child projects; no children means no diagram at all (null is returned).
         if (anObject.ControlParameters == "AggregatedChildren" && Cntx.GetClassName(aBaseRef) == "Project")
         {
            ProjectManager pm = new ProjectManager(Cntx);
            pm.Init();
            baseRefs = pm.GetAllChildProjects(baseRefs, false);

            if (baseRefs.Count == 0)
               return null;
         }

         // The diagram name stays empty unless the report's own reference list is in use.
         string sName = "";
         if (reportInfo.UseReportRefs)
            sName = SolTr.Translate("Report Objects");

         AlfaDiagram diagram = CreateDiagram(anObject, aBaseClassName, baseRefs);

         if (diagram != null)
         {
            diagram.Name = sName;
            diagram.Dirty = true;
            diagram.Rescan();

            AlfaDiagramObjectArray nodes = diagram.GetSemanticNodes();
            SolutionApplicationDiagramHandler.SetSolutionApplicationsObjectState(Cntx, nodes);
         }

         return diagram;
      }

      /// <summary>
      /// Resets every shared field first, so a second call does not mix in data from an earlier
      /// base list. For each base object it collects applications and peripherals plus their flows,
      /// then builds dsMerged and the owner indexes.
      /// </summary>
      void ReadInfo(AlfaRefArray baseRefs)
      {
         appRefs = new RefHashArray();
         tobeAppRefs = new RefHashArray();
         dsAsIsCons = null;
         dsToBeCons = null;
         dsMerged = null;
         appInputs = new Hashtable();
         appOutputs = new Hashtable();

         AlfaSql sql = null;
         // Row references already placed in dsAsIsCons, kept across base objects; e.g. base A
         // yields flows F1,F2 and base B yields F2,F3, so only F3 is appended for B.
         RefHashArray rowRefs = new RefHashArray();
         for (int i = 0; i < baseRefs.Count; i++)
         {
            AlfaReference baseRef = baseRefs[i];

            //Application refs
            AlfaRefArray appRefsArr = ArchitecturePlanManager.GetAsIsApplications(Cntx, baseRef);
            appRefs.Adjoin(appRefsArr);

            appRefsArr = ArchitecturePlanManager.GetAsIsPeripherals(Cntx, baseRef);
            appRefs.Adjoin(appRefsArr);


            AlfaRefArray asIsConRefs = ArchitecturePlanManager.GetAsIsConnections(Cntx, baseRef, appRefsArr);
            if (asIsConRefs.Count > 0)
            {
               sql = new AlfaSelectSql("InformationFlow", asIsConRefs, "FromOwner,ToOwner");
               AlfaDataSet dsCons = Cntx.GetDataSet(sql);

               if (!AlfaDataSet.IsNullOrEmpty(dsCons))
               {
                  if (dsAsIsCons == null)
                  {
                     dsAsIsCons = dsCons;
                     AlfaRefArray refs = dsCons.GetRowsReferences();
                     rowRefs.Adjoin(refs);
                  }
                  else
                  {
                     // Walks backwards so RemoveAt does not shift rows that are still to be
                     // checked.
                     for (int j = dsCons.Count - 1; j >= 0; j--)
                     {
                        AlfaReference rf = dsCons[j].Reference;
                        if (rowRefs.Contains(rf))
                           dsCons.Rows.RemoveAt(j);
                     }

                     if (dsCons.Count > 0)
                     {
                        rowRefs.Adjoin(dsCons.GetRowsReferences());
                        dsAsIsCons.AddDataSet(dsCons, false);
                     }
                  }
               }
            }


            appRefsArr = ArchitecturePlanManager.GetSolutionApplications(Cntx, baseRef);
            tobeAppRefs.Adjoin(appRefsArr);

            appRefsArr = ArchitecturePlanManager.GetSolutionPeripherals(Cntx, baseRef);
            tobeAppRefs.Adjoin(appRefsArr);

            AlfaRefArray toBeConRefs = ArchitecturePlanManager.GetSolutionInformationFlows(Cntx, baseRef);
            if (toBeConRefs.Count > 0)
            {
               sql = new AlfaSelectSql("SolutionInformationFlow", toBeConRefs, "FromOwner,ToOwner");
               AlfaDataSet dsCons = Cntx.GetDataSet(sql);

               if (!AlfaDataSet.IsNullOrEmpty(dsCons))
               {
                  if (dsToBeCons == null)
                  {
                     dsToBeCons = dsCons;
                  }
                  else
                  {
                     dsToBeCons.AddDataSet(dsCons, false);
                  }
               }
            }
         }


         // dsMerged takes the column layout of the as-is set, or of the solution set when there
         // are no as-is rows. Rows are added as-is first, then solution; e.g. 3 as-is and 2
         // solution rows give rows 0–2 as-is and 3–4 solution.
         if (dsAsIsCons != null)
         {
            dsMerged = dsAsIsCons.CreateEmptyCopy(false);
            dsMerged.AddDataSet(dsAsIsCons, false);
         }


         if (dsMerged == null && dsToBeCons != null)
            dsMerged = dsToBeCons.CreateEmptyCopy(false);

         if (dsMerged != null && dsToBeCons != null)
         {
            dsMerged.AddDataSet(dsToBeCons, false);
         }


         // With no flows at all, both indexes stay empty hashtables, so every lookup in
         // CreateGroupDiagram returns null and no links are drawn.
         if (dsMerged != null)
         {
            appOutputs = dsMerged.CreateHashTableForColumn("FromOwner");
            appInputs = dsMerged.CreateHashTableForColumn("ToOwner");
         }
      }

      /// <summary>
      /// Places each application on a circle, then joins every ordered pair of applications with
      /// one link that stands for all flows from the first to the second.
      /// </summary>
      protected override void CreateGroupDiagram(AlfaDiagram aDiagram, String aBaseClassName, AlfaRefArray baseRefs)
      {
         ReadInfo(baseRefs);
         AlfaDiagramObject first = null;
         AlfaDRect drect = new AlfaDRect(new AlfaDPoint(0, 0), new AlfaDSize(aDiagram.Width, aDiagram.Height));
         String sEntitySource = "ApplicationItem:ApplicationGroup";

         // The union keeps an application that is both as-is and solution to a single node.
         RefHashArray rh = appRefs.Union(tobeAppRefs);
         AlfaRefArray arrRefs = rh.RefArray;

         ifdContext.LoadClassObjects(appRefs.RefArray);
         ifdContext.LoadClassObjects(tobeAppRefs.RefArray);

         double dGap = 10;
         double dGapX = 2;
         double dGapY = 2;
         double dItemWidth = 50;
         double dItemHeight = 20;
         if (itemSizeDef != null)
         {
            dItemWidth = itemSizeDef.Width;
            dItemHeight = itemSizeDef.Height;
         }

         // The radius is half the smaller free extent. E.g. with 50x20 items on a 400x300 diagram:
         // height 300-10-20-4=266, width 400-50-4=346, R=133, centre (158,143).
         double dR = Math.Min(drect.Height - dGap - dItemHeight - 2 * dGapY, drect.Width - dItemWidth - 2 * dGapX) / 2;
         double dCentreX = dR + dItemWidth / 2;
         double dCentreY = dR + dItemHeight / 2;

         ArrayList arrNodes = new ArrayList(arrRefs.Count);
         Hashtable htRefNode = new Hashtable();
         int ntAppCount = rh.Count;
         int ntAppNo = 0;
         for (int i = 0; i < arrRefs.Count; i++)
         {
            AlfaReference rf = arrRefs[i];
            // Angles are spaced evenly round the circle, e.g. 4 applications sit at 0, π/2, π and
            // 3π/2. An empty list never enters the loop, so there is no division by zero.
            double dAng = (ntAppNo * 2 * Math.PI) / ntAppCount;
            AlfaDPoint pt = new AlfaDPoint(dCentreX + dR * Math.Cos(dAng), dCentreY + dR * Math.Sin(dAng));
            ntAppNo++;

            // A zero-size rectangle grown by half the item size centres the node on the circle
            // point.
            AlfaDRect dr = new AlfaDRect(pt, new AlfaDSize(0, 0));
            dr.Inflate(dItemWidth / 2, dItemHeight / 2);

            String clsName = Cntx.GetClassName(rf.ClassId);
            String entSource = GetItemSource(clsName);
            first = CreateDiagramNode(aDiagram, rf, entSource, dr);

            arrNodes.Add(first);
            // Node lookup by reference, used when the links are created.
            htRefNode.Add(rf, first);

            ifdContext.CheckNode(first);
         }

         // Connection objects are loaded before any link is created and checked.
         if (!AlfaDataSet.IsNullOrEmpty(dsAsIsCons))
            ifdContext.LoadClassObjects(dsAsIsCons.GetRowsReferences());

         if (!AlfaDataSet.IsNullOrEmpty(dsToBeCons))
            ifdContext.LoadClassObjects(dsToBeCons.GetRowsReferences());


         // Every ordered pair is tested, including an application with itself, so A→B and B→A
         // become separate links and a flow whose sender and receiver match gives a self-link.
         for (int i = 0; i < arrRefs.Count; i++)
         {
            AlfaReference fromRef = arrRefs[i];

            for (int j = 0; j < arrRefs.Count; j++)
            {
               AlfaReference toRef = arrRefs[j];

               // Rows where fromRef sends and toRef receives are exactly the flows from→to; e.g.
               // outputs of A {0,3} and inputs of B {3,4} give {3}.
               AlfaIntArray oRowNums = (AlfaIntArray)appOutputs[fromRef];
               AlfaIntArray iRowNums = (AlfaIntArray)appInputs[toRef];
               AlfaIntArray transmRowNums = GetIntersection(oRowNums, iRowNums);
               if (transmRowNums != null && transmRowNums.Count > 0)
               {
                  AlfaDiagramNode fromNode = (AlfaDiagramNode)htRefNode[fromRef];
                  AlfaDiagramNode toNode = (AlfaDiagramNode)htRefNode[toRef];
                  if (fromNode != null && toNode != null)
                  {
                     // One link carries all matching rows: its object is a solution flow when one
                     // is among them, and Tag2 holds how many rows it stands for.
                     AlfaReference relRef = GetSolutionInformationFlowIfPossible(transmRowNums);
                     String relClsName = Cntx.GetClassName(relRef.ClassId);
                     String relEntSource = GetItemSource(relClsName);
                     AlfaDiagramLink cnn = aDiagram.CreateConnection(fromNode, toNode, relRef, relEntSource, false);
                     cnn.Tag2 = transmRowNums.Count;
                     ifdContext.CheckLinkAndDecoration(aDiagram, cnn, false);

                  }
               }
            }
         }
      }

      /// <summary>
      /// Scans the given dsMerged rows in order and returns the first whose class is
      /// SolutionInformationFlow. Otherwise it returns the first row's reference, e.g. rows {1,4}
      /// with row 4 a solution flow return row 4's reference. An empty list gives
      /// AlfaReference.Empty.
      /// </summary>
      AlfaReference GetSolutionInformationFlowIfPossible(AlfaIntArray cons)
      {
         if (cons.Count == 0)
            return AlfaReference.Empty;

         int cid = Cntx.GetClassId("SolutionInformationFlow");
         for (int j = 0; j < cons.Count; j++)
         {
            AlfaReference rf = dsMerged[cons[j]].Reference;
            if (rf.ClassId == cid)
               return rf;
         }

         return dsMerged[cons[0]].Reference;
      }

      /// <summary>
      /// Returns null when either side has no rows (an owner that never sends or never receives).
      /// Otherwise it returns the output row numbers also present in inputs, once each, in the
      /// order of outputs.
      /// </summary>
      AlfaIntArray GetIntersection(AlfaIntArray outputs, AlfaIntArray inputs)
      {
         if (outputs == null || inputs == null)
            return null;

         AlfaIntArray res = new AlfaIntArray();
         for (int i = 0; i < outputs.Count; i++)
         {
            if (inputs.IndexOf(outputs[i]) != -1 &&
                res.IndexOf(outputs[i]) == -1)
               res.Add(outputs[i]);
         }
         return res;
      }
   }



   [AlfaClass("PresentationObjectHandler")]
   public class PRNCP_Manager : ObjectRelationDataSet
   {
      public PRNCP_Manager()
      {
      }

      /// <summary>
      /// Loads principles with no parent, shown with the class's display and sort properties, and
      /// builds column headers from translated property aliases with default widths. Any exception
      /// is stored in the object's error state.
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnGetData")]
      public override void OnGetData(AlfaPresentationDataSet anObject)
      {
         try
         {
            // Cleared first, so an exception leaves the object with no data set and only the error
            // state set.
            anObject.DataSet = null;
            ReadDefinition(anObject);

            string props = vx.GetClassShowProps("Principle");
            string sort = vx.GetClassSortProps("Principle");

            AlfaSql sql = new AlfaSql("Principle", props, sort);
            sql.Where = "BelongsTo IS NULL";
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
               if (ds.Columns.Contains("Stereotype"))
               {
                  ds.TranslateStereotype(Cntx.ModelSource, "", "Stereotype");
               }
            }

            // The column list follows the display properties, so each header lines up with its
            // column through IndexOf.
            AlfaStrArray cols = new AlfaStrArray(props, ',');

            ds.Info = new AlfaDataSetInfo();
            ds.Info.FixedColCount = vx.NumberOfFixedColumns;

            for (int i = 0; i < cols.Count; i++)
            {
               string propAlias = vx.GetClassPropertyAlias("Principle", cols[i]);
               int colWidth = GetDataSetColDefaultWidth("Principle", cols[i]);
               ds.Info.CreateColInfo(Tr.Translate(propAlias), ds.Columns.IndexOf(cols[i]), colWidth);
            }

            anObject.DataSet = ds;
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
         }
      }
   }

   [AlfaClass("PresentationObjectHandler")]
   public class PRNCP_SubPrinciples : ObjectRelationDataSet
   {
      public PRNCP_SubPrinciples()
      {
      }

      /// <summary>
      /// Called twice: in the enable phase a principle that already has a parent raises a
      /// confirmation question, and in the action phase the link is checked for loops before the
      /// base class adds it.
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
      public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
         if (anInfo.EnableAction)
         {
            AlfaReference parentPrinciple = Cntx.GetRefValue(anInfo.Reference, "BelongsTo");
            if (!parentPrinciple.IsEmpty)
               throw new ActionEnableException(SolTr.Translate("Would you like to change the parent principle of the selected principle?"));
         }
         else
         {
            try
            {
               #region This code prevents loops in the principle hierarchy.
               // Objects reached from the base principle along BelongsTo; if the chosen principle
               // is among them, making it a child would close a cycle, e.g. A belongs to B and B
               // is added under A.
               AlfaRefArray refs = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo");

               if (refs.Contains(anInfo.Reference))
                  throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the principle hierarchy. Please select a subordinate principle."));
               #endregion

               base.OnAddInstance(anObject, anInfo);
            }
            catch (Exception e)
            {
               anObject.ErrorState.Set(e, AppError.Error);
            }
         }
      }
   }

   [AlfaClass("PresentationObjectHandler")]
   public class BPMF_Content : AlfaExecutable
   {
      /// <summary>
      /// Holds the process tree only while OnGetData runs; it is set to null afterwards.
      /// </summary>
      RefTree tree;
      /// <summary>
      /// Built once; the edit and delete handlers locate rows in it through SelectedIndexes.
      /// </summary>
      AlfaDataSet ds;

      public BPMF_Content()
      {
      }

      [AlfaMethod("PresentationObjectHandler", "OnGetData")]
      public void OnGetData(AlfaPresentationDataSet anObject)
      {
         try
         {
            // A built set is returned as is, so later calls show the rows as changed by the edit
            // handlers, not a fresh query.
            if (ds != null)
            {
               anObject.DataSet = ds;
               return;
            }
            anObject.DataSet = null;

            AlfaReference modelRef = Cntx.GetRefValue(anObject.BaseReference, "BPModel");
            if (modelRef.IsEmpty)
               return;

            // Fetches every business process of the model, with this filter's item for it and that
            // item's variant name when they exist, ordered by LEVELIDNUM.
            string sql = "SELECT BP.REFSTR REFSTR, BP.LEVELID LEVELID, BP.NAME NAME, BP.BELONGSTO PARENT, ITM.REFSTR ITMREF, ITM.HIDDEN HIDDEN, PVAR.NAME VARIANTNAME FROM BUSINESSPROCESS BP\r\n" +
                         "LEFT JOIN BPMFILTERITEM ITM ON ITM.BPMFILTER = '{0}' AND ITM.BPROCESS = BP.REFSTR\r\n" +
                         "LEFT JOIN BUSINESSPROCESSVARIANT PVAR ON ITM.VARIANT = PVAR.REFSTR AND PVAR.VARIANTOF = BP.REFSTR\r\n" +
                         "WHERE BP.MODEL = '{1}' ORDER BY BP.LEVELIDNUM";
            sql = String.Format(sql, anObject.BaseReference, modelRef);
            AlfaDataSet tds = Cntx.ModelSource.GetDataSetSql(sql);
            if (AlfaDataSet.IsNullOrEmpty(tds))
               return;

            // The level id is put in front of the name, e.g. "1.2" and "Order" become "1.2 Order".
            tds.JoinColumns("LEVELID,NAME", "NAME", " ");
            tds.SetRowReferenceFromColumn("REFSTR");

            tree = new RefTree(tds, "PARENT", "NAME");
            // Column positions are taken before tds is dropped; its rows are still reached later
            // through each tree node's UserData.
            int refCol = tds.GetColIndex("ITMREF");
            int hcol = tds.GetColIndex("HIDDEN");
            int vncol = tds.GetColIndex("VARIANTNAME");
            tds = null;

            ds = Cntx.CreateDataSet();
            ds.AddColumn("NAME", AlfaValueType.String, false);
            ds.AddColumn("HIDDEN", AlfaValueType.Boolean, false);
            ds.AddColumn("VARIANT", AlfaValueType.String, false);

            for (int i = 0; i < tree.RootNodes.Count; i++)
            {
               CreateDSRow(ds, null, tree.RootNodes[i]);
            }
            ds.IsTree = true;
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(SolTr.Translate("Business Process"), ds.GetColIndex("NAME"));
            ds.Info.CreateColInfo(SolTr.Translate("Hidden"), ds.GetColIndex("HIDDEN"));
            ds.Info.CreateColInfo(SolTr.Translate("Business Process Variant"), ds.GetColIndex("VARIANT"));
            // Tree level is one deeper than the built tree.
            ds.Info.TreeLevel = ds.TreeDepth() + 1;

            ds.ExpandAllRows();
            ds.SortColumns.Clear();

            int hcolDs = ds.GetColIndex("HIDDEN");
            // Each row keeps its process reference in Tag. Where a filter item exists, Reference
            // is switched to the item, so the edit and delete handlers act on the item and can
            // later restore the process.
            for (int i = ds.Count - 1; i >= 0; i--)
            {
               RefTreeNode node = tree.FindNode(ds[i].Reference);
               ds[i].Tag = ds[i].Reference;

               AlfaDataSetRow row = node.UserData as AlfaDataSetRow;
               AlfaReference rfitm = row.GetReference(refCol);
               if (!rfitm.IsEmpty)
               {
                  ds[i].Reference = rfitm;

                  bool hid = row.GetBool(hcol);
                  ds.PutValue(i, "HIDDEN", hid);
                  ds.PutValue(i, "VARIANT", row.GetString(vncol, true));
                  // A hidden row greys itself and its whole subtree.
                  if (hid)
                     SetRowStyle(ds[i], hid, hcolDs);
               }

            }

            tree = null;

            anObject.DataSet = ds;
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
         }
      }

      /// <summary>
      /// Adds the node as a top-level row or as a sub row of its parent, sets its name from the
      /// node image, then recurses depth-first into the children.
      /// </summary>
      void CreateDSRow(AlfaDataSet ds, AlfaDataSetRow aParentRow, RefTreeNode aNode)
      {
         AlfaDataSetRow row = null;
         if (aParentRow == null)
         {
            row = ds.AddEmptyRow();
         }
         else
         {
            row = aParentRow.CreateSubRow();
         }
         row.Reference = aNode.Reference;

         int nameCol = ds.GetColIndex("NAME");
         row[nameCol].Set(aNode.Image);

         for (int i = 0; i < aNode.Children.Count; i++)
            CreateDSRow(ds, row, aNode.Children[i]);
      }

      /// <summary>
      /// A row that still points to a BusinessProcess has no filter item yet. The active
      /// transaction is cleared and a new BPMFilterItem is made for this filter and process, so the
      /// edit creates the item.
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
      public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
      {
         try
         {
            if (Cntx.GetClassName(anInfo.Reference) == "BusinessProcess")
            {
               AlfaReference refProcess = anInfo.Reference;
               Cntx.ModelSource.GetActiveTransaction().Clear();
               anInfo.Instance = Cntx.CreateInstance("BPMFilterItem");
               anInfo.Instance.PutValue("BPMFilter", anObject.BaseReference);
               anInfo.Instance.PutValue("BProcess", refProcess);
            }
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
         }
      }

      /// <summary>
      /// Deletes the selected row's filter item and points the row back at its process via Tag. It
      /// then clears the variant and hidden cells and restyles the row from the hidden state of its
      /// ancestors.
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
      public void OnDeleteInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
      {
         try
         {
            int number = ds.SelectedIndexes[0];

            Cntx.DeleteInstance(anInfo.Reference);

            ds[number].Reference = ds[number].Tag as AlfaReference;
            int col = ds.GetColIndex("VARIANT");
            ds[number][col].Clear();
            col = ds.GetColIndex("HIDDEN");
            ds[number][col].Clear();

            // Becomes true when any ancestor row is marked hidden; col holds the HIDDEN column at
            // this point.
            bool hated = false;
            AlfaDataSetRow row = ds[number].Parent;
            while (row != null)
            {
               if (row.GetBool(col))
               {
                  hated = true;
                  break;
               }
               row = row.Parent;
            }

            SetRowStyle(ds[number], hated, col);
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
         }
      }

      /// <summary>
      /// After a saved edit, an item that is neither hidden nor tied to a variant is deleted and
      /// the row goes back to its process. Otherwise the row points to the item. The variant and
      /// hidden cells are refreshed, and the style takes any hidden ancestor into account.
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
      public void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
      {
         try
         {
            if (!bRes)
               return;

            int number = ds.SelectedIndexes[0];

            bool bHidden = Cntx.GetBoolValue(anInfo.Instance, "Hidden");
            AlfaReference refVariant = Cntx.GetRefValue(anInfo.Instance, "Variant");

            if (!bHidden && refVariant.IsEmpty)
            {
               Cntx.StartTransaction();
               // Set only after the delete succeeds, so an exception ends the transaction with
               // false.
               bool bOk = false;
               try
               {
                  Cntx.DeleteInstance(anInfo.Reference);
                  bOk = true;
                  ds[number].Reference = ds[number].Tag as AlfaReference;
               }
               finally
               {
                  Cntx.EndTransaction(bOk);
               }
            }
            else
            {
               ds[number].Reference = anInfo.Reference;
            }

            int col = ds.GetColIndex("VARIANT");
            if (refVariant.IsEmpty)
            {
               ds[number][col].Clear();
            }
            else
            {
               string vname = Cntx.GetStrValue(refVariant, "Name");
               ds[number][col].Set(vname);
            }

            col = ds.GetColIndex("HIDDEN");
            if (bHidden)
            {
               ds[number][col].Set(true);
            }
            else
            {
               ds[number][col].Clear();
            }

            AlfaDataSetRow row = ds[number].Parent;
            while (row != null)
            {
               if (row.GetBool(col))
               {
                  bHidden = true;
                  break;
               }
               row = row.Parent;
            }

            SetRowStyle(ds[number], bHidden, col);
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
         }
      }

      /// <summary>
      /// Hidden rows and everything below them turn light grey. Otherwise the row's own HIDDEN cell
      /// decides its colour and what is passed down. E.g. a visible parent with a hidden child: the
      /// parent gets #787878, and the child and its subtree turn light grey.
      /// </summary>
      void SetRowStyle(AlfaDataSetRow aRow, bool bHidden, int aCol)
      {
         if (bHidden)
         {
            aRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.LightGray);

            if (aRow.Rows != null)
            {
               for (int i = 0; i < aRow.Rows.Count; i++)
                  SetRowStyle(aRow.Rows[i], bHidden, aCol);
            }
         }
         else
         {
            bHidden = aRow.GetBool(aCol);
            if (bHidden)
               aRow.RowInfo = new AlfaDataSetRowInfo(Color.LightGray);
            else
               aRow.RowInfo = new AlfaDataSetRowInfo(ColorTranslator.FromHtml("#787878"));

            if (aRow.Rows != null)
            {
               for (int i = 0; i < aRow.Rows.Count; i++)
                  SetRowStyle(aRow.Rows[i], bHidden, aCol);
            }
         }
      }
   }


}
