/*
 * Edits a UI theme and keeps its style attribute values in step with the style groups chosen for
 * it. OnEnterView finds which groups the theme already has values for and keeps them in
 * initialGroups. OnGetStyleGroups lists the visible style groups and preselects those groups. When
 * the view is confirmed, OnExitView deletes the values of deselected groups, creates values for
 * style attributes of selected groups that the theme still lacks, and then notifies the theme
 * manager. GetThemeTypes separately fills a list of theme types from an enum.
 */
using System;
using AlfaCore;
using AlfaCore.UIThemes.Models;
using QuanoLix;
using PrideRen;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace ITPlanSolution
{
   [AlfaClass("EditorHandler")]
   public class AUT_EditorHandler : AlfaExecutable
   {
      /// <summary>
      /// Holds the groups the theme had on entry. OnExitView compares the current selection against
      /// it, so OnEnterView must have filled it before exit.
      /// </summary>
      private AlfaRefArray initialGroups = new AlfaRefArray();

      public AUT_EditorHandler() { }

      /// <summary>
      /// Doubles every single quote so the value can sit inside a quoted SQL literal; for example,
      /// O'Neil becomes O''Neil. Convert.ToString turns null into an empty string.
      /// </summary>
      private static string SqlQuote(object value)
      {
         return Convert.ToString(value).Replace("'", "''");
      }

      [AlfaMethod("EditorHandler", "OnEnterView")]
      public virtual void OnEnterView(IAlfaView aView)
      {
         // Joins value, attribute, style and group, so each style group with at least one value
         // for this visible theme appears once because of the GROUP BY.
         String sql = "SELECT SG.REFSTR \r\n";
         sql = sql + " FROM ALFA_UI_THEME T, ALFA_UI_STYLEATTRIBUTEVALUE SAV, ALFA_UI_STYLE S, ALFA_UI_STYLEATTRIBUTE SA, ALFA_UI_STYLEGROUP SG \r\n";
         sql = sql + " WHERE SAV.THEME = T.REFSTR \r\n";
         sql = sql + " AND SAV.STYLEATTRIBUTE = SA.REFSTR \r\n";
         sql = sql + " AND SA.STYLE = S.REFSTR \r\n";
         sql = sql + " AND S.STYLEGROUP = SG.REFSTR \r\n";
         sql = sql + " AND T.REFSTR = '" + SqlQuote(aView.BaseReference) + "' \r\n";
         sql = sql + " AND T.VISIBILITY = '" + Visibility.Visible + "' ";
         sql = sql + " GROUP BY SG.REFSTR ";
         AlfaDataSet groups = Cntx.ModelSource.GetDataSetSql(sql);
         initialGroups = groups.GetColumnRefArray(0);

         // When no stored values are found, the code falls back to an AlfaRefArray carried in the
         // instance's Tag, if there is one.
         if (groups.Count == 0)
         {
            AlfaRefArray defaultGroups = Cntx.GetInstance(aView.BaseReference).Tag as AlfaRefArray;
            if (defaultGroups != null)
            {
               initialGroups = defaultGroups;
            }
         }
      }

      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public void GetThemeTypes(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            // The theme's current TYPE string decides which enum item row is preselected, by
            // comparing it with the item's native value.
            String typeFld = Cntx.GetStrValue(aView.BaseReference, "TYPE");
            AlfaEnum themeTypeEnum = Cntx.ModelSource.EnumManager.FindEnum("UIThemeType");
            AlfaDataSet dataSet = new AlfaDataSet();
            dataSet.AddColumn("Name", AlfaValueType.String, true);
            for (int i = 0; i < themeTypeEnum.Items.Count; i++)
            {
               AlfaEnumItem item = themeTypeEnum.Items[i];
               AlfaDataSetRow row = dataSet.AddEmptyRow();
               // Stores the native enum value as the datum and shows the translated caption.
               row[0].Set(item.NativeValue).TranslatedDatum = Tr.TranslateMM(item.Caption);
               if (item.NativeValue.Equals(typeFld))
               {
                  row.IsSelected = true;
               }
            }
            dataSet.Sort();
            aCtrl.DataSet = dataSet;
         }
         catch (System.Exception err)
         {
            aView.ErrorState.Set(err, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnExitView")]
      public virtual void OnExitView(IAlfaView aView, bool bRes)
      {
         // A cancelled view, or a view already in error, saves nothing.
         if (!bRes)
         {
            return;
         }

         if (aView.ErrorState.IsError)
         {
            return;
         }

         AlfaModelSource mod = Cntx.ModelSource;
         try
         {
            // A newly created theme gets defaults: customer configurable, not default, public and
            // visible.
            if (Cntx.IsInstanceNew(aView.BaseReference))
            {
               Cntx.PutValue(aView.BaseReference, "ISCUSTOMERCONFIGURABLE", true);
               Cntx.PutValue(aView.BaseReference, "ISDEFAULT", false);
               Cntx.PutValue(aView.BaseReference, "ACCESSIBILITY", AlfaAccessibility.Public.ToString());
               Cntx.PutValue(aView.BaseReference, "VISIBILITY", Visibility.Visible.ToString());
            }

            // Group synchronisation runs only when the view has a StyleGroups control.
            IAlfaControl styleGroupsContent = aView.FindControl("StyleGroups");
            if (styleGroupsContent != null)
            {
               AlfaRefArray selectedGroups = styleGroupsContent.DataSet.GetSelection();

               AlfaClass styleAttrValueClass = mod.FindClassByName("ALFA_UI_STYLEATTRIBUTEVALUE");
               AlfaClass styleAttrClass = mod.FindClassByName("ALFA_UI_STYLEATTRIBUTE");

               bool bSuccess = false;
               // Opens an in-memory transaction only when none is active, and only then ends it in
               // the finally block. It passes bSuccess, which is true only when every step
               // finished. Inside an outer transaction, ending it is left to whoever opened it.
               bool bLocal = (mod.GetActiveTransaction() == null);
               try
               {
                  // First delete the existing values which are not selected
                  if (bLocal)
                  {
                     mod.StartInMemoryTransaction(true);
                  }

                  // Collects groups present on entry but no longer selected; for example, initial
                  // {A,B,C} with selection {B,D} gives {A,C}.
                  AlfaRefArray missingGroups = new AlfaRefArray();
                  for (int i = 0; i < initialGroups.Count; i++)
                  {
                     if (!selectedGroups.Contains(initialGroups[i]))
                     {
                        missingGroups.Add(initialGroups[i]);
                     }
                  }
                  if (missingGroups.Count > 0)
                  {
                     String missingGroupSql = "SELECT SAV.REFSTR \r\n";
                     missingGroupSql = missingGroupSql + " FROM ALFA_UI_THEME T, ALFA_UI_STYLEATTRIBUTEVALUE SAV, ALFA_UI_STYLE S, ALFA_UI_STYLEATTRIBUTE SA, ALFA_UI_STYLEGROUP SG \r\n";
                     missingGroupSql = missingGroupSql + " WHERE SAV.THEME = T.REFSTR \r\n";
                     missingGroupSql = missingGroupSql + " AND SAV.STYLEATTRIBUTE = SA.REFSTR \r\n";
                     missingGroupSql = missingGroupSql + " AND SA.STYLE = S.REFSTR \r\n";
                     missingGroupSql = missingGroupSql + " AND S.STYLEGROUP = SG.REFSTR \r\n";
                     missingGroupSql = missingGroupSql + " AND T.REFSTR = '" + SqlQuote(aView.BaseReference) + "' \r\n";
                     // ToString_NativeSql renders the missing group references as the list for the
                     // IN clause.
                     missingGroupSql = missingGroupSql + " AND SG.REFSTR IN " + missingGroups.ToString_NativeSql() + " ";
                     AlfaDataSet missingValues = mod.GetDataSetSql(missingGroupSql);
                     mod.DeleteInstances(missingValues.GetColumnRefArray("REFSTR"));    
                  }

                  // Then create the selected groups styleattributevalues for this theme
                  AlfaInstArray newValues = new AlfaInstArray();
                  // For each selected group, the NOT EXISTS clause returns only style attributes
                  // that have no value for this theme yet, so groups kept from entry add nothing
                  // and running again creates no duplicates.
                  for (int i = 0; i < selectedGroups.Count; i++)
                  {
                     String styleAttrSql = " SELECT SA.REFSTR, SA.A_VALUE \r\n ";
                     styleAttrSql = styleAttrSql + " FROM ALFA_UI_STYLE S, ALFA_UI_STYLEATTRIBUTE SA, ALFA_UI_STYLEGROUP SG \r\n";
                     styleAttrSql = styleAttrSql + " WHERE SA.STYLE = S.REFSTR \r\n";
                     styleAttrSql = styleAttrSql + " AND S.STYLEGROUP = SG.REFSTR \r\n";
                     styleAttrSql = styleAttrSql + " AND SG.REFSTR = '" + SqlQuote(selectedGroups[i]) + "'";
                     styleAttrSql = styleAttrSql + " AND NOT EXISTS (SELECT 1 FROM ALFA_UI_STYLEATTRIBUTEVALUE TMP WHERE TMP.STYLEATTRIBUTE = SA.REFSTR AND TMP.THEME = '" + SqlQuote(aView.BaseReference) + "')";
                     AlfaDataSet styleValues = mod.GetDataSetSql(styleAttrSql);
                     for (int j = 0; j < styleValues.Count; j++)
                     {
                        // Each new value gets one freshly reserved id for the style attribute
                        // value class.
                        long id = mod.ReserveInstanceId(styleAttrValueClass.Id, 1);
                        var attrValueInst = styleAttrValueClass.CreateInstance(id);
                        attrValueInst.PutValue("STYLEATTRIBUTE", styleValues.GetReference(j, "REFSTR"));
                        attrValueInst.PutValue("THEME", aView.BaseReference);
                        String value = styleValues.GetString(j, "A_VALUE");
                        // An empty default A_VALUE leaves VALUE unset.
                        if (!String.IsNullOrEmpty(value))
                        {
                           attrValueInst.PutValue("VALUE", value);
                        }
                        newValues.Add(attrValueInst);
                     }
                  }
                  if (newValues.Count > 0)
                  {
                     // All new values are inserted in a single call.
                     mod.InsertInstancesIntoDatabase(newValues);
                  }
                  bSuccess = true;
               }
               catch (Exception ex)
               {
                  // The exception is logged and rethrown, so the finally block still ends the
                  // transaction and the outer catch puts it on the view's error state.
                  LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false);
                  throw;
               }
               finally
               {
                  if (bLocal)
                  {
                     mod.EndInMemoryTransaction(bSuccess, false);
                  }
               }
               // Runs after the transaction block, and only when no exception escaped it.
               Cntx.ModelSource.ThemeManager.NotifyThemesChanged(Cntx.ModelSource);
            }
         }
         catch (System.Exception err)
         {
            aView.ErrorState.Set(err, AppError.Error);
         }
      }

      /// <summary>
      /// Clears the control, then lists only visible style groups with translated captions and
      /// their references as row references, preselecting the groups found on entry.
      /// </summary>
      public void OnGetStyleGroups(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            ((AlfaControl)aCtrl).ClearData();
            var types = Enum.GetValues(typeof(UIStyleAttributeValueType));
            AlfaDataSet dataSet = new AlfaDataSet();
            dataSet.AddColumn("Name", AlfaValueType.String, false);
            foreach (UIStyleGroup styleGroup in Cntx.ModelSource.ThemeManager.StyleGroups)
            {
               if (styleGroup.Visibility == Visibility.Visible)
               {
                  dataSet.AddEmptyRow();
                  AlfaStrValue caption = new AlfaStrValue(styleGroup.Name, Tr.TranslateMM(styleGroup.Caption));
                  dataSet.PutValue(dataSet.Count - 1, "Name", caption);
                  dataSet[dataSet.Count - 1].Reference = styleGroup.Reference;

                  if (initialGroups.Contains(styleGroup.Reference))
                  {
                     dataSet[dataSet.Count - 1].IsSelected = true;
                  }
               }
            }
            aCtrl.DataSet = dataSet;
         }
         catch (System.Exception err)
         {
            aView.ErrorState.Set(err, AppError.Error);
         }
      }
   }
}
