/*
 * Drives the property-grid editing of an application link node, where the link's type selects
 * which one target field (business function, report, view, object view or data workbench) is shown
 * and filled. Editing a target clears the other targets and, when the value changes, the
 * arguments. The constructors and any change of the type call HideEnableFields so that only the
 * fields for the current type appear. The dropdown-related overrides agree on one set of member
 * names: the grid offers a fixed pick list for them, built from the designer's model source.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.ComponentModel;

namespace ZendeLin
{
	public class AppLinkDescriptor : DesignerNodeDescriptor
	{
		/// <summary>
		/// Passes a fixed display name and template type name to the base descriptor, then sets
		/// field visibility from the node's current link type before the grid shows it.
		/// </summary>
		public AppLinkDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner)
			: base( aGrid, aNode,aDesigner,"Application Link","ZendeLin.AppLinkTemplate,ZendeLin")
		{
            HideEnableFields(((GPAppLink)aNode).AppLinkType);
        }

        /// <summary>
        /// Lets derived descriptors supply their own name and template while still getting the same
        /// visibility setup.
        /// </summary>
        protected AppLinkDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner,String aName,String aTempl)
            : base(aGrid, aNode, aDesigner, aName, aTempl)
        {
            HideEnableFields(((GPAppLink)aNode).AppLinkType);
        }

        /// <summary>
        /// Runs its clearing before handing the change to the base descriptor, while the node still
        /// holds its current value, so the "changed?" comparisons see the old value. Application
        /// and Explorer pass the outer test but have no branch, so they go straight to the base
        /// call.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
		{
            GPAppLink gpNode = (GPAppLink)baseObject;

            if(md.Name=="BusinessFunction" || md.Name=="Report" || md.Name=="GraphicView" || 
                md.Name == "ObjectView"    || md.Name=="AppLinkType" || md.Name=="Application" || md.Name=="Explorer" ||
                md.Name == "DataWorkbench")
            {
                if(md.Name=="BusinessFunction")
                {
                    // A null value counts as the empty string, so clearing an already empty
                    // business function leaves the other fields untouched.
                    if ((aVal == null ? "" : (string)aVal) != gpNode.BusinessFunction)
                    {
                        gpNode.Arguments = ""; //Reset Arguments! This is controlled!
                        gpNode.Report = "";
                        gpNode.ReportRef = "";
                        gpNode.GraphicView = "";
                        gpNode.ObjectView = "";
                        gpNode.DataWorkbench = "";
                        gpNode.BaseRef = "";
                    }
                }
                // The other targets are cleared on every Report edit, but Arguments are reset only
                // when the name actually differs from the stored one.
                if (md.Name == "Report")
                {
                    gpNode.BusinessFunction = "";
                    gpNode.GraphicView = "";
                    gpNode.DataWorkbench = "";
                    gpNode.ObjectView = "";
                    gpNode.BaseRef = "";
                    String lReport = aVal == null ? "" : (string)aVal;
                    if (lReport != gpNode.Report)
                    {
                        gpNode.Arguments = ""; //Reset Arguments!! This is controlled!
                        AlfaSql lAS = new AlfaSql("ALFA_REPORT", "NAME");
                        // Single quotes are doubled so a name such as O'Neil becomes 'O''Neil'
                        // inside the SQL literal.
                        lAS.Where = "NAME='" + lReport.Replace("'", "''") + "'";
                        AlfaDataSet lDS = designer.ModelSource.GetDataSet(lAS);
                        // If no row matches, ReportRef is left as it was.
                        if (lDS != null && lDS.Count > 0)
                        {
                            gpNode.ReportRef = lDS[0].Reference + "";
                        }
                    }
                }
                // Unlike the Report branch, this branch and the ObjectView one leave BaseRef as it
                // is.
                if (md.Name == "GraphicView")
                {
                    gpNode.BusinessFunction = "";
                    gpNode.Report = "";
                    gpNode.ReportRef = "";
                    gpNode.ObjectView = "";
                    gpNode.DataWorkbench = "";
                    if ((aVal == null ? "" : (string)aVal) != gpNode.GraphicView)
                        gpNode.Arguments = ""; //Reset Arguments! This is controlled!
                }
                // Arguments are cleared here on every edit, even when the same workbench is chosen
                // again.
                if (md.Name == "DataWorkbench")
                {
                    gpNode.BusinessFunction = "";
                    gpNode.Report = "";
                    gpNode.ReportRef = "";
                    gpNode.ObjectView = "";
                    gpNode.GraphicView = "";
                    gpNode.Arguments = "";
                }
                if (md.Name == "ObjectView")
                {
                    gpNode.BusinessFunction = "";
                    gpNode.Report = "";
                    gpNode.ReportRef = "";
                    gpNode.GraphicView = "";
                    gpNode.DataWorkbench = "";
                    if ((aVal == null ? "" : (string)aVal) != gpNode.ObjectView)
                        gpNode.Arguments = ""; //Reset Arguments! This is controlled!
                }
                if (md.Name == "AppLinkType")
                {
                    // A null type is read as BusinessFunction, so clearing the type field behaves
                    // like switching to business-function links.
                    GPAppLinkType lType = aVal == null ? GPAppLinkType.BusinessFunction : (GPAppLinkType)aVal;
                    if (lType != gpNode.AppLinkType)
                    {
                        gpNode.BusinessFunction = "";
                        gpNode.Arguments = "";
                        gpNode.Report = "";
                        gpNode.ReportRef = "";
                        gpNode.GraphicView = "";
                        gpNode.DataWorkbench = "";
                        gpNode.ObjectView = "";
                        gpNode.BaseRef = "";
                        // After every target is cleared, visibility is recomputed for the new type
                        // and the grid is refreshed so rows hidden or shown by HideEnableFields
                        // are redrawn.
                        HideEnableFields(lType);
                        grid.Refresh();
                    }

                }
            }
            return base.ChangeMember(md, aVal);
		}


		/// <summary>
		/// Uses the same names as IsMemberCollectionExclusive and GetMemberCollection, so each of
		/// these members gets a pick list; a name added to one method must be added to the others.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if(md.Name=="BusinessFunction" || md.Name=="Report" || md.Name=="GraphicView" ||
                md.Name == "ObjectView" || md.Name=="Application" || md.Name=="Explorer" ||
                md.Name=="View"         || md.Name == "DataWorkbench") 
				return true;
			return base.HasMemberCollection (md);
		}

		/// <summary>
		/// Exclusive means the user must pick from the list rather than type free text.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md) 
		{
			if(md.Name=="BusinessFunction" || md.Name=="Report" || md.Name=="GraphicView" || 
                md.Name == "ObjectView" || md.Name=="Application" || md.Name=="Explorer" || 
                md.Name=="View"         || md.Name == "DataWorkbench") 
				return true;
			return base.IsMemberCollectionExclusive (md);
		}

		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md) 
		{
			GPAppLink gpNode = (GPAppLink)baseObject;
			if(md.Name=="BusinessFunction" || md.Name=="Report" || md.Name=="GraphicView" || 
                md.Name == "ObjectView" || md.Name=="Application" || md.Name=="Explorer" || 
                md.Name=="View"         || md.Name == "DataWorkbench") 
			{
				AlfaStrArray l = new AlfaStrArray();
				// The leading empty entry lets the user clear the field; for Application, Explorer
				// and View no branch below adds names, so their list holds only this entry.
				l.Add("");
				if(md.Name=="BusinessFunction")
				{
					for (int i = 0; i < designer.ModelSource.ViewManager.BusinessFunctions.Count; i++)
					{
                        AlfaBFunction lBF = designer.ModelSource.ViewManager.BusinessFunctions[i];
						// Hidden business functions are left out of the list.
						if (lBF.Visibility == Visibility.Visible)
							l.Add(lBF.Name);
					}
				}
				if(md.Name=="Report")
				{
					AlfaSql lAS = new AlfaSql("ALFA_REPORT", "NAME", "NAME");
					AlfaDataSet lDS = designer.ModelSource.GetDataSet(lAS);
					if (lDS != null)
					{
						for (int i = 0; i < lDS.Count; i++)
						{
							AlfaDataSetRow r = (AlfaDataSetRow)lDS[i];
							// Rows come from the ALFA_REPORT table; column 0 is the NAME column
							// selected above.
							l.Add(r.GetString(0,true));
						}
					}
				}
				if(md.Name=="GraphicView")
				{
					// GuideView links list visible view definitions, while any other type lists
					// the start views of the main design-time project, with no visibility filter.
					if (gpNode.AppLinkType == GPAppLinkType.GuideView)
					{
						for (int i = 0; i < designer.ModelSource.ViewManager.Views.Count; i++)
						{
							AlfaViewDef lVD = designer.ModelSource.ViewManager.Views[i];
							if (lVD.Visibility == Visibility.Visible)
								l.Add(lVD.Name);
						}
					}
					else
					{
						for (int i = 0; i < designer.ModelSource.GPManager.MainDesignTimeProject.StartViews.Count; i++)
							l.Add(designer.ModelSource.GPManager.MainDesignTimeProject.StartViews[i].Name);
					}
				}
                if (md.Name == "ObjectView")
                {
                    for (int i = 0; i < designer.ModelSource.ViewManager.ObjectViews.Count; i++)
                        l.Add(designer.ModelSource.ViewManager.ObjectViews[i].Name);
                }
                if (md.Name == "DataWorkbench")
                {
                    for (int i = 0; i < designer.ModelSource.DataWorkbenchManager.DataWorkbenches.Count; i++)
                        l.Add(designer.ModelSource.DataWorkbenchManager.DataWorkbenches[i].Name);
                }
                return new TypeConverter.StandardValuesCollection(l);
			}
			else
				return base.GetMemberCollection (md);
		}


        /// <summary>
        /// Looks up members by name with Members.Find and casts the result, so each named property
        /// is expected to exist on the descriptor.
        /// </summary>
        private void HideEnableFields(GPAppLinkType linkType)
        {
            bool lEnable = true;
            AlfaObjPropDescriptor lP;
            // Search nodes never show the link type selector.
            if (baseObject is GPSearch)
            {
                lP = (AlfaObjPropDescriptor)Members.Find("AppLinkType", false);
                lP.Visible = false;
            }
            // Re-enables every link-target property on each call, before the visibility rules for
            // the given type are applied.
            for (int i = 0; i < Members.Count; i++)
            {
                lP = (AlfaObjPropDescriptor)Members[i];
                if (lP.Name == "BusinessFunction" || lP.Name == "Report" || lP.Name == "GraphicView" || lP.Name == "ObjectView" ||
                    lP.Name == "AppLinkType" || lP.Name == "Application" || lP.Name == "Explorer" || lP.Name == "View")
                {
                    lP.IsEnabled = lEnable;
                }
            }

            GPAppLink gpNode = (GPAppLink)baseObject;
            lP = (AlfaObjPropDescriptor)Members.Find("BusinessFunction", false);
            lP.Visible = linkType == GPAppLinkType.BusinessFunction;
            lP = (AlfaObjPropDescriptor)Members.Find("Report", false);
            lP.Visible = linkType == GPAppLinkType.Report;
            lP = (AlfaObjPropDescriptor)Members.Find("GraphicView", false);
            // One GraphicView field serves both GuideView and StartView links; GetMemberCollection
            // picks which list it shows.
            lP.Visible = linkType == GPAppLinkType.GuideView || linkType == GPAppLinkType.StartView;
            lP = (AlfaObjPropDescriptor)Members.Find("ObjectView", false);
            lP.Visible = linkType == GPAppLinkType.ObjectView;
            lP = (AlfaObjPropDescriptor)Members.Find("DataWorkbench", false);
            lP.Visible = linkType == GPAppLinkType.DataWorkbench;
            lP = (AlfaObjPropDescriptor)Members.Find("BaseRef", false);
            lP.Visible = linkType == GPAppLinkType.ObjectView || linkType == GPAppLinkType.ObjectView;
            lP = (AlfaObjPropDescriptor)Members.Find("Arguments", false);
            // Arguments are shown for every type except StartView and DataWorkbench.
            lP.Visible = linkType != GPAppLinkType.StartView && linkType != GPAppLinkType.DataWorkbench;
        }
    }
}
