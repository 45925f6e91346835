/*
 * Holds groups of per-object comparison results, each group captioned, and turns them into a
 * two-level tree data set that can be saved as an HTML report. CreateDataSet adds one bold header
 * row per group, and CreateDataSetRows then adds one child row per compared object, with a state
 * label and styling. SaveReport builds that data set without the checkbox column and hands it to
 * the HTML writer.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
   public class AlfaMMChangesReport : AlfaObjectArray
   {
      private string srcCaption = "Source";
      private string trgCaption = "Target";

      public AlfaMMChangesReport() {}

      public string SrcCaption { get => srcCaption; set => srcCaption = value; }
      public string TrgCaption { get => trgCaption; set => trgCaption = value; }

      /// <summary>
      /// Unlike a fresh instance, which shows "Source" and "Target", a cleared report has empty
      /// captions.
      /// </summary>
      public override void Clear()
      {
         base.Clear();
         srcCaption = "";
         trgCaption = "";
      }

      /// <summary>
      /// Hides the base indexer and casts the stored element, so an element of any other type makes
      /// the getter throw.
      /// </summary>
      public new AlfaMMObjectChangesInfoArray this[int index]
      {
         get { return (AlfaMMObjectChangesInfoArray)base[index]; }
         set { base[index] = value; }
      }

      /// <summary>
      /// The caption is set before the group is stored because CreateDataSet uses it as the group
      /// row's label and tag.
      /// </summary>
      public void Add(AlfaMMObjectChangesInfoArray anArray, string aCaption)
      {
         anArray.Caption = aCaption;
         base.Add(anArray);
      }

      public AlfaDataSet CreateDataSet(AlfaModelSource ms) { return CreateDataSet(ms, false); }
      public AlfaDataSet CreateDataSet(AlfaModelSource ms, bool bAddCheckbox)
      {
         AlfaDataSet ds = ms.Context.CreateDataSet("", "");
         ds.IsTree = true;
         ds.SelectionMode = DataSetSelMode.Multiple;   

         ds.Info = new AlfaDataSetInfo();
         ds.AddColumn("Object", AlfaValueType.String, true);
         ds.AddColumn("State", AlfaValueType.String, true);
         ds.AddColumn("Comment", AlfaValueType.Text, false);
         // The optional "Selected" column comes after "Comment", and every cell is reached through
         // GetColIndex by name, so the index lookups stay correct either way.
         if (bAddCheckbox) ds.AddColumn("Selected", AlfaValueType.Boolean, false);
         ds.Info.CreateColInfo(Tr.Translate("Object"), ds.GetColIndex("Object"), 100);
         ds.Info.CreateColInfo(Tr.Translate("Comparison Result"), ds.GetColIndex("State"), 30);
         ds.Info.CreateColInfo(Tr.Translate("Comment"), ds.GetColIndex("Comment"), 100);
         if (bAddCheckbox) ds.Info.CreateColInfo(Tr.Translate("Selected"), ds.GetColIndex("Selected"), 10);

         // An empty report yields a data set with its columns but no rows.
         for (int i = 0; i < Count; i++)
         {
            AlfaMMObjectChangesInfoArray array = this[i];

            AlfaDataSetRow row = ds.AddEmptyRow();
            row.Values[ds.GetColIndex("Object")].Set(array.Caption);
            // Group rows are tagged with their caption string, while child rows are tagged with
            // their change info object, so a row's tag shows which level it is.
            row.Tag = array.Caption;
            row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.Gainsboro,
                                                 new System.Drawing.Font("Tahoma", 10f, System.Drawing.FontStyle.Bold));
            CreateDataSetRows(ds, row, array);
         }
         ds.ExpandAllRows();
         return ds;
      }

      private void CreateDataSetRows(AlfaDataSet ds, AlfaDataSetRow groupRow, AlfaMMObjectChangesInfoArray array)
      {
         for (int i = 0; i < array.Count; i++)
         {
            AlfaMMObjectChangesInfo info = array[i];

            AlfaDataSetRow subRow = groupRow.CreateSubRow();
            subRow.Tag = info;
            subRow.Values[ds.GetColIndex("Object")].Set(info.Caption);
            subRow.Values[ds.GetColIndex("Comment")].Set(info.Comment);

            // The state's enum name plus a marker forms the label; for example, Different becomes
            // "Different <>". A state that no case matches keeps only its name and a trailing
            // space, and gets no row styling here.
            string state = info.State.ToString() + " ";
            switch (info.State)
            {
            case AlfaMMObjectChangesInfo.States.Identical:
               subRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.LightGray, System.Drawing.Color.White);
               // Sets the background to white again after construction, which matches the colour
               // already passed in.
               subRow.RowInfo.BgColor = System.Drawing.Color.White;
               state += "=";
               break;
            case AlfaMMObjectChangesInfo.States.Different:
               subRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.White, new System.Drawing.Font("Tahoma", 7f, System.Drawing.FontStyle.Regular));
               state += "<>";
               break;
            case AlfaMMObjectChangesInfo.States.RightOnly:
               subRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.White, new System.Drawing.Font("Tahoma", 7f, System.Drawing.FontStyle.Regular));
               state += "< =";
               break;
            case AlfaMMObjectChangesInfo.States.LeftOnly:
               subRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.White, new System.Drawing.Font("Tahoma", 7f, System.Drawing.FontStyle.Regular));
               state += "= >";
               break;
            case AlfaMMObjectChangesInfo.States.Error:
               subRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Red, System.Drawing.Color.White, new System.Drawing.Font("Tahoma", 7f, System.Drawing.FontStyle.Strikeout));
               state += "!";
               break;                                 
            }
            subRow.Values[ds.GetColIndex("State")].Set(state);            
         }
      }

      public void SaveReport(AlfaModelSource aModuleSource, string aFileName)
      {
         // The saved report never includes the "Selected" checkbox column.
         AlfaDataSet ds = CreateDataSet(aModuleSource);
         
         PORenderSettings renSettings = new PORenderSettings();
         new AlfaDataSetHtmlWriter(aModuleSource, renSettings).WriteHtml(aFileName, ds);                  
      }
   }
}
