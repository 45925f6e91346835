/*
 * Assigns or clears a design workspace across the design objects held by a model source, and
 * supplies a property grid with no real behaviour. The static SetWorkspace(AlfaModelSource,
 * string) walks each manager's collections and skips top-level entries marked private, except API
 * cultures, report folders and profiles, which have no such check. For each object it calls the
 * per-object SetWorkspace overload, which edits the object's TechInfo.Workspaces list and returns
 * whether the list changed. The caller sets a Changed flag only on a real edit. Nested items such
 * as properties, view entries and profile menu items flag their owner instead.
 */
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;
using AlfaCore;
using AlfaCore.ADIF;
using AlfaCore.DataWorkbench;
using AlfaCore.Events;
using System;
using System.ComponentModel;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using QuanoLix.Widgets;
using GlobalFilterParameter = AlfaCore.GlobalFilterParams.GlobalFilterParameter;
using AlfaCore.GlobalFilterParams;
using AlfaCore.ResourceBundles;
using AlfaCore.UIThemes.Models;

namespace ZendeLin
{
  public partial class AlfaMMDesignManager
  {
    /// <summary>
    /// Implements IAlfaPropertyGrid without any working grid behaviour. Each explicitly implemented
    /// member throws NotSupportedException. Each public member does nothing, returns null, or
    /// stores the model source, so only callers that stay on the public members can use it.
    /// </summary>
    private class DummyPropGrid : IAlfaPropertyGrid
    {
      /// <summary>
      /// Holds the model source given at construction; the ModelSource property reads and replaces
      /// it.
      /// </summary>
      private AlfaModelSource ms;
      public DummyPropGrid(AlfaModelSource aMS)
      {
        ms = aMS;
      }

      /// <summary>
      /// Selecting a tab or an item is unsupported and throws immediately.
      /// </summary>
      void IAlfaPropertyGrid.SelectMemberTab()
      {
        throw new NotSupportedException();
      }

        public void ExpandAllGridItems()
{
}

        /// <summary>
        /// Returns null for any editor type, so no member editor is ever offered.
        /// </summary>
        public object GetMemberEditor(Type editorBaseType, AlfaMemberDescriptor anOwner)
{
  return null;
}

    public object GetMethodEditor(Type editorBaseType, AlfaMethodDescriptor anOwner)
{
  return null;
}

        AlfaMemberDescriptor IAlfaPropertyGrid.FindMember(string aName)
{
  throw new NotSupportedException ();
}

    AlfaMethodDescriptor IAlfaPropertyGrid.FindMethod(string aName)
{
  throw new NotSupportedException ();
}

        void IAlfaPropertyGrid.SelectMethodTab()
{
  throw new NotSupportedException();
}

        void IAlfaPropertyGrid.SelectItem(PropertyDescriptor pd)
{
  throw new NotSupportedException();
}
/// <summary>
/// The only member with real state: it reads and replaces the model source passed to the
/// constructor.
/// </summary>
public AlfaModelSource ModelSource
{
	   get
	   {
        return ms;
	   }
	   set
	   {
        ms = value;
	   }
}


    public void Refresh()
{
}

    /// <summary>
    /// The setter discards the value and the getter always returns null, so no selection is ever
    /// kept.
    /// </summary>
    public object SelectedObject
{
	   get
	   {
        return null;
	   }
	   set
	   {
	   }
}

    /// <summary>
    /// Both accessors throw, so even reading visibility fails on this grid.
    /// </summary>
    bool IAlfaPropertyGrid.Visible
{
	   get
	   {
        throw new NotSupportedException();
	   }
	   set
	   {
        throw new NotSupportedException();
		}
}

    /// <summary>
    /// Read-only mode requests are ignored.
    /// </summary>
    public void SetReadOnlyMode(AlfaObjPropDescriptor pd)
{
}

    /// <summary>
    /// Messages are dropped without being shown.
    /// </summary>
    public void ShowMessage(string aMsg, MessageType aType)
{
}

    }

    /// <summary>
    /// Applies the workspace to each design collection of the model source. An empty aWorkspace,
    /// which is the default, removes all workspace assignments instead of adding one. A change is
    /// recorded only when the per-object overload reports a real edit, so calling twice with the
    /// same name flags nothing the second time.
    /// </summary>
    private static void SetWorkspace(AlfaModelSource ms, string aWorkspace = "")
    {
      // Classes report changes through the class model manager rather than a Changed flag. A
      // private class is skipped together with all its properties.
      ms.Classes.ForEach(delegate (AlfaClass aClass)
                         {
                           if(!aClass.IsPrivate)
                           {
                             if (SetWorkspace(aClass, aWorkspace))
                             {
                               ms.ExpandManager.ClassModelManager.SetClassChanged (aClass);
                             }
                             // A changed public property is recorded on its owning class.
                             foreach (AlfaProperty aProperty in aClass.Properties)
                             {
                               if (!aProperty.IsPrivate && SetWorkspace(aProperty, aWorkspace))
                               {
                                 ms.ExpandManager.ClassModelManager.SetClassChanged (aClass);
                               }
                             }
                           }                           
                         });

      // Enums and property groups use an IsPrivate() method, unlike the IsPrivate property checked
      // on classes and properties, and they flag themselves directly.
      ms.EnumManager.Enums.ForEach (delegate (AlfaEnum anObj)
                                    {
                                    if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
                                    {
                                      anObj.Changed = true;
                                    }
                                  });
      ms.ClassModelManager.PropertyGroups.ForEach (delegate (AlfaPropertyGroup anObj)
                                    {
                                      if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
                                      {
                                        anObj.Changed = true;
                                      }
                                    });
      // API cultures are updated without a private check, unlike the enums and property groups
      // before them.
      ms.MultiCultureManager.ApiCultures.ForEach (delegate (AlfaApiCulture anObj)
                                    {
                                      if (SetWorkspace(anObj, aWorkspace))
                                      {
                                        anObj.Changed = true;
                                      }
                                    });

      // These four flags are set unconditionally, even when no class, enum or property group
      // changed.
      ms.ExpandManager.ClassModelManager.Changed = true;
      ms.ExpandManager.ClassModelManager.ClassChanged = true;
      ms.ExpandManager.ClassModelManager.EnumChanged = true;
      ms.ExpandManager.ClassModelManager.PropertyGroupChanged = true;
      ms.DbExtensionManager.Views.ForEach(delegate(AlfaDbView anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });


      // The view-related collections below follow the same pattern: skip private entries, and flag
      // an entry only when its workspace list changed.
      AlfaViewManager vm = ms.ViewManager;
      vm.EditViews.ForEach(delegate (AlfaViewDef anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.CustomEditors.ForEach(delegate (AlfaViewDef anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.ClassSettingsArray.ForEach(delegate (AlfaClassSettings anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.ViewSchemes.ForEach(delegate (AlfaViewScheme anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.Presentations.ForEach(delegate (AlfaPresentationDef anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      // Object views also carry workspaces on their page entries and on those pages' sub-entries.
      // A change at any level flags the owning view, and the view's own private check also covers
      // its entries.
      vm.ObjectViews.ForEach(delegate (AlfaObjectViewDef anObj)
      {
        if (!anObj.IsPrivate())
        {
          if (SetWorkspace(anObj, aWorkspace))
          {
            anObj.Changed = true;
          }
          anObj.Entries.ForEach(delegate (AlfaViewEntry page)
          {
            // Entries that are not pages are skipped along with their sub-entries, and only two
            // levels are visited.
            if (page.IsPage)
            {
              if (SetWorkspace(page, aWorkspace))
              {
                anObj.Changed = true;
              }
              page.SubEntries.ForEach(delegate (AlfaViewEntry item)
              {
                if (SetWorkspace(item, aWorkspace))
                {
                  anObj.Changed = true;
                }
              });
            }
          });
        }
      });
      vm.Wizards.ForEach(delegate (AlfaWizardDef anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.TextTemplates.ForEach(delegate (AlfaTextTemplate anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.Monitors.ForEach(delegate (AlfaStateMonitorDef anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.IconGroups.ForEach(delegate (AlfaIconGroupDef anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.Selectors.ForEach(delegate (AlfaSelectorDef anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.VisualizationItems.ForEach(delegate (VisualizationItem anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.Widgets.ForEach(delegate (AlfaWidget anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.Conditions.ForEach(delegate (AlfaConditionDef anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.XmlObjects.ForEach(delegate (AlfaXmlObject anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.VisualizationItems.ForEach(delegate (VisualizationItem anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.BusinessFunctions.ForEach(delegate(AlfaBFunction anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      vm.GuiSchemes.ForEach(delegate(AlfaGuiScheme anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      // The report, publication, workbench, workflow, ADIF, diagram, event, resource, theme and
      // global filter collections that follow repeat the private-skip and flag-on-change pattern.
      ms.ReportManager.Reports.ForEach (delegate (AlfaReport anObj)
                                        {
                                          if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
                                          {
                                            anObj.Changed = true;
                                          }
                                        });
      // Report folders, like API cultures, have no private check.
      ms.ReportManager.ReportFolders.ForEach (delegate (AlfaReportFolder anObj)
                                              {
                                                if (SetWorkspace(anObj, aWorkspace))
                                                {
                                                  anObj.Changed = true;
                                                }
                                              });
      ms.PublicationManager.Publications.ForEach (delegate (AlfaPublicationDef anObj)
                                                  {
                                                    if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
                                                    {
                                                      anObj.Changed = true;
                                                    }
                                                  });
      ms.DataWorkbenchManager.DataWorkbenches.ForEach (delegate (DataWorkbenchDef anObj)
                                                       {
                                                         if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
                                                         {
                                                           anObj.Changed = true;
                                                         }
                                                       });
      ms.DataWorkbenchManager.ReportGroups.ForEach (delegate (DataWorkbenchReportGroupDef anObj)
                                                    {
                                                      if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
                                                      {
                                                        anObj.Changed = true;
                                                      }
                                                    });
      ms.WorkflowManager.DesignTimeTemplates.ForEach (delegate (AlfaWorkflowTemplate anObj)
                                               {
                                                 if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
                                                 {
                                                   anObj.Changed = true;
                                                 }
                                               });
      ms.ExpandManager.ADIFManager.Schemes.ForEach (delegate (ADIF_Scheme anObj)
                                                    {
                                                      if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
                                                      {
                                                        anObj.Changed = true;
                                                      }
                                                    });
      ms.DiagramManager.DiagramDefs.ForEach (delegate (AlfaDiagramDescription anObj)
                                                   {
                                                     if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
                                                     {
                                                       anObj.Changed = true;
                                                     }
                                                   });
      ms.DiagramManager.CustomItems.ForEach (delegate (AlfaDiagram anObj)
                                          {
                                            if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
                                            {
                                              anObj.Changed = true;
                                            }
                                          });
      ms.EventManager.EventTemplates.ForEach(delegate (AEMF_EventTemplate anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });

      ms.ResourceBundleManager.ResourceBundleSets.ForEach(delegate (ResourceBundleSet anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      ms.ThemeManager.StyleGroups.ForEach(delegate (UIStyleGroup anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });
      ms.ThemeManager.Themes.ForEach(delegate (UITheme anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });

      ms.GlobalFilterManager_design.GlobalFilterParametersDef.ForEach(delegate (GlobalFilterParameter anObj)
      {
        if (!anObj.IsPrivate() && SetWorkspace(anObj, aWorkspace))
        {
          anObj.Changed = true;
        }
      });

      /*profiles*/		
      foreach(AlfaUserProfile ap in ms.UserManager.Profiles)
      {
        // Profiles are updated regardless of privacy. A change to the profile or to any visited
        // menu item flags the profile.
        if(SetWorkspace(ap, aWorkspace))
        {
          ap.Changed = true;
        }
        // Menu items are visited only when a menu is set, and only two levels deep: the top items
        // and their direct children.
        if(ap.Menu != null)
        {
          foreach(ProfileMenuItem pmi in ap.MenuItems)
          {
            if(SetWorkspace(pmi, aWorkspace))
            {
              ap.Changed = true; ;
            }
            foreach (ProfileMenuItem pmi1 in pmi.Items)
            {
              if (SetWorkspace(pmi1, aWorkspace))
              {
                ap.Changed = true; ;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Edits one object's workspace list and reports whether it changed. Example: with Workspaces
    /// [A], passing B adds it and returns true, while passing A returns false. Passing an empty
    /// name clears the list and returns true, after which another empty call returns false.
    /// </summary>
    private static bool SetWorkspace(IIxviDexInfo anObj, string aWorkspace = "")
    {
      // An empty name means remove every workspace rather than add one, and the default argument
      // makes this the behaviour when no name is passed.
      if(aWorkspace.IsEmptyOrNull())
      {
        // Clearing an already empty list counts as no change, so the caller leaves Changed alone.
        if(anObj.TechInfo.Workspaces.Count > 0)
        {
          anObj.TechInfo.Workspaces.Clear();
          return true;
        }
        return false;
      }
      else
      {
        // The Contains check means repeated calls with the same name never add it twice.
        if(!anObj.TechInfo.Workspaces.Contains(aWorkspace))
        {
          anObj.TechInfo.Workspaces.Add(aWorkspace);
          return true;
        }
      }

      // Reached only when the name was already present in the list.
      return false;
    }
  }
}
