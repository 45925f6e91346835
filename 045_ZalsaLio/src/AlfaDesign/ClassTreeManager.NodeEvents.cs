/*
 * Reacts to property-grid edits on the currently selected tree node and keeps the model and the
 * tree in step. OnNodeChanged picks a branch by the type of the node's Tag. Each branch marks the
 * class or the model as changed, sets ms.ExpandManager.Changed, and refreshes the node's text,
 * image or subtree. Recursive helpers search the tree for class, property, key and audit-key nodes
 * and select them; these are used after a class node is rebuilt. The rest decides which nodes the
 * manager owns and builds their context menu.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Exceptions;
using AlfaCore;
using PrideRen;
using BellaTra;

namespace AlfaDesign
{
  public partial class ClassTreeManager : DesignTreeManager
  {
    /// <summary>
    /// Works on SelectedNode, not on sender. The class, key, operation and generic-operation
    /// branches return, but the branches from AlfaProperty onward do not, so the later type checks
    /// still run after them.
    /// </summary>
    public void OnNodeChanged( Object sender, AlfaDEventArgs e )
    {
      TreeNode node = SelectedNode;
      if ( !IsRepositoryEditable( node.Tag as IDefAttributes ) ) return;
      // Runs for any tag that implements this interface, before the type-specific branches below.
      if ( node.Tag is IIxviDexInfo )
        ( ( IIxviDexInfo ) node.Tag ).TechInfo.ChangeTechInfo();

      if ( node.Tag is AlfaClass )
      {
        // node.Text still shows the name from before the edit, because it is only reassigned
        // further down, so a difference here means a rename. For example, text "Order" and cl.Name
        // "Orders" pass ("Order", "Orders") to the source, report and workflow managers.
        String oldName = node.Text;
        AlfaClass cl = ( AlfaClass ) node.Tag;
        if ( oldName != cl.Name )
        {
          MMManager.RenameClass( cl );
          MMManager.ModelSource.SourceManager.RenameClass( oldName, cl.Name );
          MMManager.ModelSource.ReportManager.RenameClass( oldName, cl.Name );
          MMManager.ModelSource.WorkflowManager.RenameClass( oldName, cl.Name );
          // RescanNodeNames walks the whole class tree and retitles every node tagged with this
          // same class instance. BeginUpdate/EndUpdate stop the tree from repainting during the
          // walk. With no classRoot the walk is skipped.
          if ( classRoot != null )
          {
            BeginUpdate();
            RescanNodeNames( classRoot, cl );
            EndUpdate();
          }
        }
        // Runs on every class edit, not only on renames.
        cl.InitCodeExecutor( AlfaRunTimeEnv.ModelSource.AssemblyManager );

        MMManager.SetClassChanged( cl );
        ms.ExpandManager.Changed = true;
        node.Text = cl.Name;
        SetNodeImage( node );
        return;
      }
      if ( node.Tag is AlfaAuditKey )
      {
        // An audit-key node sits two levels below its class node. The duplicate check throws
        // before the class is marked changed.
        AlfaClass cl = ( AlfaClass ) node.Parent.Parent.Tag;
        AlfaAuditKey key = ( AlfaAuditKey ) node.Tag;
        AlfaAuditKey equalKey = cl.FindEqualAuditKey( key );
        if ( equalKey != null )
          throw new AlfaSystemException( String.Format( Tr.Translate( "The new audit key {0} duplicates content of the existing audit key {1}" ), ( ( AlfaClassKey ) key ).Name, ( ( AlfaClassKey ) equalKey ).Name, cl.Name ) );

        // For a system key the node text, image and change flags are left as they were.
        if ( key.IsSystem )
          return;
        node.Text = ( ( AlfaClassKey ) key ).Name;
        MMManager.SetClassChanged( cl );
        ms.ExpandManager.Changed = true;
        SetNodeImage( node );
        return;
      }
      if ( node.Tag is AlfaClassKey )
      {
        AlfaClassKey key = ( AlfaClassKey ) node.Tag;
        // The text is set before the duplicate check, so the node already shows the new name when
        // the check throws.
        node.Text = key.Name;

        AlfaClass cl = ( AlfaClass ) node.Parent.Parent.Tag;
        AlfaClassKey equalKey = cl.FindEqualClassKey( key );
        if ( equalKey != null ) throw new AlfaSystemException(String.Format( Tr.Translate( "The new class key {0} duplicates content of the existing class key {1}" ), key.Name, equalKey.Name, cl.Name ) );

        MMManager.SetClassChanged( cl );
        ms.ExpandManager.Changed = true;
        SetNodeImage( node );
        return;
      }
    
      ClassOperation op = node.Tag as ClassOperation;
      if ( op != null )
      {
        // Operation nodes also sit two levels below the class node.
        TreeNode clNode = node.Parent.Parent;
        AlfaClass cl = clNode.Tag as AlfaClass;
        // A blank caption falls back to the name. For example, Type "Action", Caption "  " and
        // Name "Recalc" give "Action: Recalc".
        node.Text = op.Type + ": " + ( String.IsNullOrWhiteSpace( op.Caption ) ? op.Name : op.Caption );
        MMManager.SetClassChanged( cl );
        ms.ExpandManager.Changed = true;
        // Only an edit to Type_Design sets the node's property-grid object again.
        if ( e.Property.Name.Equals( "Type_Design" ) )
          SetPropertyGridObject( node );
        return;
      }
      // The generic-operations group node is tagged with the string constant itself, and its
      // parent is the class node. All of its operation children are rebuilt.
      if ( node.Tag is string && GENERIC_OPERATIONS.Equals( node.Tag ) )
      {
        AlfaClass cl = node.Parent.Tag as AlfaClass;
        MMManager.SetClassChanged( cl );
        ms.ExpandManager.Changed = true;
        BeginUpdate();
        RebuildClassOperationNodes( node, cl, true );
        EndUpdate();
        return;
      }
      AlfaProperty prop = node.Tag as AlfaProperty;

      if(prop != null)
      {
        // BuildClassNode below rebuilds the class node's children. SelectProperty then finds the
        // property node again by class and property name, searching the calculated or the ordinary
        // properties group, so the selection lands on the rebuilt node.
        TreeNode classNode = GetClassNode(node);
        AlfaClass cl = (AlfaClass)classNode.Tag;
               
        // The edited value arrives as a descriptor in e.Property.Data. Its BaseObject is merged
        // into the class's local settings, and the view groups are then refreshed with that
        // settings object's group.
        if(e.Property?.Name == "PropertyLocalSettings_DesignTime")
        {
          var propLocalSettings = ((AlfaObjDescriptor)e.Property.Data).BaseObject as AlfaPropertyLocalSettings;
          cl.PropertyLocalSettings.Update(propLocalSettings);
          MMManager.ViewManagerUpdatePropGroups(cl, propLocalSettings.Group, prop.Name);
        }

        // The property name is compared with GROUP ignoring case.
        if(string.Equals(e.Property?.Name, GROUP, StringComparison.OrdinalIgnoreCase))
          MMManager.ViewManagerUpdatePropGroups(cl, prop.Group, prop.Name);

        MMManager.UpdateClass( cl );
        BuildClassNode( classNode, null );
        SelectProperty( classNode, cl.Name, prop.Name, prop.IsCalculated );
        ms.ExpandManager.Changed = true;
      }
      // Sets both the enum's own flag and the manager-wide EnumChanged flag. The enum node is then
      // rescanned inside an update block.
      if ( node.Tag is AlfaEnum )
      {
        (node.Tag as AlfaEnum).Changed = true;
        MMManager.EnumChanged = true;
        ms.ExpandManager.Changed = true;
        BeginUpdate();
        RescanEnumNode(node);
        EndUpdate();
      }
      if ( node.Tag is AlfaEnumItem )
      {
        AlfaEnum en = (AlfaEnum)node.Parent.Tag;
        en.Changed = true;
        MMManager.EnumChanged = true;
        ms.ExpandManager.Changed = true;
        AlfaEnumItem item = ( AlfaEnumItem ) node.Tag;
        BeginUpdate();
        // String-valued enums show "NativeValue - Caption", for example "A - Active". Other enums
        // show only the native value.
        node.Text = en.EnumerationValuePropertyType == EnumerationValuePropertyType.String ? item.NativeValue + " - " + item.Caption : item.NativeValue;

        EndUpdate();
      }
      if ( node.Tag is AlfaMMCulture )
      {
        MMManager.Changed = true;
        ms.ExpandManager.Changed = true;
        AlfaMMCulture item = (AlfaMMCulture)node.Tag;
        BeginUpdate();
        node.Text = item.DisplayName;
        EndUpdate();
      }
      if (node.Tag is AlfaApiCulture )
      {
        MMManager.Changed = true;
        ms.ExpandManager.Changed = true;
        AlfaApiCulture item = (AlfaApiCulture)node.Tag;
        BeginUpdate();
        node.Text = item.Name;
        EndUpdate();
      }
      // Every view is flagged changed, then the node's children are cleared and the extension tree
      // is built again.
      if ( node.Tag is AlfaDbExtManager )
      {
        MMManager.Changed = true;
        ms.ExpandManager.Changed = true;
        for ( int i = 0; i < dbExtManager.Views.Count; i++ )
          dbExtManager.Views[ i ].Changed = true;
        BeginUpdate();
        if ( node.Nodes != null )
          node.Nodes.Clear();
        CreateDbExtTree( null );
        EndUpdate();
      }
      AlfaDbView v = node.Tag as AlfaDbView;
      if ( v != null )
      {
        MMManager.Changed = true;
        ms.ExpandManager.Changed = true;
        v.Changed = true;

        // If the refreshed usage info is empty or no longer lists the view's base class, BaseClass
        // is cleared. A semantic-analysis error is logged, using the inner exception when there is
        // one, and the node is still rebuilt below.
        try
        {
          AlfaReportClassPropertiesUsageInfo.Update(v, ms);
          if ( !v.ClassPropertiesUsageInfo.HasContent() || !v.ClassPropertiesUsageInfo.UsageData.Keys.Contains( v.BaseClass ) )
            v.BaseClass = "";
        }
        catch(AlfaSemanticAnalysisException ex)
        {
          LogHelper.WriteError(LogSubjects.DesignTime, "Semantic Analysis Error", ex.InnerException ?? ex);
        }

        BeginUpdate();
        node.Text = v.Name;
        node.Nodes.Clear();
        TreeNode sNode = null;
        // SelectedNode.Tag is still the view here. The helper may return a node through sNode, and
        // if so the selection moves to it.
        SemanticAnalyzerNodesHelper.CreateSemanticAnalyzerNode( node, v.ClassPropertiesUsageInfo, SelectedNode.Tag, ms, ref sNode, true );
        if ( sNode != null )
          SelectedNode = sNode;
        SetNodeImage( node );
        EndUpdate();
      }

      AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageInfo cp = node.Tag as AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageInfo;
      if ( cp != null )
      {
        // A column-alias node sits three levels below its view node, and it is the view that is
        // marked changed.
        AlfaDbView v2 = ( AlfaDbView ) node.Parent.Parent.Parent.Tag;
        
        MMManager.Changed = true;
        ms.ExpandManager.Changed = true;
        v2.Changed = true;
        BeginUpdate();
        
        node.Text = cp.ToString();
        
        EndUpdate();
      }
      
      // Sets the group's own flag and the manager-wide PropertyGroupChanged flag, then rescans the
      // group node.
      if( node.Tag is AlfaPropertyGroup )
      {
        (node.Tag as AlfaPropertyGroup).Changed = true;
        MMManager.PropertyGroupChanged = true;
        ms.ExpandManager.Changed = true;
        BeginUpdate();
        RescanPropGroupNode(node);
        EndUpdate();
      }
    }

    /// <summary>
    /// Handles only property nodes; a null selection or any other tag does nothing. The owning
    /// class is updated, and its code executor is set up again after the edit.
    /// </summary>
    public void OnNodeMethodChanged( Object sender, AlfaDEventArgs e )
    {
      TreeNode node = SelectedNode;
      if ( node == null )
        return;
      if ( node.Tag is AlfaProperty )
      {
        AlfaProperty prop = ( AlfaProperty ) node.Tag;
        AlfaClass classTag = GetPropertyClass( node );
        SetNodeImage( node );
        MMManager.UpdateClass( classTag );
        classTag.InitCodeExecutor( AlfaRunTimeEnv.ModelSource.AssemblyManager );
        return;
      }
    }



    /// <summary>This function is looking for an aClass node in aNode-subtree and rebuilds this node.</summary>
    void RebuildClassNodes( TreeNode aNode, AlfaClass aClass )
    {
      // On a match the node is rebuilt and its own children are not searched. Its siblings are
      // still visited, so every matching node in other branches is rebuilt too.
      if ( aNode.Tag is AlfaClass && ( AlfaClass ) aNode.Tag == aClass )
      {
        BuildClassNode( aNode, null );
        return;
      }
      for ( int i = 0; i < aNode.Nodes.Count; i++ ) RebuildClassNodes( aNode.Nodes[ i ], aClass );
    }

    /// <summary>This function is looking for an aClass node in aNode-subtree and updates this node text.</summary>
    void RescanNodeNames( TreeNode aNode, object anObj )
    {
      // Both operands are typed object, so == compares references and only nodes tagged with this
      // exact instance are renamed. The walk continues through the whole subtree, so every such
      // node is updated.
      if ( aNode.Tag != null )
      {
        if ( anObj is AlfaClass && aNode.Tag is AlfaClass && anObj == aNode.Tag )
        {
          aNode.Text = ( ( AlfaClass ) aNode.Tag ).Name;
        }
        if ( anObj is AlfaProperty && aNode.Tag is AlfaProperty && anObj == aNode.Tag )
        {
          aNode.Text = ( ( AlfaProperty ) aNode.Tag ).Name;
        }
      }
      for ( int i = 0; i < aNode.Nodes.Count; i++ ) RescanNodeNames( aNode.Nodes[ i ], anObj );
    }

    /// <summary>
    /// Depth-first, pre-order search. The first class node whose name matches is selected, expanded
    /// and returned; null means no match. The selection changes as a side effect.
    /// </summary>
    private TreeNode SelectClass( TreeNode aNode, string aClassName )
    {
      if ( aNode.Tag != null && aNode.Tag is AlfaClass
        && ( ( AlfaClass ) aNode.Tag ).Name == aClassName )
      {
        SelectedNode = aNode;
        aNode.Expand();
        return aNode;
      }
      for ( int i = 0; i < aNode.Nodes.Count; i++ )
      {
        TreeNode n = SelectClass( aNode.Nodes[ i ], aClassName );
        if ( n != null ) return n;
      }
      return null;
    }

    private TreeNode SelectProperty( TreeNode aNode, string aClassName, string aPropName, bool isCalculatedProperty )
    {
      // SelectClass has already moved the selection to the class node, so it stays there when the
      // property is not found. A class node with no children gives null.
      TreeNode classNode = SelectClass( aNode, aClassName );

      if ( classNode == null || classNode.Nodes.Count == 0 )
        return null;
      // Calculated properties are looked for under the CALCULATED_PROPERTIES group node, all
      // others under the PROPERTIES group node.
      TreeNode propGroupNode = GetPropGroupNode( classNode, isCalculatedProperty ? CALCULATED_PROPERTIES : PROPERTIES );
      if ( propGroupNode == null )
        return null;
      for ( int i = 0; i < propGroupNode.Nodes.Count; i++ )
      {
        TreeNode n = propGroupNode.Nodes[ i ];
        AlfaProperty p = n.Tag as AlfaProperty;
        if ( p != null && p.Name == aPropName )
        {
          SelectedNode = n;
          SelectedNode.EnsureVisible();
          return n;
        }
      }
      return null;
    }

    /// <summary>
    /// Same pattern as SelectProperty, searching the KEYGROUP child of the class node by key name.
    /// </summary>
    private TreeNode SelectKey( TreeNode aNode, string aClassName, string aKeyName )
    {
      TreeNode classNode = SelectClass( aNode, aClassName );

      if ( classNode == null || classNode.Nodes.Count == 0 )
        return null;

      TreeNode keyGroupNode = GetKeyGroupNode( classNode );
      if ( keyGroupNode == null )
        return null;

      for ( int i = 0; i < keyGroupNode.Nodes.Count; i++ )
      {
        TreeNode n = keyGroupNode.Nodes[ i ];
        if ( n.Tag != null && n.Tag is AlfaClassKey && ( ( AlfaClassKey ) n.Tag ).Name == aKeyName )
        {
          SelectedNode = n;
          SelectedNode.EnsureVisible();
          return n;
        }
      }
      return null;
    }

    /// <summary>
    /// Same pattern again, searching the AUDITKEYGROUP child. The tag is read through AlfaClassKey
    /// to get its Name.
    /// </summary>
    private TreeNode SelectAuditKey( TreeNode aNode, string aClassName, string aKeyName )
    {
      TreeNode classNode = SelectClass( aNode, aClassName );

      if ( classNode == null || classNode.Nodes.Count == 0 )
        return null;

      TreeNode keyGroupNode = GetAuditKeyGroupNode( classNode );
      if ( keyGroupNode == null )
        return null;

      for ( int i = 0; i < keyGroupNode.Nodes.Count; i++ )
      {
        TreeNode n = keyGroupNode.Nodes[ i ];
        if ( n.Tag != null && n.Tag is AlfaAuditKey && ( ( AlfaClassKey ) ( AlfaAuditKey ) n.Tag ).Name == aKeyName )
        {
          SelectedNode = n;
          SelectedNode.EnsureVisible();
          return n;
        }
      }
      return null;
    }

    /// <summary>
    /// Only direct children are checked. string.Equals(object) is false for a non-string tag, so
    /// nodes tagged with model objects never match.
    /// </summary>
    private TreeNode GetPropGroupNode( TreeNode classNode, string groupNodeName )
    {
      for ( int i = 0; i < classNode.Nodes.Count; i++ )
      {
        if ( groupNodeName.Equals( classNode.Nodes[ i ].Tag ) )
          return classNode.Nodes[ i ];
      }
      return null;
    }

    private TreeNode GetKeyGroupNode( TreeNode classNode )
    {
      for ( int i = 0; i < classNode.Nodes.Count; i++ )
      {
        if ( KEYGROUP.Equals( classNode.Nodes[ i ].Tag ) )
          return classNode.Nodes[ i ];
      }
      return null;
    }

    private TreeNode GetAuditKeyGroupNode( TreeNode classNode )
    {
      for ( int i = 0; i < classNode.Nodes.Count; i++ )
      {
        if ( AUDITKEYGROUP.Equals( classNode.Nodes[ i ].Tag ) )
          return classNode.Nodes[ i ];
      }
      return null;
    }

    /// <summary>
    /// Roots are matched by node identity. Other nodes are matched by tag type, or by tag equal to
    /// the PROPERTIES or KEYGROUP constant.
    /// </summary>
    public override bool IsManagerObject( TreeNode aNode )
    {
      if ( aNode == root ) return true;
      if ( aNode == classRoot ) return true;
      if ( aNode.Tag is AlfaClass ) return true;
      if ( PROPERTIES.Equals( aNode.Tag ) ) return true;
      if ( aNode.Tag is AlfaProperty ) return true;
      if ( KEYGROUP.Equals( aNode.Tag ) ) return true;
      if ( aNode.Tag is AlfaClassKey ) return true;
      if ( aNode == enumRoot ) return true;
      if ( aNode.Tag is AlfaEnum ) return true;
      if ( aNode.Tag is AlfaEnumItem ) return true;
      if ( aNode == mmCulRoot ) return true;
      if ( aNode == apiCulRoot ) return true;
      if ( aNode.Tag is AlfaMMCulture ) return true;
      if ( aNode.Tag is AlfaApiCulture ) return true;
      return false;
    }

    public override void FillContextMenu( AlfaContextMenu cMenu, TreeNode aNode )
    {
      if ( aNode == null )
        return;

      // When a repository menu is added, it replaces the rest of the menu.
      if ( AddRepositoryMenu( cMenu, aNode ) )
        return;

      FillObjectContextMenu( cMenu, aNode );

      AlfaUniEntry entry;
      // Enum items get only a Delete entry, after the object entries.
      if ( aNode.Tag is AlfaEnumItem )
      {
        entry = AlfaMenuManager.CreateDeleteEntry();
        entry.Handler += CmDelete;
        entry.Enabler += CeDelete;
        cMenu.AddEntry( entry );
        return;
      }

      // Save As is added in design mode for every node except column-alias usage collections.
      if ( IsDesignMode && !( aNode.Tag is AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageCollection ) )
      {
        cMenu.Add( "Save As...", CmSaveAs );
        cMenu.AddSeparator();
      }

      // Each clipboard and Delete entry is added only when its CanCreate check allows it. Its
      // enabler is then checked when the menu is shown.
      if ( CanCreateCutEntry( aNode ) )
      {
        entry = AlfaMenuManager.CreateCutEntry();
        entry.Handler += CmCut;
        entry.Enabler += CeCut;
        cMenu.AddEntry( entry );
      }
      if ( CanCreateCopyEntry( aNode ) )
      {
        entry = AlfaMenuManager.CreateCopyEntry();
        entry.Handler += CmCopy;
        entry.Enabler += CeCopy;
        cMenu.AddEntry( entry );
      }
      if ( CanCreatePasteEntry( aNode ) )
      {
        entry = AlfaMenuManager.CreatePasteEntry();
        entry.Handler += CmPaste;
        entry.Enabler += CePaste;
        cMenu.AddEntry( entry );
      }
      if ( CanCreateDeleteEntry( aNode ) )
      {
        entry = AlfaMenuManager.CreateDeleteEntry();
        entry.Handler += CmDelete;
        entry.Enabler += CeDelete;
        cMenu.AddEntry( entry );
      }
      // Navigation and node-info entries are appended for every node that reaches this point.
      AddNavigationMenu( cMenu );
      AddNodeInfoMenu( aNode, cMenu );
    }
  }
}
