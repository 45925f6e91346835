/*
 * Property-grid descriptors for top-menu items, top menus and topics decide which link fields the
 * designer shows. They fill drop-down lists from the designer's model source, clear fields that
 * conflict when one link target is chosen, and convert lists to and from the collection editor.
 * Every descriptor reads the edited object through baseObject and the model through
 * designer.ModelSource. Field visibility is worked out once in the constructor and again whenever
 * the link or include type changes, and each such change is followed by grid.Refresh so the grid
 * picks up the new visibility. Each ChangeMember override adjusts related fields first and then
 * hands the value to base.ChangeMember, which stores it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;
using AlfaCore.DataWorkbench;
using System.Collections;

namespace ZendeLin
{
   //Explicit TopMenuItemDescriptor 
   public class TopMenuItemDescriptor : DesignerNodeDescriptor
   {
      public TopMenuItemDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner)
        : base(aGrid, aNode, aDesigner,"Top Menu Item","ZendeLin.TopMenuItemTemplate,ZendeLin")
      {
         // No argument is passed, so the link's stored AppLinkType decides which fields start out
         // visible.
         HideEnableFields();
      }

      /// <summary>
      /// A link points at one target at a time: picking a target clears the other target fields,
      /// and picking a new target usually clears Arguments too. Application and Explorer enter the
      /// outer block but match no branch, so they reach base.ChangeMember with nothing cleared.
      /// </summary>
      public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
      {
         GPTopMenuItem topitem = (GPTopMenuItem)baseObject;
         if (md.Name == "BusinessFunction" ||
             md.Name == "Report" ||
             md.Name == "GraphicView" ||
             md.Name == "ObjectView" ||
             md.Name == "AppLinkType" ||
             md.Name == "Application" ||
             md.Name == "Explorer" ||
             md.Name == "DataWorkbench")
         {
            // The cast assumes the item's Link is a GPAppLink whenever one of these members is
            // edited.
            GPAppLink link = (GPAppLink)topitem.Link;
            

            if (md.Name == "BusinessFunction")
            {
               
               // Fields are cleared only when the name really changes, so picking the same
               // business function again keeps its Arguments and references. A null value is
               // compared as an empty string.
               if ((aVal == null ? "" : (string)aVal) != link.BusinessFunction)
               {
                  link.Arguments = "";
                  link.ReportRef = "";
                  link.GraphicView = "";
                  link.DataWorkbench = "";
                  link.ObjectView = "";
                  link.BaseRef = "";
               }

            }
            // The other target fields are cleared every time, but Arguments and ReportRef only
            // change when the report name differs from the current one.
            if (md.Name == "Report")
            {
               link.BusinessFunction = "";
               link.GraphicView = "";
               link.DataWorkbench = "";
               link.ObjectView = "";
               link.BaseRef = "";
               string rep = aVal == null ? "" : (string)aVal;
               if (rep != link.Report )
               {
                  link.Arguments = "";
                  AlfaSql sql = new AlfaSql("ALFA_REPORT", "NAME");
                  // Single quotes are doubled before the name goes into the filter, so a report
                  // named O'Hara yields NAME='O''Hara'.
                  sql.Where = "NAME='" + rep.Replace("'", "''") + "'";
                  AlfaDataSet ds = designer.ModelSource.GetDataSet(sql);
                  // If no repository row matches, for example when the empty entry is picked,
                  // ReportRef keeps whatever value it had before.
                  if (ds != null && ds.Count > 0)
                  {
                     link.ReportRef = ds[0].Reference.ToString();
                  }
               }
            }
            // Unlike the other branches, this one clears Arguments whether or not the workbench
            // name changes, and it leaves BaseRef untouched.
            if (md.Name == "DataWorkbench")
            {
               link.BusinessFunction = "";
               link.Report = "";
               link.ReportRef = "";
               link.ObjectView = "";
               link.GraphicView = "";
               link.Arguments = "";
            }
            
            if (md.Name == "GraphicView")
            {
               link.BusinessFunction = "";
               link.Report = "";
               link.ReportRef = "";
               link.ObjectView = "";
               link.DataWorkbench = "";
               // Arguments are kept when the same view is picked again. Picking a different view
               // resets them.
               if ((aVal == null ? "" : (string)aVal) != link.GraphicView)
               {
                  link.Arguments = "";
               }
            }
            
            if (md.Name == "ObjectView")
            {
               link.BusinessFunction = "";
               link.Report = "";
               link.ReportRef = "";
               link.GraphicView = "";
               link.DataWorkbench = "";
               
               // Same rule as for GraphicView: Arguments are reset only when a different object
               // view is chosen.
               if ((aVal == null ? "" : (string)aVal) != link.ObjectView)
               {
                  link.Arguments = "";
               }
            }
            if (md.Name == "AppLinkType")
            {
               // A null value counts as BusinessFunction.
               GPAppLinkType type = aVal == null ? GPAppLinkType.BusinessFunction : (GPAppLinkType)aVal;
               if (type != link.AppLinkType)
               {
                  link.Arguments = "";
                  link.Report = "";
                  link.ReportRef = "";
                  link.BusinessFunction = "";
                  link.DataWorkbench = "";
                  link.GraphicView = "";
                  link.ObjectView = "";
                  link.BaseRef = "";
                  
                  // The new type is passed in explicitly because link.AppLinkType still holds the
                  // old value until base.ChangeMember stores it below. Without it, visibility
                  // would follow the previous type.
                  HideEnableFields(type);
                  grid.Refresh();
               }
                 
            }
         }
         // The original aVal is stored unchanged. The branches above only change the link's other
         // fields.
         return base.ChangeMember(md, aVal);
      }

      /// <summary>
      /// Members listed here get a drop-down of values from GetMemberCollection. View is listed
      /// although ChangeMember never handles it. AppLinkType is not listed and falls through to the
      /// base behavior.
      /// </summary>
      public override bool HasMemberCollection(AlfaMemberDescriptor md)
      {
         if (md.Name == "BusinessFunction" ||
             md.Name == "Report" ||
             md.Name == "GraphicView" ||
             md.Name == "ObjectView" ||
            
             md.Name == "Application" ||
             md.Name == "Explorer" ||

             md.Name == "View"
             ||
             md.Name == "DataWorkbench" 
             )
            return true;

         return base.HasMemberCollection(md);
      }
      /// <summary>
      /// Exclusive means the user can only pick from the supplied list, not type free text. The set
      /// of names matches HasMemberCollection.
      /// </summary>
      public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
      {
          if (md.Name == "BusinessFunction" ||
              md.Name == "Report" ||
              md.Name == "GraphicView" ||
              md.Name == "ObjectView" ||
              md.Name == "Application" ||
              md.Name == "Explorer" ||
              md.Name == "View"
              ||
              md.Name == "DataWorkbench" 
              )
            return true;
         return base.IsMemberCollectionExclusive(md);
      }
      /// <summary>
      /// Each list starts with an empty entry so a target can be cleared. The values come from a
      /// different model collection for each member.
      /// </summary>
      public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
      {
         GPTopMenuItem topitem = (GPTopMenuItem)baseObject;
         if (md.Name == "BusinessFunction" ||
             md.Name == "Report" ||
             md.Name == "GraphicView" ||
             md.Name == "ObjectView" ||
             md.Name == "Application" ||
             md.Name == "Explorer" ||
             md.Name == "View"
             ||
             md.Name == "DataWorkbench" 
             )
         {
            GPAppLink link = (GPAppLink)topitem.Link;
            AlfaStrArray sa = new AlfaStrArray();
            sa.Add("");
            if (md.Name == "BusinessFunction")
            {
               // Business functions whose Visibility is anything other than Visible are left out.
               for (int i = 0; i < designer.ModelSource.ViewManager.BusinessFunctions.Count; i++)
               {
                  AlfaBFunction rec = (AlfaBFunction)designer.ModelSource.ViewManager.BusinessFunctions[i];
                  if (rec.Visibility == Visibility.Visible)
                     sa.Add(rec.Name);
               }
            }
            if (md.Name == "Report")
            {
               //add the repository reports
               AlfaSql sqlrep = new AlfaSql("ALFA_REPORT", "NAME", "NAME");
               // The repository is queried on every list request. If GetDataSet returns null, only
               // the empty entry is offered.
               AlfaDataSet ds = designer.ModelSource.GetDataSet(sqlrep);
               if (ds != null)
               {
                  for (int rI = 0; rI < ds.Count; rI++)
                  {
                     AlfaDataSetRow dsRow = ds[rI];
                     sa.Add(dsRow.GetString(0, true));
                  }
               }
            }
            if (md.Name == "GraphicView")
            {

               // One GraphicView field serves two link types. For GraphicView it offers the
               // visible views. For any other type it offers the start views of the main
               // design-time project, which matches the StartView case in HideEnableFields.
               if (topitem.AppLinkType == GPAppLinkType.GraphicView)
               {
                  for (int i = 0; i < designer.ModelSource.ViewManager.Views.Count; i++)
                  {
                     AlfaViewDef view = (AlfaViewDef)designer.ModelSource.ViewManager.Views[i];
                     if (view.Visibility == Visibility.Visible)
                        sa.Add(view.Name);
                  }

               }
               else
               {
                  //startpages
                  for (int i = 0; i < designer.ModelSource.GPManager.MainDesignTimeProject.StartViews.Count; i++)
                  {
                     sa.Add((designer.ModelSource.GPManager.MainDesignTimeProject.StartViews[i]).Name);
                  }

               }

            }

            if (md.Name == "ObjectView")
            {
               // Object views are added without any visibility filter.
               for (int i = 0; i < designer.ModelSource.ViewManager.ObjectViews.Count; i++)
               {
                  sa.Add(((AlfaObjectDef)designer.ModelSource.ViewManager.ObjectViews[i]).Name);
               }
            }

            if (md.Name == "DataWorkbench")
            {
               for (int i = 0; i < designer.ModelSource.DataWorkbenchManager.DataWorkbenches.Count; i++)
               {
                  // Data workbench names are likewise added unfiltered.
                  sa.Add(designer.ModelSource.DataWorkbenchManager.DataWorkbenches[i].Name);
               }
            }
            return new StandardValuesCollection(sa);
         }
         return base.GetMemberCollection(md);
      }

      /// <summary>
      /// All ten link-related fields are hidden first. What gets shown again depends on the link:
      /// nothing if there is no link, only Url and Relative for a link that is not a GPAppLink, and
      /// AppLinkType, Arguments and the one matching target field for a GPAppLink. Each Find result
      /// is used directly, so every listed member name is expected to exist.
      /// </summary>
      void HideEnableFields(object arg=null)
      {
         GPTopMenuItem topitem = (GPTopMenuItem)baseObject;

         AlfaMemberDescriptor md = null;


         md = (AlfaMemberDescriptor)Members.Find("Url", false);
         md.Visible = false;

         md = (AlfaMemberDescriptor)Members.Find("Relative", false);
         md.Visible = false;

         md = (AlfaMemberDescriptor)Members.Find("AppLinkType", false);
         md.Visible = false;

         md = (AlfaMemberDescriptor)Members.Find("BusinessFunction", false);
         md.Visible = false;

         md = (AlfaMemberDescriptor)Members.Find("Arguments", false);
         md.Visible = false;

         md = (AlfaMemberDescriptor)Members.Find("Report", false);
         md.Visible = false;

         md = (AlfaMemberDescriptor)Members.Find("DataWorkbench", false);
         md.Visible = false;

         md = (AlfaMemberDescriptor)Members.Find("GraphicView", false);
         md.Visible = false;

         md = (AlfaMemberDescriptor)Members.Find("ObjectView", false);
         md.Visible = false;

         md = (AlfaMemberDescriptor)Members.Find("BaseRef", false);
         md.Visible = false;
         if (topitem.Link != null)
         {
            if (topitem.Link is GPAppLink)
            {
               GPAppLinkType type = ((GPAppLink)topitem.Link).AppLinkType;

               // An explicit GPAppLinkType argument overrides the stored type. ChangeMember uses
               // this before the new type has been saved.
               if (arg != null && arg is GPAppLinkType)
                  type = ((GPAppLinkType)arg);

               // enableOthers never changes from true, so the loop below sets IsEnabled to true on
               // every listed member.
               bool enableOthers = true;
               md = (AlfaMemberDescriptor)Members.Find("AppLinkType", false);
               md.Visible = true;

               md = (AlfaMemberDescriptor)Members.Find("Arguments", false);
               // Arguments are shown for every type except StartView and DataWorkbench. For
               // example, a DataWorkbench link hides Arguments but shows the DataWorkbench field.
               md.Visible = type != GPAppLinkType.StartView && type != GPAppLinkType.DataWorkbench;

               for (int i = 0; i < Members.Count; i++)
               {
                  md = (AlfaMemberDescriptor)Members[i];
                  if (md.Name == "BusinessFunction" ||
                      md.Name == "Report" ||
                      md.Name == "GraphicView" ||
                      md.Name == "ObjectView" ||
                      md.Name == "AppLinkType" ||
                    
                      md.Name == "Application" ||
                      md.Name == "Explorer" ||

                      md.Name == "View"
                      ||
                      md.Name == "DataWorkbench" 
                      )
                  {

                     md.IsEnabled = enableOthers;
                  }
               }

               md = (AlfaMemberDescriptor)Members.Find("BusinessFunction", false);
               md.Visible = type == GPAppLinkType.BusinessFunction;

               md = (AlfaMemberDescriptor)Members.Find("Report", false);
               md.Visible = type == GPAppLinkType.Report;

               md = (AlfaMemberDescriptor)Members.Find("GraphicView", false);
               // StartView reuses the GraphicView field, whose list then holds start views instead
               // of views.
               md.Visible = type == GPAppLinkType.GraphicView || type == GPAppLinkType.StartView;

               md = (AlfaMemberDescriptor)Members.Find("DataWorkbench", false);
               md.Visible = type == GPAppLinkType.DataWorkbench;

               md = (AlfaMemberDescriptor)Members.Find("ObjectView", false);
               md.Visible = type == GPAppLinkType.ObjectView;

               md = (AlfaMemberDescriptor)Members.Find("BaseRef", false);
               // BaseRef is shown only for ObjectView links.
               md.Visible = type == GPAppLinkType.ObjectView || type == GPAppLinkType.ObjectView;

            }
            else
            {
               // A link that is not a GPAppLink is edited as a plain address, so only Url and
               // Relative are shown.
               md = (AlfaMemberDescriptor)Members.Find("Url", false);
               md.Visible = true;

               md = (AlfaMemberDescriptor)Members.Find("Relative", false);
               md.Visible = true;

            }
         }
      }
      /// <summary>
      /// For Items, the editor gets the item's live child list. For any other property it gets
      /// null.
      /// </summary>
      public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
      {
         System.Collections.IList ret = null;
         if (pd.Name == "Items")
         {
            ret = ((GPTopMenuItem)BaseObject).Items;
         }
         return ret;
      }
      /// <summary>
      /// The edited list is copied into a new GPTopMenuItemArray, and every element must be a
      /// GPTopMenuItem or the cast fails. Properties other than Items return null.
      /// </summary>
      public override Object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
      {
         Object ret = null;
         if (pd.Name == "Items")
         {
            GPTopMenuItemArray res = new GPTopMenuItemArray();
            for (int i = 0; i < resArray.Count; i++)
            {
               res.Add((GPTopMenuItem)resArray[i]);

            }
            ret = res;
         }
         return ret;
      }

   }
   //Explicit TopMenuDescriptor 
   public class TopMenuDescriptor : DesignerNodeDescriptor
   {
      public TopMenuDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner)
        : base(aGrid, aNode, aDesigner,"Top Menu", "ZendeLin.TopMenuTemplate,ZendeLin")
      {
      }
      /// <summary>
      /// Same pattern as the menu item: Items exposes the menu's own child list, and any other
      /// property gets null.
      /// </summary>
      public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
      {
         System.Collections.IList ret = null;
         if (pd.Name == "Items")
         {
            ret = ((GPTopMenu)BaseObject).Items;
         }
         return ret;
      }
      /// <summary>
      /// The editor's result is rebuilt as a GPTopMenuItemArray, with each element cast to
      /// GPTopMenuItem.
      /// </summary>
      public override Object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
      {
         Object ret = null;
         if (pd.Name == "Items")
         {
            GPTopMenuItemArray res = new GPTopMenuItemArray();
            for (int i = 0; i < resArray.Count; i++)
            {
               res.Add((GPTopMenuItem)resArray[i]);

            }
            ret = res;
         }
         return ret;
      }
   }
   /// <summary>
   /// Shared base for topic descriptors. It limits FrameToUse to the empty string, "topicFrame" or
   /// "subTopicFrame".
   /// </summary>
   public class TopicBaseDescriptor : DesignerNodeDescriptor
   {
        public TopicBaseDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner, string aName, string aTempl)
          : base(aGrid, aNode, aDesigner,aName,aTempl)
        {

        }

        public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
      {

         if (md.Name == "FrameToUse")
         {
            GPTopicBase aBase = (GPTopicBase)baseObject;
            string value = aVal == null ? "" : (string)aVal;
            // Any other non-empty value is swapped for the current FrameToUse, so the stored value
            // stays the same. For example, entering "mainFrame" leaves the previous frame in
            // place, while null or empty clears it.
            if (!String.IsNullOrEmpty(value) && value != "topicFrame" && value != "subTopicFrame")
            {
               aVal = aBase.FrameToUse;
            }
         }
         return base.ChangeMember(md, aVal);
      }
      public override bool HasMemberCollection(AlfaMemberDescriptor md)
      {
         if (md.Name == "FrameToUse")
            return true;
         return base.HasMemberCollection(md);
      }
      public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
      {
         if (md.Name == "FrameToUse")
            return true;
         return base.IsMemberCollectionExclusive(md);
      }
      /// <summary>
      /// The list offers the empty entry plus the two accepted frame names, matching the check in
      /// ChangeMember. Because it is exclusive, free text is normally not offered.
      /// </summary>
      public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
      {
         StandardValuesCollection ret = null;
         if (md.Name == "FrameToUse")
         {
            AlfaStrArray sa = new AlfaStrArray();
            sa.Add("");
            sa.Add("topicFrame");
            sa.Add("subTopicFrame");

            ret = new StandardValuesCollection(sa);
         }
         else
         {
            ret = base.GetMemberCollection(md);
         }
         return ret;
      }
   }
   //Explicit TopicDescriptor 
   public class TopicDescriptor : TopicBaseDescriptor
   {
      public TopicDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner)
        : base(aGrid, aNode, aDesigner,"Topic", "ZendeLin.TopicTemplate,ZendeLin")
      {
         
        // The node itself is cast to GPTopic here, and its InclObjType decides whether Report or
        // GraphicView starts out visible.
        HideEnableFields(((GPTopic)aNode).InclObjType);

      }
      

      /// <summary>
      /// A topic holds at most one of Report or GraphicView. Choosing one clears the other, and
      /// changing InclObjType clears both along with Arguments and ReportRef.
      /// </summary>
      public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
      {


         GPTopic topic = (GPTopic)baseObject;
         if (md.Name == "Report" || md.Name == "GraphicView" || md.Name == "InclObjType")
         {
            if (md.Name == "Report")
            {
               // GraphicView is cleared on every Report edit. Arguments and ReportRef change only
               // when the report name differs, and ReportRef keeps its old value if no repository
               // row matches.
               topic.GraphicView = "";
               string rep = aVal == null ? "" : (string)aVal;
               if (rep != topic.Report)
               {
                  topic.Arguments = "";
                  AlfaSql sql = new AlfaSql("ALFA_REPORT", "NAME");
                  sql.Where = "NAME='" + rep.Replace("'", "''") + "'";
                  AlfaDataSet ds = designer.ModelSource.GetDataSet(sql);
                  if (ds != null && ds.Count > 0)
                  {
                     topic.ReportRef = ds[0].Reference.ToString();
                  }
               }
            }
            if (md.Name == "GraphicView")
            {
               topic.Report = "";
               topic.ReportRef = "";
               // Arguments survive when the same view is chosen again.
               if ((aVal == null ? "" : (string)aVal) != topic.GraphicView)
               {
                  topic.Arguments = "";
               }
            }
            if (md.Name == "InclObjType")
            {
               // A null value counts as GraphicView.
               GPIncludedObjectType type = aVal == null ? GPIncludedObjectType.GraphicView : (GPIncludedObjectType)aVal;
               if (type != topic.InclObjType)
               {
                  topic.Arguments = "";
                  topic.Report = "";
                  topic.ReportRef = "";
                  topic.GraphicView = "";
                  // The new type is passed in because topic.InclObjType is updated only by
                  // base.ChangeMember further down.
                  HideEnableFields(type);
                  grid.Refresh();
               }

            }
         }
         return base.ChangeMember(md, aVal);
      }
      public override bool HasMemberCollection(AlfaMemberDescriptor md)
      {
         if (md.Name == "Report" || md.Name == "GraphicView")
            return true;
         
         return base.HasMemberCollection(md);
      }
      public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
      {
         if (md.Name == "Report" || md.Name == "GraphicView" )
            return true;
         return base.IsMemberCollectionExclusive(md);
      }
      /// <summary>
      /// Report is filled from the ALFA_REPORT repository table, and GraphicView from the visible
      /// views only. Start views are never offered here.
      /// </summary>
      public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
      {
         if (md.Name == "Report" ||
             md.Name == "GraphicView")
         {

            AlfaStrArray sa = new AlfaStrArray();
            sa.Add("");
            if (md.Name == "Report")
            {
               //add the repository reports
               AlfaSql sqlrep = new AlfaSql("ALFA_REPORT", "NAME", "NAME");
               AlfaDataSet ds = designer.ModelSource.GetDataSet(sqlrep);
               if (ds != null)
               {
                  for (int rI = 0; rI < ds.Count; rI++)
                  {
                     AlfaDataSetRow dsRow = ds[rI];
                     sa.Add(dsRow.GetString(0, true));
                  }
               }
            }
            if (md.Name == "GraphicView")
            {
               for (int i = 0; i < designer.ModelSource.ViewManager.Views.Count; i++)
               {
                  AlfaViewDef view = (AlfaViewDef)designer.ModelSource.ViewManager.Views[i];
                  if (view.Visibility == Visibility.Visible)
                     sa.Add(view.Name);
               }
            }
            
            return new StandardValuesCollection(sa);
         }
         return base.GetMemberCollection(md);
      }
      /// <summary>
      /// Links and Topics each return the topic's live list. Any other property returns null.
      /// </summary>
      public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
      {
         System.Collections.IList ret = null;
         if (pd.Name == "Links")
         {
             ret = ((GPTopic)BaseObject).Links;
         }
         if (pd.Name == "Topics")
         {
             ret = ((GPTopic)BaseObject).Topics;
         }
        
         return ret;
      }
      public override Object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
      {
         // Links are rebuilt as a GPLinkArray and Topics as a GPTopicArray. For any other property
         // the result stays null.
         Object ret = null;
         if (pd.Name == "Links")
         {
            GPLinkArray res = new GPLinkArray();
            for (int i = 0; i < resArray.Count; i++)
            {
               res.Add((GPLink)resArray[i]);

            }
            ret = res;
         }
         if (pd.Name == "Topics")
         {
            GPTopicArray res = new GPTopicArray();
            for (int i = 0; i < resArray.Count; i++)
            {
               // Elements are cast to GPTopicBase, not GPTopic, so the Topics array can hold any
               // topic-base type.
               res.Add((GPTopicBase)resArray[i]);

            }
            ret = res;
         }
        
         return ret;
      }
      /// <summary>
      /// Report and GraphicView are both enabled first, because enableOthers is always true. Then
      /// only the field matching objType is shown, so an include type other than Report or
      /// GraphicView hides both.
      /// </summary>
      void  HideEnableFields(GPIncludedObjectType objType)
      {
         bool enableOthers=true;
         AlfaMemberDescriptor md=null;
         for (int i = 0; i < Members.Count; i++)
         {
            
            md = (AlfaMemberDescriptor)Members[i];
            if (md.Name == "Report" ||
                md.Name == "GraphicView")

            {
               
               md.IsEnabled = enableOthers;
            }
         }

         GPTopic topic = (GPTopic)baseObject;

         md = (AlfaMemberDescriptor)Members.Find("Report", false);
         md.Visible = objType == GPIncludedObjectType.Report;

         md = (AlfaMemberDescriptor)Members.Find("GraphicView", false);
         md.Visible = objType == GPIncludedObjectType.GraphicView;
         
      }

   }
}
