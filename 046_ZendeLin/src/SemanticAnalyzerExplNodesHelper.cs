/*
 * Fills explorer tree nodes with the semantic-analysis results of a report: one node per class
 * usage, one per property usage under it, and one per used value under that. An optional Aliases
 * branch lists column aliases sorted by name, with their contained properties when there is not
 * exactly one. While building, it remembers any node whose Tag matches the given selection object,
 * and replaces the caller's SelectedNode only when such a match exists.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
  internal static class SemanticAnalyzerExplNodesHelper
  {
    internal static void BuildSemanticAnalyzerSubnodes(AlfaExplNode anAnalyzerNode, object aSelObj, AlfaModelSource aMs, ref AlfaExplNode SelectedNode, bool bCreatePropUsageInAliasesNode)
    {
      anAnalyzerNode.ClearNodes();
      // The usage data comes from the node's own Tag, so a caller must set Tag before calling;
      // CreateSemanticAnalyzerNode does so.
      var classPropUsageInfo = (AlfaReportClassPropertiesUsageInfo)anAnalyzerNode.Tag;

      AlfaExplNode? selNode = null;

      classPropUsageInfo.VisitClassUsageInfo(aMs, (caption, classUsageInfo) =>
      {
        var classNode = (AlfaExplNode)anAnalyzerNode.CreateNode(caption)!;

        // Tag is set before the property visit because OnAddUsage reads it back from the parent
        // node as the class usage info.
        classNode.Tag = classUsageInfo;
        classNode.Picture = "Class.gif";
        classNode.HasMenu = true;

        if (classNode.Tag == aSelObj)
          selNode = classNode;

        AlfaReportClassPropertiesUsageInfo.VisitPropertiesUsageInfo(aMs, classUsageInfo, (caption, usage) => OnAddUsage(caption, usage, classNode));
      });

      if (bCreatePropUsageInAliasesNode && classPropUsageInfo.PropertiesUsageInColumnAliases.Any())
      {
        var aliasPropertiesUsageInfo = classPropUsageInfo.PropertiesUsageInColumnAliases;

        var classNode = (AlfaExplNode)anAnalyzerNode.CreateNode(Tr.Translate("Aliases"))!;

        classNode.Tag = aliasPropertiesUsageInfo;
        classNode.Picture = "Workspace";
        classNode.HasMenu = true;

        if (classNode.Tag == aSelObj)
          selNode = classNode;


        foreach (var aliasPropUsageInfo in aliasPropertiesUsageInfo.OrderBy(al => al.ColumnAlias))
        {
          var columnProps = aliasPropUsageInfo.ContainedProperties;
          var headerCaption = aliasPropUsageInfo.ToString()!;
          var aliasNode= (AlfaExplNode)classNode.CreateNode(headerCaption)!;

          aliasNode.Picture = "MenuButton";
          aliasNode.Tag = aliasPropUsageInfo;
          aliasNode.HasMenu = true;

          if (aliasNode.Tag == aSelObj)
            selNode = aliasNode;

          // An alias holding exactly one property gets no child nodes; with zero or several, each
          // is listed, sorted by class name and then property name.
          if (columnProps.Count != 1)
          {
            foreach (var propUsageInfo in columnProps.OrderBy(p => p.ClassName).ThenBy(p => p.PropertyName))
            {
              var propNode = (AlfaExplNode)aliasNode.CreateNode(propUsageInfo.ClassName + "." + propUsageInfo.PropertyName)!;

              propNode.Picture = "OwnProperty";
              propNode.Tag = propUsageInfo;
              propNode.HasMenu = true;

              if (propNode.Tag == aSelObj)
                selNode = propNode;
            }
          }
        }
      }

      // If nothing matched, the caller's SelectedNode is left as it was; if several matched, the
      // last one built wins.
      if (selNode != null)
      {
        SelectedNode = selNode;
      }


      void OnAddUsage(string caption, AlfaReportClassPropertiesUsageInfo.ReportPropertyUsageInfo propUsageInfo, AlfaExplNode aParentNode)
      {
        var propertyNode = (AlfaExplNode)aParentNode.CreateNode(caption)!;

        propertyNode.Tag = propUsageInfo;
        propertyNode.Picture = "MenuButton.gif";
        propertyNode.HasMenu = true;

        if (object.Equals(propertyNode.Tag, aSelObj))
          selNode = propertyNode;


        var classUsageInfo = (AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo)aParentNode.Tag;


        foreach (var usage in AlfaReportClassPropertiesUsageInfo.GetUsedPropertyValues(aMs, propUsageInfo, classUsageInfo))
        {
          var usageNode = (AlfaExplNode)propertyNode.CreateNode(usage)!;

          usageNode.Picture = "OwnProperty";
          usageNode.HasMenu = true;
          // Tuple.Create builds a new tuple on every rebuild; object.Equals compares its items, so
          // a selection kept from an earlier build still matches.
          usageNode.Tag = Tuple.Create(propUsageInfo, usage);

          if (object.Equals(usageNode.Tag, aSelObj))
            selNode = usageNode;
        }
      }
    }

    internal static void CreateSemanticAnalyzerNode(AlfaExplNode aReportNode, AlfaReportClassPropertiesUsageInfo propUsageObj, object aSelObj, AlfaModelSource aMs, ref AlfaExplNode SelectedNode, bool bCreatePropUsageInAliasesNode)
    {
      var propUsageNode = (AlfaExplNode)aReportNode.CreateNode(Tr.Translate("Semantic Analysis"))!;

      propUsageNode.HasMenu = true;
      propUsageNode.Tag = propUsageObj;
      if (propUsageObj == aSelObj)
        SelectedNode = propUsageNode;

      propUsageNode.Picture = "Workspace";

      AlfaExplNode? selNode = null;

      BuildSemanticAnalyzerSubnodes(propUsageNode, aSelObj, aMs, ref selNode, bCreatePropUsageInAliasesNode);

      // A match deeper in the tree overrides the Semantic Analysis node chosen above.
      if (selNode is not null)
        SelectedNode = selNode;
    }
  }
}
