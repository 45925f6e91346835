/*
 * Applies a stored diagram view definition to a loaded diagram and builds legends for it.
 * LoadDiagramView reads the view record into a DiagramView with its items, custom-property slots,
 * indicator-type slots and a color map drawn from color rules. UpdateDiagramUserItems and
 * CreateInformationFlowUserItems fill ClassItemHash and set item sources before the rescan. After
 * the rescan, SetDiagramPropertyValues queries data for each group of user items and writes texts,
 * icons, decorations and indicators, and ApplyColorRules paints objects and records UsedColors.
 * The DiagramView is the state these steps share, so color rules have to run before a legend is
 * built for its color map to contain entries.
 */
using System;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using QuanoLix.Utilities;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Holds only the context and three switches, so one instance can serve several diagrams; all
	/// per-diagram state lives in the DiagramView passed between the methods.
	/// </summary>
	public class DiagramViewManager
   {
      /// <summary>
      /// Every model, class and data-set lookup in this class goes through this context.
      /// </summary>
      private IAlfaContext cntx;
      /// <summary>
      /// Read only when V11 is false; it then chooses the path that builds the legend as a separate
      /// presentation diagram.
      /// </summary>
      private bool bCreateLegendObject;
      /// <summary>
      /// When true, the information flow load and update paths set anObject.Legend to null before
      /// building a new legend.
      /// </summary>
      private bool bSeparateLegend = true;  // should be OK now - do not keep toggling this switch
      /// <summary>
      /// Chooses, in the presentation-object legend overload, between filling AlfaPOLegend groups
      /// (true) and the bCreateLegendObject path.
      /// </summary>
      private bool V11 = true;

      public DiagramViewManager(IAlfaContext aCntx)
      {
         cntx = aCntx;
      }

      /// <summary>
      /// Returns null when the static diagram cannot be loaded or the rescan reports an error. In
      /// the error case the message goes to anObject.ErrorState and the diagram is disposed. Item
      /// sources from the view are set on the user items before Rescan runs.
      /// </summary>
      public AlfaDiagram LoadDiagram(AlfaPresentationDiagram anObject, AlfaReference aDiagramRef, AlfaReference aDiagramViewRef, bool bAggregate)
      {
         // Runs before loading, so the developer button is added even when the load then fails.
         DiagramViewManager.CreateSaveSilverlightButton(anObject);

         AlfaDiagram diag = anObject.LoadStaticDiagram(aDiagramRef);
         if (diag == null)
            return null;

         DiagramView viewInfo = null;
         // An empty view reference leaves the diagram as stored: no item sources are replaced, no
         // property values are written and no colors are applied.
         if (!aDiagramViewRef.IsEmpty)
         {
            viewInfo = LoadDiagramView(aDiagramViewRef);
            if (viewInfo != null)
            {
               UpdateDiagramUserItems(diag, viewInfo);
               diag.HandlerRescanProperties = true; // - is a must
            }
         }

         // The diagram is marked dirty before every rescan, whether or not a view was applied.
         diag.Dirty = true;
         diag.Rescan();

         // The caller learns of the failure only through the null result and the message copied to
         // anObject.ErrorState.
         if (diag.ErrorState.IsError)
         {
            anObject.ErrorState.SetError(diag.ErrorState.Message);
            diag.Dispose();
            return null;
         }

         if (viewInfo != null)
         {
            // This overload passes bCreateLegend as true, so the legend is built here, before
            // ApplyColorRules has added anything to UsedColors.
            UpdateDiagramPropertyValues(anObject, diag, viewInfo, bAggregate);
            // Apply Color Rules after the property values have been applied as property values may
            // determine the custom colors
            ApplyColorRules(diag, viewInfo);
         }

         return diag;
      }

      /// <summary>
      /// Like LoadDiagram, but it can also attach an InformationFlowDiagramContext and place user
      /// items on semantic links. The rescan mode follows the diagram's RescanOnLoad attribute, and
      /// the legend is built after both color rules and property values have been applied.
      /// </summary>
      public AlfaDiagram LoadInformationFlowDiagram(AlfaPresentationDiagram anObject, AlfaReference aDiagramRef, AlfaReference aContextRef, AlfaReference aDiagramViewRef, bool bAggregate)
      {
         DiagramViewManager.CreateSaveSilverlightButton(anObject);

         // Any previous legend is dropped first so that the one built at the end replaces it.
         if (bSeparateLegend)
            anObject.Legend = null;

         AlfaDiagram diag = anObject.LoadStaticDiagram(aDiagramRef);
         if (diag == null)
            return null;

         InformationFlowDiagramContext ifdContext = null;

         DiagramView viewInfo = null;
         if (!aDiagramViewRef.IsEmpty)
         {
            viewInfo = LoadDiagramView(aDiagramViewRef);
            if (viewInfo != null)
            {
               UpdateDiagramUserItems(diag, viewInfo);
               // With an empty context reference, ifdContext stays null, no link user items are
               // created and SetLinkPropertyViewItem is skipped later.
               if (!aContextRef.IsEmpty)
               { 
                  ifdContext = new InformationFlowDiagramContext(cntx);
                  ifdContext.Init(aContextRef);
                  // The context is set on the engine before CreateInformationFlowUserItems, which
                  // asks it for link decoration definitions.
                  diag.Engine.SemanticContext = ifdContext;
                  CreateInformationFlowUserItems(diag, viewInfo, ifdContext);
               }

               diag.HandlerRescanProperties = true;  // - is a must
            }
         }

         diag.Dirty = true;

         // RescanOnLoad true gives a full rescan. Otherwise TracedRescan is used, and its changes
         // are undone further down.
         if (diag.Attributes.RescanOnLoad)
            diag.Rescan(); 
         else
            diag.TracedRescan();

         if (diag.ErrorState.IsError)
         {
            anObject.ErrorState.SetError(diag.ErrorState.Message);
            diag.Dispose();
            return null;
         }

         // Handle RescanOnLoad and UndoTracedRescan
         if (!diag.Attributes.RescanOnLoad)
         {
            // When RescanOnLoad is false, CanUndo reports whether the traced rescan changed
            // anything. If it did, the caption bar warns that the diagram is stale, and
            // UndoTracedRescan then brings back the stored content.
            if (diag.UndoManager.CanUndo)
            {
               string sMessage = SolTr.Translate("The diagram does not represent current information. Automated updating has been disabled by the designer of the diagram.");
               anObject.CaptionBarString = sMessage;
            }
            diag.UndoTracedRescan();
         }

         if (viewInfo != null)
         {
            // Colors come first here, so UsedColors is filled by the time the legend is built from
            // it.
            ApplyColorRules(diag, viewInfo);
            // The array this returns holds no items; CreateDiagramLegend adds the view items from
            // ClassItemHash to it.
            DiagramViewItemArray dvia = SetDiagramPropertyValues(diag, viewInfo, bAggregate);
            // Done only when a context was created above, that is, when both the view and the
            // context reference were given.
            if (ifdContext != null)
               ifdContext.SetLinkPropertyViewItem(viewInfo);

            if (bSeparateLegend)
               CreateDiagramLegend(anObject, diag, viewInfo, dvia);
            else
               CreateDiagramLegend(anObject, diag, viewInfo, dvia);
         }

         return diag;
      }

      /// <summary>
      /// Re-applies a view to a diagram that is already loaded, reusing the caller's ifdContext.
      /// That context must not be null once the view loads, since it is used unchecked at two
      /// points. On a rescan error the diagram is kept and the view values are skipped without
      /// reporting.
      /// </summary>
      public void UpdateInformationFlowDiagram(AlfaPresentationDiagram anObject, AlfaDiagram aDiagram, InformationFlowDiagramContext ifdContext, AlfaReference aDiagramViewRef, bool bAggregate)
      {
         if (bSeparateLegend)
            anObject.Legend = null;

         DiagramView viewInfo = null;
         if (!aDiagramViewRef.IsEmpty)
         {
            viewInfo = LoadDiagramView(aDiagramViewRef);
            if (viewInfo != null)
            {
               UpdateDiagramUserItems(aDiagram, viewInfo);
               CreateInformationFlowUserItems(aDiagram, viewInfo, ifdContext);
            }

            // Set whenever the view reference is non-empty, even when LoadDiagramView returned
            // null.
            aDiagram.HandlerRescanProperties = true;  // - is a must
         }
         aDiagram.Dirty = true;
         aDiagram.Rescan();

         // Colors, property values, link view item and legend are applied only when the rescan
         // succeeded and a view was loaded.
         if (!aDiagram.ErrorState.IsError && viewInfo != null)
         {
            ApplyColorRules(aDiagram, viewInfo);
            DiagramViewItemArray dvia = SetDiagramPropertyValues(aDiagram, viewInfo, bAggregate);
            ifdContext.SetLinkPropertyViewItem(viewInfo);
            if (bSeparateLegend)
               CreateDiagramLegend(anObject, aDiagram, viewInfo, dvia);
            else
               CreateDiagramLegend(anObject, aDiagram, viewInfo, dvia);
         }
      }

      /// <summary>
      /// Convenience overload that always builds the legend after the values are set.
      /// </summary>
      public void UpdateDiagramPropertyValues(AlfaPresentationDiagram anObject, AlfaDiagram aDiagram, DiagramView aDiagramView, bool bAggregate)
      {
         UpdateDiagramPropertyValues(anObject, aDiagram, aDiagramView, true, bAggregate);
      }

      /// <summary>
      /// The legend receives the array returned by SetDiagramPropertyValues, which
      /// CreateDiagramLegend then extends with the ClassItemHash items.
      /// </summary>
      public void UpdateDiagramPropertyValues(AlfaPresentationDiagram anObject, AlfaDiagram aDiagram, DiagramView aDiagramView, bool bCreateLegend, bool bAggregate)
      {
         DiagramViewItemArray dvia = SetDiagramPropertyValues(aDiagram, aDiagramView, bAggregate);
         if (bCreateLegend)
            CreateDiagramLegend(anObject, aDiagram, aDiagramView, dvia);
      }

      #region Private diagram load helper functions
      /// <summary>
      /// Constructs a list of non indicator properties that have to be shown. Uses 
      /// diagram user items along with diagram view diagram items to construct.
      /// </summary>
      private UserItemPropDefArray GetShowItems(AlfaClass aClass, AlfaDiagram itemDiagram, DiagramViewItem aViewItem)
      {
         // The result pairs each toolbox node with the object property that supplies its value.
         // When the view item defines an icon property, the "ClassName_Icon" node comes first.
         // After it come calculated nodes whose design name does not start with "Indicator": a
         // non-empty mapping in the view item wins, otherwise the node's own ContentControlInfo is
         // used, and nodes with neither are left out. For example, node "Name" mapped to "Title"
         // shows Title, and node "Owner" with no mapping but ContentControlInfo "Owner" shows
         // Owner.
         AlfaDiagramObjectArray itemNodes = itemDiagram.GetCalculatedNodes();
         // The node count is only a starting capacity; the list can end up shorter, or one longer
         // because of the icon entry.
         UserItemPropDefArray aShowItems = new UserItemPropDefArray(itemNodes.Count);

         if (aViewItem != null && aViewItem.IconPropDef.Defined)
         {
            // If the toolbox diagram has no node with this design name, the icon property is not
            // added as a show item.
            AlfaDiagramNodeBase theNode = (AlfaDiagramNodeBase)itemDiagram.FindNodeBase("ClassName_Icon");
            if (theNode != null)
            {
               UserItemPropDef newUPI = new UserItemPropDef(aClass, theNode, aViewItem.IconPropDef.ObjectProperty);
               aShowItems.Add(newUPI);
            }
         }

         for (int i = 0; i < itemNodes.Count; i++)
         {
            AlfaDiagramNodeBase node = (AlfaDiagramNodeBase)itemNodes[i];
            // IndexOf equal to 0 is a prefix test, so "IndicatorA" and "Indicator_1" are both
            // skipped here.
            if (node.DesignName.IndexOf("Indicator") == 0)
               continue;   // indicators are processed in a separate loop

            // Check if DiagramViewItem has the corresponding property
            if (aViewItem != null)
            {
               DiagramViewItemPropDef viewPropDef = aViewItem.Properties.FindByClassProperty(node.DesignName);
               // A mapping with an empty ObjectProperty counts as unmapped and falls through to
               // ContentControlInfo.
               if (viewPropDef != null && viewPropDef.ObjectProperty != "")
               {                  
                  UserItemPropDef newUPI = new UserItemPropDef(aClass, node, viewPropDef.ObjectProperty);
                  aShowItems.Add(newUPI);
                  continue;   // OK, this node is resolved by DiagramViewItem
               }
            }

            // Resolve by node's ContentControlInfo
            if (node.ContentControlInfo != "")
            {
               UserItemPropDef newUPI = new UserItemPropDef(aClass, node, node.ContentControlInfo);
               aShowItems.Add(newUPI);
               continue;
            }
         }

         return aShowItems;
      }

      /// <summary>
      /// Sets show items values for a given diagram and retrieved items
      /// </summary>
      private Exception SetShowItemValues(UserItemPropDefArray showItems, AlfaDiagramUserItemArray itemPool, AlfaClass aClass,
                                          AlfaRefArray itemRefs, DiagramViewItem aViewItem)
      {
         // Queries the show properties for every referenced object and writes them into the
         // matching user items. A query failure is returned instead of thrown, so the caller can
         // gather errors across groups. The result is null on success and also when there are no
         // show items.
         if (showItems.Count > 0)
         {
            // The show properties come back as one comma-separated string. It is used as is in the
            // queries and split here only to check each name against the class.
            string showProps = showItems.GetShowProperties();
            AlfaStrArray persistentShowProps = new AlfaStrArray(showProps, ',');
            // If all show props are defined in the aClass then no need to go through the AlfaContext
            // Do a data-set query. It circumvents limitation of nested higher level object extractions
            // and performs at full backend DB speed
            bool bIsPersistent = true;
            // The direct SQL path is used only when every name is a property of aClass and none is
            // Bindata. One missing or binary property switches the whole group to the context
            // query.
            for (int i = 0; i < persistentShowProps.Count; i++)
            {
               AlfaProperty ap = aClass.GetProperty(persistentShowProps[i]);
               if (ap == null || ap.Type == AlfaValueType.Bindata)
               {
                  bIsPersistent = false;
                  break; // switch to the slower procedure
               }
            }

					// Declared outside the try block because the loop below reads it after a
					// successful query.
					AlfaDataSet ads = null;
          
            try
            {
               if (bIsPersistent == false)
               {
                  // Slower path: the context resolves the property list for each reference.
                  ads = cntx.GetDataSet(itemRefs, showProps, "");
               }
               else
               {
                  // Fast path: one SELECT on the class table, limited to the given references.
                  AlfaSelectSql asq = new AlfaSelectSql(aClass.Name, itemRefs, showProps);
                  ads = cntx.GetDataSet(asq);
               }
            }
            catch (Exception ex)
            {
               // The exception goes back to SetDiagramPropertyValues, which adds it to its error
               // text and skips indicators for this group.
               return ex;
            }

            for (int i = 0; i < itemPool.Count; i++)
            {
               AlfaDiagramUserItem tpObj = itemPool[i];
               // Rows are found by object reference; items with no row are skipped and keep their
               // current texts and icons.
               int indexRef = ads.Rows.IndexOf(tpObj.ObjRef);

               // Select by itemPool those that have values
               if (indexRef != -1)
               {
                  for (int j = 0; j < showItems.Count; j++)
                  {
                     UserItemPropDef pdef = showItems[j];
                     AlfaDiagramNodeBase theNode = pdef.Item;   
                     // Values are read once per show item and row, and every branch below works
                     // from them.
                     object[] values = pdef.GetImageValues(ads, indexRef);

                     // Decoration show items are created with a null node, so this test has to
                     // come before any branch that reads theNode.DesignName.
                     if (pdef.Decoration != null)
                     {
                        string decValue = pdef.GetImage(values);
									     var ObjectDecoration = new DiagramObjectDecoration(pdef.Decoration, decValue);
                        tpObj.SetDecoration(ObjectDecoration);
                     }
                     else if (theNode.DesignName == "ClassName_Icon")   //the only special case, all others are general
                     {
                        // The icon name comes from the view item's icon property. An empty name
                        // leaves whatever icon is already set, such as the settings icon assigned
                        // earlier in SetDiagramPropertyValues.
                        if (aViewItem != null)
                        {
                           string iconName = aViewItem.IconPropDef.GetIconName(values);
                           if (iconName != "")
                              tpObj.SetIcon(theNode.DesignName, iconName, false);
                        }
                     }
                  	else if (pdef.IsIconItem())
                  	{
                  		// Used for icon-type show items such as the Artifact "Icon" property; an
                  		// empty value keeps the existing icon.
                  		string imageValue = pdef.GetIconValue(ads, indexRef);
                     	if (imageValue != "")
                     		tpObj.SetIcon(theNode.DesignName, imageValue, false);
                  	}
                     else
                     {
                        // For plain text nodes the node shows its own translated original content,
                        // but only when the property has a value, and otherwise shows empty text.
                        // A caption node bound to a property thus appears only for objects where
                        // that property is set.
                        if (theNode.ContentType == AlfaDiagramObjectContentType.PlainText) //Special case - show friendly caption
                        {
                           String objValue = "";
                           if (pdef.IsImageDefined(values))
                              objValue = theNode.OriginalContent.TranslateMM();
                           tpObj.SetText(theNode.DesignName, objValue);
                        }
                        else if (theNode.ContentType == AlfaDiagramObjectContentType.PlainText ||
                                 theNode.ContentType == AlfaDiagramObjectContentType.PlainText)
                        {
                           string objValue = pdef.GetImage(values);
                           tpObj.SetText(theNode.DesignName, objValue);
                        }

                        // Active nodes also receive a navigation reference taken from the values;
                        // a null or empty reference is not set.
                        if (theNode.ActiveItem)
                        {
                           AlfaReference objRef = pdef.GetImageReference(values);
                           if (objRef != null && !objRef.IsEmpty)
                              tpObj.SetActiveRef(theNode.DesignName, objRef);
                        }
                     }
                  }
               }
            }
         }
         return null;
      }

      /// <summary>
      /// for indicators of the class
      /// </summary>
      private void SetIndicatorValues(AlfaDiagramUserItemArray itemPool, AlfaRefArray itemRefs, DiagramViewItem aViewItem, EvaluationManager evm, bool bAggregate)
      {
         // Fills the indicator nodes of each user item with a stored or computed value, shown as a
         // picture or as text, plus the indicator's name. Nothing happens without a view item or
         // when it has no indicator types.
         if (aViewItem == null)
            return;

         AlfaRefArray iTypeRefs = aViewItem.IndicatorTypes.GetIndicatorTypeReferences();
			if (iTypeRefs.Count == 0)
				return;

         // A single query covers all objects and indicator types. Row column 0 is Value, 1 is
         // IndicatorType, 2 is EvaluationType and 3 is Object, which the indexed getters below
         // depend on. Only indicators whose Aspect is null are read.
         AlfaSql sql = new AlfaSql("Indicator", "Value,IndicatorType,EvaluationType,Object");
         String whrSql = "(AND Aspect IS NULL Object CONTAINSOR " + itemRefs.ToSqlString() + " IndicatorType CONTAINSOR " + iTypeRefs.ToSqlString() + ")";
         sql.Where = whrSql;

         AlfaDataSet ads = cntx.GetDataSet(sql);

         for (int i = 0; i < itemPool.Count; i++)
         {
            AlfaDiagramUserItem tpObj = itemPool[i];

            AlfaDiagram toolboxItem = tpObj.FindToolboxDiagram();

            AlfaReference objRef = tpObj.ObjRef;
            // Rows are removed from this per-object list as they are used, so each stored row
            // fills at most one indicator slot.
            AlfaDataSetRowArray indResults = ads.FindRowsByValue("Object", objRef);
            for (int j = 0; j < aViewItem.IndicatorTypes.Count; j++)
            {
               DiagramViewItemPropDef indPropDef = aViewItem.IndicatorTypes[j];
               IndicatorType itp = indPropDef.IndicatorType;

               if (itp != null)
               {
                  // Double.MinValue stands for "no value"; such an indicator gets empty text but
                  // is still passed to GetIndicatorPicture.
                  double ivalue = Double.MinValue;
                  String iIcon = "";

                  // Stored values are used unless aggregating a computable type, in which case the
                  // EvaluationManager computes the value.
                  if (!bAggregate || !itp.IsComputable)
                  {
                     int indexRef = -1;
                     // The search runs from the end and the match is removed. With rows [t1=3,
                     // t1=5], the first slot of type t1 gets 5 and a second t1 slot gets 3.
                     for (int k = indResults.Count - 1; k >= 0; k--)
                     {
                        if (indResults[k].GetReference(1).Equals(itp.Reference))
                        {
                           indexRef = k;
                           break;
                        }
                     }

                     if (indexRef != -1)
                     {
                        AlfaDataSetRow theRow = indResults[indexRef];
                        indResults.RemoveAt(indexRef);
                        ivalue = theRow.GetReal(0);
                     }
                  }
                  else
                  {
                     ivalue = evm.GetIndicatorComputedValue(objRef, itp, null, false);   // bAudit initially false - correct - is an aggregate computation
                  }

                  iIcon = itp.GetIndicatorPicture(ivalue);
                  
                  string strIndicatorValue = "";
                  if (ivalue != Double.MinValue)
                  {
                     // Fractions are formatted with N2 and whole numbers without a format: 2.5
                     // becomes "2.50", 3.0 becomes "3", and N2 also adds group separators under
                     // the current culture, such as "1,234.50".
                     if (Math.Floor(ivalue) != ivalue)
                        strIndicatorValue = ivalue.ToString("N2");  // keep only 2 digits after '.'
                     else
                        strIndicatorValue = ivalue.ToString();
                  }

                  String indicatorName = indPropDef.ClassProperty;
                  // The icon node is the indicator's class property plus "_Icon". A picture takes
                  // precedence, and the numeric text is written only when no picture was found.
                  String itName = indicatorName + "_Icon";

                  if (iIcon != "")
                  {
							   tpObj.SetIcon(itName, iIcon, false);
                  }
                  else
							   tpObj.SetText(itName, strIndicatorValue);

                  //Set indicator name
                  string valueDescription = itp.ShortName;
                  // The short name is preferred; the full name fills in when it is empty.
                  if (valueDescription == "")
                  	valueDescription = itp.Name;

                  tpObj.SetText(indicatorName, valueDescription);

                  // Toolbox nodes with a non-empty SLTag also receive a UserItemIndicatorDef
                  // holding the icon and the formatted value.
                  if (toolboxItem != null)
						   {
							   AlfaDiagramNodeBase nodeBase = toolboxItem.FindNodeBase(itName) as AlfaDiagramNodeBase;
							   if (nodeBase != null && nodeBase.SLTag != "")
							   {
								   var ind = new AlfaPresentationDiagram.UserItemIndicatorDef(nodeBase.SLTag, iIcon, strIndicatorValue);
								   tpObj.SetGenInfo(itName, ind);
							   }
						   }
               }
            }
         }
      }
      
      /// <summary>
      /// Groups the semantic user items by class, then by stereotype, then by item source, and
      /// fills each group from a single data query. Errors from every group are collected and
      /// thrown together as one AlfaSolutionException after all groups have run. Node and
      /// connection decorations are refreshed only when there were no errors. Nothing is added to
      /// the returned array here.
      /// </summary>
      public DiagramViewItemArray SetDiagramPropertyValues(AlfaDiagram aDiagram, DiagramView aDiagramView, bool bAggregate)
      {
         AlfaModelSource modSource = cntx.ModelSource;
         aDiagram.DiagramManager.FillConnectionDecorations(aDiagram);

         EvaluationManager evm = new EvaluationManager(cntx);
         // Indicator computation is switched on only for aggregate views, matching the branch in
         // SetIndicatorValues.
         evm.ComputeIndicators = bAggregate;

         DiagramViewItemArray newViewItems = new DiagramViewItemArray();

         AlfaDiagramUserItemArray aUserItems = aDiagram.GetSemanticUserItems();
         if (aUserItems.Count == 0)
            return newViewItems;

         string strErrors = "";// Collect "actual errors" and display them to the user.

         while (aUserItems.Count > 0)
         {
            AlfaDiagramUserItemArray itemArray = new AlfaDiagramUserItemArray();
            // Takes the items of one class out of aUserItems into itemArray, and the outer loop
            // relies on these extractions to drain aUserItems. A class id of 0 means the group is
            // skipped.
            int classId = aUserItems.ExtractObjectsByClass(itemArray);
            if (classId == 0)
               continue;

				// A class missing from the model skips its items, leaving them as the rescan
				// produced them.
				AlfaClass aClass = cntx.ModelSource.FindClassById(classId);
            Debug.Assert(aClass != null);
            if (aClass == null)
               continue;

            while (itemArray.Count > 0)
            {
               AlfaDiagramUserItemArray viewArray = new AlfaDiagramUserItemArray();

               // Int32.MinValue means the group is skipped; -1 means no stereotype, so the plain
               // class name is the key.
               int stereoType = itemArray.ExtractObjectsByStereotype(viewArray);
               if (stereoType == Int32.MinValue)
                  continue;

               String className = aClass.Name;
               // The key matches the ClassItemHash keys: class "Server" with stereotype "Virtual"
               // gives "Server:Virtual", and an empty stereotype name keeps just "Server".
               if (aClass.HasStereotypes && stereoType != -1) // either no such stereotype or the sem.item is new
               {
                  String stereoName = aClass.GetStereotypeName(stereoType);
                  if (stereoName != "")
                     className = className + ":" + stereoName;
               }

               // Null when the view has no entry for this key; the code below then uses defaults,
               // with settings icons and node content controls only.
               DiagramViewItem itemType = (DiagramViewItem)aDiagramView.ClassItemHash[className];

               // all diagram view items for the same type of items
               while (viewArray.Count > 0)
               {
                  AlfaDiagramUserItemArray sameSrcArray = new AlfaDiagramUserItemArray();

                  // Items are grouped by item source because the toolbox diagram, and so the set
                  // of nodes, depends on it.
                  string itemSrcKey = viewArray.ExtractObjectsByItemSource(sameSrcArray);
                  if (itemSrcKey == "" || sameSrcArray.Count == 0)
                     continue;

                  // The first item's toolbox diagram is used for the whole group, since every item
                  // in it shares the same item source.
                  AlfaDiagramUserItem itemObject = sameSrcArray[0];
						AlfaDiagram toolboxItem = itemObject.FindToolboxDiagram();
                  if (toolboxItem != null)
                  {
                     // What does toolboxItem show
                     UserItemPropDefArray showItems = GetShowItems(aClass, toolboxItem, itemType);
                     // Set only for Artifact descendants that have an "Icon" property, so a
                     // per-object icon value can override the settings icon.
                     bool isArtifact = false;

                     // Now see if we need to add an icon to the item
                     if (itemType == null || !itemType.IconPropDef.Defined)
                     {
                        // This block runs only when the view item defines no icon property of its
                        // own. The settings icon for the class or stereotype is applied to every
                        // item, and the show items can later override it.
                        string iconItemName = "";
                        AlfaDiagramIcon iconItem = toolboxItem.GetObjectIconItem();
                        if (iconItem != null)
                           iconItemName = iconItem.DesignName;

                        if (iconItemName == "")
                           iconItemName = "ClassName_Icon";

                        // Looked up by the composed class and stereotype name, so a stereotype can
                        // have its own settings icon.
                        string iconName = modSource.DiagramManager.GetSettingsIconName(className, modSource);
                        if (iconName != "")
                        {
                           // Start with all items the same icon name
                           for (int j = 0; j < sameSrcArray.Count; j++)
                              sameSrcArray[j].SetIcon(iconItemName, iconName, false);
                        }

                        // Artifact also has the Icon property...if its empty, the items icon is used
                        if (aClass.HasParent("Artifact") && aClass.HasProperty("Icon"))
                           isArtifact = true;

                        // The Artifact icon becomes an extra show item on the toolbox icon node,
                        // so SetShowItemValues takes the IsIconItem branch for it.
                        if (isArtifact && iconItem != null)
                           showItems.Add(new UserItemPropDef(aClass, iconItem, "Icon"));
                     }

                     // Each node decoration with a property becomes a show item with a null node
                     // and the Decoration set; SetShowItemValues handles these in their own first
                     // branch.
                     if (itemObject.NodeDef != null && itemObject.NodeDef.Decorations.Count > 0)
                     {
                        foreach (var decorationDef in itemObject.NodeDef.Decorations)
                        {
                           if (!decorationDef.Property.IsEmptyOrNull())
                           {
                              var uiDef = new UserItemPropDef(aClass, null, decorationDef.Property);
                              uiDef.Decoration = decorationDef;
                              showItems.Add(uiDef);
                           }
                        }
                     }

                     // Collects the group's object references for both the show-value query and
                     // the indicator query.
                     RefHashArray rhash = new RefHashArray();
                     for (int j = 0; j < sameSrcArray.Count; j++)
                        rhash.Adjoin(sameSrcArray[j].ObjRef);

                     // A failed show query adds one line to strErrors naming the item source and
                     // class, and the indicators for that group are not set.
                     Exception ex = SetShowItemValues(showItems, sameSrcArray, aClass, rhash.RefArray, itemType);
                     if (ex != null)
                        strErrors = strErrors + string.Format(SolTr.Translate("Error in user item {0} for class {1}: {2}"), itemSrcKey, aClass.Name, ex.Message) + "\r\n";
                     else
                        SetIndicatorValues(sameSrcArray, rhash.RefArray, itemType, evm, bAggregate);
                  }
               }
            }
         }

         // One exception reports every failed group together, and the decoration updates below
         // then do not run.
         if (strErrors != "")
            throw new AlfaSolutionException(strErrors);
         else
         {
            aDiagram.Engine.UpdateNodeDecorations();
            aDiagram.Engine.UpdateConnectionDecorations();
         }
         return newViewItems;
      }
		  #endregion
         
      /// <summary>
      /// Builds the legend inside the diagram itself, framed and placed below the existing content.
      /// </summary>
      public void CreateDiagramLegend(AlfaDiagram aDiagram, DiagramView aDiagramView, DiagramViewItemArray viewItems)
      {
         CreateDiagramLegend(aDiagram, /*bSeparateDiagram=*/false, aDiagramView, viewItems);
      }

      /// <summary>
      /// Lays legend objects out left to right and wraps them into rows. Class legend items come
      /// first, then indicator-type tables, icon-property tables and the color map. viewItems is
      /// changed in place: each ClassItemHash value not already in it is added. The method returns
      /// early when both legend switches are off, or when no view item has a class name and no
      /// colors were used.
      /// </summary>
      public void CreateDiagramLegend(AlfaDiagram aDiagram, bool bSeparateDiagram, DiagramView aDiagramView, DiagramViewItemArray viewItems)
      {
         // Collect all the view classes
         IDictionaryEnumerator e = aDiagramView.ClassItemHash.GetEnumerator();
         while (e.MoveNext())
         {
            DiagramViewItem item = (DiagramViewItem)e.Value;
            if (!viewItems.Contains(item))
               viewItems.Add(item);
         }

         if (!aDiagramView.ShowIndicatorLegend && !aDiagramView.ShowLegendItems)
            return;

         // Have we anything to show at all
         bool bEmpty = true;   // Only color map has item's added
         // View items with an empty ClassName are legend rules, so only named items count as
         // content.
         for (int i = 0; i < viewItems.Count; i++)
         {
            if (viewItems[i].ClassName != "")
            {
               bEmpty = false;
               break;
            }
         }

         if (bEmpty && aDiagramView.UsedColors.Count == 0)
            return;

         // The diagram's initial logical width is the wrap limit for the legend rows.
         Size legLogInitSize = aDiagram.GetLogInitSize();
         double xPos = 0;
         double yPos = 0;
         double gapSize = 5;

         AlfaDiagramObjectArray lObjects = new AlfaDiagramObjectArray();

         // The frame starts with a zero box; its size is set from the occupied area once layout is
         // done.
         AlfaDiagramRectObj rect = null;
         if (!bSeparateDiagram)
         {
            rect = (AlfaDiagramRectObj)aDiagram.CreateObject(AlfaDiagramRectObj.Name, new AlfaDRect(0, 0, 0, 0));
            rect.BackColor = Color.Transparent;
            rect.PenAttr.Color = Color.DarkCyan;
            lObjects.Add(rect);
         }

         double lineMinHeight = 0;
         // Each view item with a LegendItem source becomes a sample user item labelled with
         // captions for the class, its mapped properties and its indicators.
         if (aDiagramView.ShowLegendItems)
         {
            for (int i = 0; i < viewItems.Count; i++)
            {
               var item = viewItems[i];

               String uItem = item.LegendItem;
               // View items without a legend item source are left out of this part.
               if (uItem == "")
                  continue;

               String stereoName = "";
               // Splits a "Class:Stereotype" name, returning the class part and putting the
               // stereotype into stereoName.
               String clsName = AlfaClass.ParseClassName(item.ClassName, ref stereoName);

					AlfaClass aClass = cntx.ModelSource.FindClassByName(clsName);

               // The sample item is created, rescanned and added before its toolbox diagram is
               // checked.
               AlfaDiagramUserItem newItem = aDiagram.CreateUserItem(AlfaDiagramObjectImage.FromItemSource(uItem));
               newItem.Rescan();
               aDiagram.AddNewObject(newItem);

					AlfaDiagram toolboxItem = newItem.FindToolboxDiagram();
               // Items whose toolbox diagram cannot be found are disposed and skipped, and take no
               // space in the layout.
               if (toolboxItem == null)
               {
                  newItem.Dispose();
                  continue;
               }

					lObjects.Add(newItem);
               var legend = new AlfaPresentationDiagram.NodeLegend("");
            	newItem.GenInfo = legend;

            	Size toolboxSize = toolboxItem.FormatSize;

               // The sample keeps the toolbox diagram's format size, placed at the current flow
               // position.
               AlfaDRect boxRect = new AlfaDRect(xPos, yPos, toolboxSize.Width, toolboxSize.Height);
               newItem.Box = boxRect;

               lineMinHeight = Math.Max(lineMinHeight, boxRect.Height);

               // Wrapping is checked after placement, so the item that crosses the limit stays on
               // its row. With a width of 200 and items 80 wide: x=0, then 85, then 170, after
               // which xPos is 255, the next item starts at x=0 and yPos grows by the tallest
               // height plus 5.
               xPos += toolboxSize.Width + gapSize;
               if (xPos > legLogInitSize.Width)
               {
                  xPos = 0;
                  yPos += lineMinHeight + gapSize;
                  lineMinHeight = 0;
               }

               // The caption is the translated class caption, replaced by the stereotype caption
               // when it has one; without a model class the raw ClassName stays.
               if (item.ClassName != "")
               {
                  string caption = item.ClassName;
                  if (aClass != null)  // Explicit class or stereotyped
						{
							caption = aClass.Caption.TranslateMM();
							if (aClass.HasStereotypes && stereoName != "")
							{
								var stereo = aClass.Stereotypes.Find(stereoName);
								if (stereo != null && stereo.Caption != "")
									caption = stereo.Caption.TranslateMM();
							}
						}

                  {
							newItem.SetText("ClassName", caption);
						}
                  {
							// The settings icon is used when there is one; otherwise the class
							// name itself is given as the icon name.
							String iconImage = cntx.ModelSource.DiagramManager.GetSettingsIconName(item.ClassName, cntx.ModelSource);
							if (iconImage == "" && aClass != null)	// Conceptual Class, DataSet - DataQuery, ImageSegment - HtmlText etc.
								iconImage = aClass.Name;
							newItem.SetIcon("ClassName_Icon", iconImage, false);

							String iconItemName = SolTr.Translate("Class Icon");
							newItem.SetText("ClassName_Icon_Name", iconItemName);
						}
               }

               // For an icon property, the legend shows the group's first icon and the caption of
               // the property it comes from.
               if (item.IconPropDef.Defined)
               {
						String toolboxIconPropName = "ClassName_Icon";
                  SetFirstIconFromGroup(item.IconPropDef.IconGroup, newItem, toolboxIconPropName);
               	
						String aProp = GetClassPropertyCaption(aClass, item.IconPropDef.ObjectProperty);
						newItem.SetText(toolboxIconPropName + "_Name", aProp);
               }

               // Each mapped slot labels its "<slot>_Name" node with the caption of the mapped
               // property, or "Undefined" when nothing is mapped; slots with no class property are
               // skipped.
               for (int j = 0; j < item.Properties.Count; j++)
               {
						var dvp = item.Properties[j];

						String classProp = dvp.ClassProperty;
						if (classProp == "")
							continue;

                  String aProp = SolTr.Translate("Undefined");
                  if (dvp.ObjectProperty != "")
                  	aProp = GetClassPropertyCaption(aClass, dvp.ObjectProperty);

                  String itemName = classProp + "_Name";
                  newItem.SetText(itemName, aProp);
               }

               // For each indicator slot, the "<slot>" node gets the short name, "<slot>_Name" the
               // full name and "<slot>_Icon" the first icon of the group; a missing type shows
               // "Undefined".
               for (int j = 0; j < item.IndicatorTypes.Count; j++)
               {
                  DiagramViewItemPropDef iTypeDef = item.IndicatorTypes[j];
                  IndicatorType itype = iTypeDef.IndicatorType;
                  String classProp = iTypeDef.ClassProperty;

                  string iconItemName = classProp + "_Icon";
                  string iname = classProp + "_Name";
                  string iniShortname = "";
                  string initValue = SolTr.Translate("Undefined");
                  if (itype != null)
                  {
                     initValue = itype.Name;
                     iniShortname = itype.ShortName;

								SetFirstIconFromGroup(itype.IconGroup, newItem, iconItemName);
								
							   if (iniShortname == "")
								   iniShortname = itype.Name;
                     }

                  newItem.SetText(classProp, iniShortname);

                  newItem.SetText(iname, initValue);
               }
            }
         }

         // Each indicator type appears once, and only when its icon group exists and has icons.
         // Every view item with an icon property and the color map, if any colors were used, then
         // follow as container items in the same flow.
         if (aDiagramView.ShowIndicatorLegend)
         {
            IndicatorTypeArray iTypes = new IndicatorTypeArray();
            DiagramViewItemArray iconGroups = new DiagramViewItemArray();
            for (int i = 0; i < viewItems.Count; i++)
            {
               DiagramViewItem viewItem = viewItems[i];
               if (viewItem.IconPropDef.Defined)
                  iconGroups.Add(viewItem);

               for (int j = 0; j < viewItem.IndicatorTypes.Count; j++)
               {
                  IndicatorType itype = viewItem.IndicatorTypes[j].IndicatorType;
                  // IndexOf removes duplicates, so an indicator type shared by several view items
                  // gets one table.
                  if (itype != null && iTypes.IndexOf(itype) == -1 && itype != null && itype.IconGroup != "")
                  {
                     var iGroup = cntx.ModelSource.ViewManager.GetIconGroupDef(itype.IconGroup);
                     if (iGroup != null && iGroup.Icons.Count > 0)
                        iTypes.Add(itype);
                  }
               }
            }

            for (int i = 0; i < iTypes.Count; i++)
            {
               IndicatorType iType = iTypes[i];

               // The box starts with zero size. FillIndicatorTypeView sets the shape's real size,
               // which is why the width is read only after that call.
               AlfaDRect rectRule = new AlfaDRect(xPos, yPos, 0, 0);
               AlfaDiagramUserItem legendItem = aDiagram.CreateUserItem("", "");
               legendItem.Box = rectRule;

               aDiagram.AddNewObject(legendItem);
					// The returned item table becomes the item's GenInfo; it is null when the type
					// has no icon configuration, and the item then keeps its zero size.
					legendItem.GenInfo = FillIndicatorTypeView(aDiagram, iType, (AlfaDiagramContainerShape)legendItem.Shape);

               lObjects.Add(legendItem);
               xPos += legendItem.Box.Width + gapSize;
               lineMinHeight = Math.Max(lineMinHeight, legendItem.Box.Height);
               if (xPos > legLogInitSize.Width)
               {
                  xPos = 0;
                  yPos += lineMinHeight + gapSize;
                  lineMinHeight = 0;
               }
            }

            for (int i = 0; i < iconGroups.Count; i++)
            {
               DiagramViewItem cGroup = iconGroups[i];
               AlfaDRect rectRule = new AlfaDRect(xPos, yPos, 0, 0);

               AlfaDiagramUserItem legendItem = aDiagram.CreateUserItem("", "");
               legendItem.Box = rectRule;

               aDiagram.AddNewObject(legendItem);
					legendItem.GenInfo = FillPropertyIconView(aDiagram, cGroup, (AlfaDiagramContainerShape)legendItem.Shape);

               lObjects.Add(legendItem);
               xPos += legendItem.Box.Width + gapSize;
               lineMinHeight = Math.Max(lineMinHeight, legendItem.Box.Height);
               if (xPos > legLogInitSize.Width)
               {
                  xPos = 0;
                  yPos += lineMinHeight + gapSize;
                  lineMinHeight = 0;
               }
            }

            // The color map is drawn only when ApplyColorRules has recorded at least one color
            // before this call.
            if (aDiagramView.UsedColors.Count > 0)
            {
               AlfaDRect rectRule = new AlfaDRect(xPos, yPos, 0, 0);
               AlfaDiagramUserItem legendItem = aDiagram.CreateUserItem("", "");
               legendItem.Box = rectRule;

               aDiagram.AddNewObject(legendItem);
               legendItem.GenInfo = FillColorMapItem(aDiagram, aDiagramView.UsedColors, (AlfaDiagramContainerShape)legendItem.Shape);

               lObjects.Add(legendItem);
               xPos += legendItem.Box.Width + gapSize;
               lineMinHeight = Math.Max(lineMinHeight, legendItem.Box.Height);
               if (xPos > legLogInitSize.Width)
               {
                  xPos = 0;
                  yPos += lineMinHeight + gapSize;
                  lineMinHeight = 0;
               }
            }
         }

         // The legend is made at least as wide as the diagram's initial width, even when the items
         // take up less.
         AlfaDRect objRect = lObjects.OccupiedRectangle();	// Actual legend info
         objRect.Width = Math.Max(legLogInitSize.Width, objRect.Width);

         // Create a rectangle enclosing all the legend items
         if (!bSeparateDiagram)
         {
            // The frame, which is itself in lObjects, gets the occupied rectangle and moves with
            // everything else.
            rect.Box = objRect;

            // Moves the legend below the diagram's initial height: items at (0,0)-(600,50) on a
            // diagram 400 high end up at (2,402)-(602,452).
            AlfaDSize Shift = new AlfaDSize(2, legLogInitSize.Height + 2);
            for (int i = 0; i < lObjects.Count; i++)
               lObjects[i].Shift(ref Shift);

            // The frame is then inflated by 2 so it encloses the shifted items with a margin.
            rect.Box = rect.Box.InflatedBy(2, 2);

            // The custom format stretches to the frame's right and bottom edges so the legend is
            // included in the page.
            aDiagram.CustomFormatSize = new Size((int)rect.Box.Right, (int)rect.Box.Bottom);
         }
         else
         {
            // On a separate diagram nothing is shifted; the format is the legend width by its
            // bottom edge plus 2.
            aDiagram.CustomFormatSize = new Size((int)objRect.Width, (int)objRect.Bottom + 2);
         }
         // The custom format is set to portrait so the computed width and height are used as
         // given.
         aDiagram.Landscape = false;
         aDiagram.SetFormat(AlfaDiagramFormat.CustomFormatName);
      }

		#region Legend

		/// <summary>
		/// Makes the same choice as the embedded indicator legend, but fills AlfaPOLegend groups:
		/// indicator types first, then icon properties, then the color map.
		/// </summary>
		void CreateIndicatorColorLegendEntries(DiagramView aDiagramView, DiagramViewItemArray viewItems, AlfaPOLegend aLegend)
		{
			IndicatorTypeArray iTypes = new IndicatorTypeArray();
			DiagramViewItemArray iconGroups = new DiagramViewItemArray();
			for (int i = 0; i < viewItems.Count; i++)
			{
				DiagramViewItem viewItem = viewItems[i];
				if (viewItem.IconPropDef.Defined)
					iconGroups.Add(viewItem);

				for (int j = 0; j < viewItem.IndicatorTypes.Count; j++)
				{
					IndicatorType itype = viewItem.IndicatorTypes[j].IndicatorType;
					// Types are taken once, and only when their icon group exists and holds at
					// least one icon.
					if (itype != null && iTypes.IndexOf(itype) == -1 && itype != null && itype.IconGroup != "")
					{
						var iGroup = cntx.ModelSource.ViewManager.GetIconGroupDef(itype.IconGroup);
						if (iGroup != null && iGroup.Icons.Count > 0)
							iTypes.Add(itype);
					}
				}
			}

			for (int i = 0; i < iTypes.Count; i++)
			{
				IndicatorType iType = iTypes[i];
				FillLegendIndicatorType(iType, aLegend);
			}

			for (int i = 0; i < iconGroups.Count; i++)
			{
				DiagramViewItem iconGroup = iconGroups[i];
				FillLegendPropertyIconView(iconGroup, aLegend);
			}

			if (aDiagramView.UsedColors.Count > 0)
			{
				FillLegendColorMap(aDiagramView.UsedColors, aLegend);
			}
		}

		/// <summary>
		/// Adds one horizontal group with an 18 by 18 swatch per color rule name, sorted by name.
		/// The border color has the same hue with its luminosity halved and capped at 75: 60
		/// becomes 30, and 180 becomes 75.
		/// </summary>
		private void FillLegendColorMap(Hashtable usedColors, AlfaPOLegend aLegend)
		{
			string sCaption = SolTr.Translate("Color Map");
			AlfaPOLegendGroup aLG = aLegend.CreateGroup(sCaption);
			aLG.Layout = AlfaPOLegendLayoutType.Horizontal;

			AlfaStrArray strArr = new AlfaStrArray();
			IDictionaryEnumerator e = usedColors.GetEnumerator();
			while (e.MoveNext())
			{
				String colorName = (String)e.Key;
				strArr.Add(colorName);
			}
			// Sorting gives a stable order, since the hashtable's enumeration order is
			// unspecified.
			strArr.Sort();
			for (int i = 0; i < strArr.Count; i++)
			{
				String colorName = strArr[i];
				Color aColor = (Color)usedColors[colorName];
				HSLColor hsl = new HSLColor(aColor);
				hsl.Luminosity = Math.Min(hsl.Luminosity / 2, 75);
				Color drawColor = (Color)hsl;

				aLG.CreateRectangleWithCaption(colorName, "", aColor, drawColor, new Size(9 + 9, 9 + 9));
			}
		}

		/// <summary>
		/// Adds a group titled "ClassCaption.PropertyCaption" with one entry per configured value,
		/// showing its icon or, when it has no icon, a white swatch. Rows with neither value nor
		/// icon are skipped, and nothing is added without configuration rows.
		/// </summary>
		private void FillLegendPropertyIconView(DiagramViewItem aViewItem, AlfaPOLegend aLegend)
      {
			AlfaDataSet iConfig = aViewItem.IconPropDef.GetValueIconsDataSet(cntx, aViewItem.ClassName);
         if (iConfig == null || iConfig.Count == 0)
            return;

			AlfaClass aClass = cntx.ModelSource.FindClassByName(aViewItem.ClassName);
			string caption = aViewItem.ClassName;
			if (aClass != null)
				caption = aClass.Caption.TranslateMM();
			string sCaption = GetClassPropertyCaption(aClass, aViewItem.IconPropDef.ObjectProperty);
			// The dot separator is added only when both captions are non-empty; otherwise only the
			// class caption is used.
			if (caption != "" && sCaption != "")
				caption += "." + sCaption;

			AlfaPOLegendGroup aLG = aLegend.CreateGroup(caption);
			aLG.Layout = AlfaPOLegendLayoutType.Horizontal;


			for (int i = 0; i < iConfig.Count; i++)
         {
            // The full icon name is split into its icon type and plain name before use.
            String iconVal = iConfig.GetString(i, "Icon");
            (AlfaIconType prefix, iconVal) = AlfaIconManager.ParseIconFullName(iconVal);
				String position = iConfig.GetString(i, "Value");

				if (position != "" || iconVal != "")
            {
					if (iconVal.HasContent())
						aLG.CreateIcon(iconVal, prefix, position);
					else
						aLG.CreateRectangleWithCaption(position, "", Color.White, Color.DimGray, new Size(9 + 9, 9 + 9));
				}
			}
      }

      /// <summary>
      /// Adds a group named after the indicator type with one entry per configured range. An
      /// explicit translated caption wins; otherwise the caption is derived from Min and Max.
      /// Min=MinValue and Max=10 gives " &lt; 10.00", Min=5 with Max=MaxValue gives " &gt; 5.00",
      /// and 5 to 10 gives "5.00 : 10.00".
      /// </summary>
      private void FillLegendIndicatorType(IndicatorType iType, AlfaPOLegend aLegend)
      {
         AlfaDataSet iconConfig = iType.GetIconDataSet(cntx.ModelSource, iType.IconGroup);
         if (AlfaDataSet.IsNullOrEmpty(iconConfig))
            return;

			AlfaPOLegendGroup aLG = aLegend.CreateGroup(iType.Name);
         aLG.Layout = AlfaPOLegendLayoutType.Horizontal;
			
			for (int i = 0; i < iconConfig.Count; i++)
			{
				double minVal, maxVal;
				minVal = iconConfig.GetReal(i, "Min");
				maxVal = iconConfig.GetReal(i, "Max");
				String iconVal = iconConfig.GetString(i, "Icon");
				(AlfaIconType prefix, iconVal) = AlfaIconManager.ParseIconFullName(iconVal);
				String captionVal = iconConfig.GetString(i, "Caption");

				String captionStr = "";
				if (captionVal != "")
					captionStr = captionVal.TranslateMM();
				if (captionStr == "")
				{
					// Both bounds open, or both equal to MinValue, leave an empty caption, and
					// such a row is shown only if it has an icon.
					if (minVal == Double.MinValue && maxVal == Double.MaxValue || minVal == Double.MinValue && maxVal == Double.MinValue)
						captionStr = "";
					else if (minVal == Double.MinValue)
						captionStr = " < " + maxVal.ToString("F2");
					else if (maxVal == Double.MaxValue || maxVal == Double.MinValue)
						captionStr = " > " + minVal.ToString("F2");
					else
						captionStr = minVal.ToString("F2") + " : " + maxVal.ToString("F2");
				}

				if (captionStr != "" || iconVal != "")
				{
				   if (iconVal.HasContent())
				      aLG.CreateIcon(iconVal, prefix, captionStr);
				   else
					   aLG.CreateRectangleWithCaption(captionStr, "", Color.White, Color.DimGray, new Size(9 + 9, 9 + 9));
				}
			}
      }

      //Chooses the first icon from the group
      private void SetFirstIconFromGroup(string anIconGroup, AlfaDiagramUserItem anItem, string anItemName)
      {
			// Sets the named node to the first picture of the group. Nothing is set for an empty
			// group name, an unknown or empty group, or an empty first picture.
			if (anIconGroup != "")
			{
				var iGroup = cntx.ModelSource.ViewManager.GetIconGroupDef(anIconGroup);
				if (iGroup != null && iGroup.Icons.Count > 0)
				{
					string configValFull = iGroup.Icons[0].Picture;
					if (configValFull != "")
						anItem.SetIcon(anItemName, configValFull, false);
				}
			}
		}

		/// <summary>
		/// Without a class, the raw property name is returned untranslated as its own caption.
		/// </summary>
		private string GetClassPropertyCaption(AlfaClass aClass, string aPropName)
		{
			string caption = aPropName;
			if (aClass != null)
				caption = cntx.GetPropertyCaption(aClass, aPropName).TranslateMM();
			return caption;
		}

		/// <summary>
		/// Draws a table inside the container: a header node 56 by 9, then rows of a 6 by 6 icon
		/// and a 50-wide caption, starting at y=9. With 3 rows the shape becomes 56 by 27. Returns
		/// null, leaving the shape unsized, when the type has no icon configuration.
		/// </summary>
		private AlfaPresentationDiagram.ItemTable FillIndicatorTypeView(AlfaDiagram aDiagram, IndicatorType iType, AlfaDiagramContainerShape aShape)
      {
			AlfaDPoint shapePoint = aShape.Box.TopLeft;
         AlfaDataSet config = iType.GetIconDataSet(cntx.ModelSource, iType.IconGroup);
         if (config == null || config.Count == 0)
				return null;

			// These values set the sizes used here: header height 6 + 3 = 9, row height 6, caption
			// width 50.
			double yPos = 0.0, separatorHeight = 6, nameWidth = 50;
         int nodeWidth = (int)(separatorHeight);

			var itemTable = new AlfaPresentationDiagram.ItemTable("Icon", iType.Name);

         //Create indicator name area
         AlfaDRect nameRect = new AlfaDRect(0, 0, nameWidth + separatorHeight, separatorHeight + separatorHeight/2);
         IAlfaDiagramNode iTypeName = (IAlfaDiagramNode)aShape.CreateObject("Node", nameRect);
         iTypeName.BackColor = Color.Transparent;
			iTypeName.PenAttr.Color = Color.LightGray;
			iTypeName.TextAttr.VerAlign = VerAlignment.Center;
			iTypeName.TextAttr.HorAlign = HorAlignment.Center;
			iTypeName.Text = iType.Name;
			
         // Rows start right below the header.
         yPos = separatorHeight + separatorHeight/2;
			//Create icon+name area
			AlfaDRect rectRule = new AlfaDRect(0, 0, nodeWidth, nodeWidth);
			AlfaDRect rectRuleCaption = new AlfaDRect(nodeWidth, 0, nameWidth, nodeWidth);
			for (int i = 0; i < config.Count; i++)
			{
				double minVal, maxVal;
				minVal = config.GetReal(i, "Min");
				maxVal = config.GetReal(i, "Max");
				String iconVal = config.GetString(i, "Icon");
				(_, iconVal) = AlfaIconManager.ParseIconFullName(iconVal);
				String captionVal = config.GetString(i, "Caption");
          
				String captionStr = "";
				if (captionVal != "")
					captionStr = captionVal.TranslateMM();
				if (captionStr == "")
				{
					if (minVal == Double.MinValue && maxVal == Double.MaxValue || minVal == Double.MinValue && maxVal == Double.MinValue)
						captionStr = "";
					else if (minVal == Double.MinValue)
						captionStr = " < " + maxVal.ToString("F2");
					else if (maxVal == Double.MaxValue || maxVal == Double.MinValue)
						captionStr = " > " + minVal.ToString("F2");
					else
						captionStr = minVal.ToString("F2") + " : " + maxVal.ToString("F2");
				}

				// Rows with neither caption nor icon are not drawn or added to the table, but yPos
				// still moves on by one row for them.
				if (captionStr != "" || iconVal != "")
				{
					rectRule.Y = yPos;
					IAlfaDiagramNode iTypeIcon = (IAlfaDiagramNode)aShape.CreateObject("Node", rectRule);
					iTypeIcon.BackColor = Color.Transparent;
					iTypeIcon.PenAttr.Color = Color.LightGray;
			      iTypeIcon.TextAttr.VerAlign = VerAlignment.Center;
					iTypeIcon.Image = aDiagram.GetIconImage(iconVal, false);

				   rectRuleCaption.Y = yPos;
               IAlfaDiagramNode iTypeTxt = (IAlfaDiagramNode)aShape.CreateObject("Node", rectRuleCaption);
	            iTypeTxt.BackColor = Color.Transparent;
				   iTypeTxt.PenAttr.Color = Color.LightGray;
					iTypeTxt.TextAttr.VerAlign = VerAlignment.Center;
					iTypeTxt.Text = captionStr;

					itemTable.Items.Add(new AlfaPresentationDiagram.IconTableItem(iconVal, captionStr));
				}

				yPos += nodeWidth;
			}

         // The header is 56 wide as well, so the shape's width of 6 + 50 covers both.
         AlfaDSize size = new AlfaDSize(nodeWidth + nameWidth, yPos);
         aShape.OriginalSize = size;
			aShape.Box = new AlfaDRect(shapePoint, size);
			return itemTable;
		}

      /// <summary>
      /// Builds the same table layout as FillIndicatorTypeView from the icon property's
      /// value-to-icon configuration, titled "ClassCaption.PropertyCaption". Every configuration
      /// row is drawn, including empty ones.
      /// </summary>
      private AlfaPresentationDiagram.ItemTable FillPropertyIconView(AlfaDiagram aDiagram, DiagramViewItem aViewItem, AlfaDiagramContainerShape aShape)
      {
			AlfaDPoint shapePoint = aShape.Box.TopLeft;
			AlfaDataSet iConfig = aViewItem.IconPropDef.GetValueIconsDataSet(cntx, aViewItem.ClassName);
         if (iConfig == null || iConfig.Count == 0)
				return null;

			AlfaClass aClass = cntx.ModelSource.FindClassByName(aViewItem.ClassName);
			string caption = aViewItem.ClassName;
			if (aClass != null)
				caption = aClass.Caption.TranslateMM();
			String sCaption = GetClassPropertyCaption(aClass, aViewItem.IconPropDef.ObjectProperty);
			if (caption != "" && sCaption != "")
				caption += "." + sCaption;

			var itemTable = new AlfaPresentationDiagram.ItemTable("Icon", caption);

			double yPos = 0.0, separatorHeight = 6, nameWidth = 50;
         int nodeWidth = (int)(separatorHeight);

         //Create indicator name area
         AlfaDRect nameRect = new AlfaDRect(0, 0, nameWidth + separatorHeight, separatorHeight + separatorHeight/2);
         IAlfaDiagramNode iTypeName = (IAlfaDiagramNode)aShape.CreateObject("Node", nameRect);
         iTypeName.BackColor = Color.Transparent;
			iTypeName.PenAttr.Color = Color.LightGray;
			iTypeName.TextAttr.VerAlign = VerAlignment.Center;
			iTypeName.TextAttr.HorAlign = HorAlignment.Center;
			iTypeName.Text = caption;
			
         yPos = separatorHeight + separatorHeight/2;
			//Create icon+name area
			AlfaDRect rectRule = new AlfaDRect(0, 0, nodeWidth, nodeWidth);
			AlfaDRect rectRuleCaption = new AlfaDRect(nodeWidth, 0, nameWidth, nodeWidth);
			for (int i = 0; i < iConfig.Count; i++)
			{
				String configVal = iConfig.GetString(i, "Icon");
				// Every "Icon:" occurrence is removed from the configured icon, leaving the name
				// passed to GetIconImage.
				configVal = configVal.Replace("Icon:", "");
				String configPos = iConfig.GetString(i, "Value");
				rectRule.Y = yPos;
				IAlfaDiagramNode iTypeIcon = (IAlfaDiagramNode)aShape.CreateObject("Node", rectRule);
				iTypeIcon.BackColor = Color.Transparent;
				iTypeIcon.PenAttr.Color = Color.LightGray;
			   iTypeIcon.TextAttr.VerAlign = VerAlignment.Center;
				iTypeIcon.Image = aDiagram.GetIconImage(configVal, false);

				rectRuleCaption.Y = yPos;
            IAlfaDiagramNode iTypeTxt = (IAlfaDiagramNode)aShape.CreateObject("Node", rectRuleCaption);
	         iTypeTxt.BackColor = Color.Transparent;
				iTypeTxt.PenAttr.Color = Color.LightGray;
				iTypeTxt.TextAttr.VerAlign = VerAlignment.Center;
				iTypeTxt.Text = configPos;

				yPos += nodeWidth;
				itemTable.Items.Add(new AlfaPresentationDiagram.IconTableItem(configVal, configPos));
			}

         AlfaDSize size = new AlfaDSize(nodeWidth + nameWidth, yPos);
         aShape.OriginalSize = size;
			aShape.Box = new AlfaDRect(shapePoint, size);
			return itemTable;
		}

		/// <summary>
		/// Builds a table of the used colors, sorted by rule name. Each row has a gray frame, a
		/// swatch inset by 1 (4 by 4) filled with the color and bordered by its darkened variant,
		/// and the rule name.
		/// </summary>
		private AlfaPresentationDiagram.ItemTable FillColorMapItem(AlfaDiagram aDiagram, Hashtable usedColors, AlfaDiagramContainerShape aShape)
		{
			AlfaDPoint shapePoint = aShape.Box.TopLeft;
			string sCaption = SolTr.Translate("Color Map");

			double yPos = 0.0, separatorHeight = 6, nameWidth = 50;
			int nodeWidth = (int)separatorHeight;

			var itemTable = new AlfaPresentationDiagram.ItemTable("Color", sCaption);

			//Create indicator name area
			AlfaDRect nameRect = new AlfaDRect(0, 0, nameWidth + separatorHeight, separatorHeight + separatorHeight / 2);
			IAlfaDiagramNode itemName = (IAlfaDiagramNode)aShape.CreateObject("Node", nameRect);
			itemName.BackColor = Color.Transparent;
			itemName.PenAttr.Color = Color.LightGray;
			itemName.TextAttr.VerAlign = VerAlignment.Center;
			itemName.TextAttr.HorAlign = HorAlignment.Center;
			itemName.Text = sCaption;

			yPos = separatorHeight + separatorHeight / 2;
			//Create icon+name area
			AlfaDRect rectRule = new AlfaDRect(0, 0, nodeWidth, nodeWidth);
			// The swatch rectangle's Y is set to yPos + 1 in each row, keeping a one-unit margin
			// inside the frame.
			AlfaDRect rectRuleColor = new AlfaDRect(1, 1, nodeWidth-2, nodeWidth-2);
			AlfaDRect rectRuleCaption = new AlfaDRect(nodeWidth, 0, nameWidth, nodeWidth);

			AlfaStrArray strArr = new AlfaStrArray();
			IDictionaryEnumerator e = usedColors.GetEnumerator();
			while (e.MoveNext())
			{
				String colorName = (String)e.Key;
				strArr.Add(colorName);
			}
			strArr.Sort();
			for (int i = 0; i < strArr.Count; i++)
			{
				String colorName = strArr[i];

				rectRule.Y = yPos;
				IAlfaDiagramNode iTypeIcon = (IAlfaDiagramNode)aShape.CreateObject("Node", rectRule);
				iTypeIcon.BackColor = Color.Transparent;
				iTypeIcon.PenAttr.Color = Color.LightGray;

				Color aColor = (Color)usedColors[colorName];
				HSLColor hsl = new HSLColor(aColor);
				hsl.Luminosity = Math.Min(hsl.Luminosity / 2, 75);
				Color drawColor = (Color)hsl;

				rectRuleColor.Y = yPos + 1;
				IAlfaDiagramNode rulColorIcon = (IAlfaDiagramNode)aShape.CreateObject("Node", rectRuleColor);
				rulColorIcon.BackColor = aColor;  
				rulColorIcon.PenAttr.Color = drawColor;  
				rulColorIcon.TextAttr.VerAlign = VerAlignment.Center;

				rectRuleCaption.Y = yPos;
				IAlfaDiagramNode iTypeTxt = (IAlfaDiagramNode)aShape.CreateObject("Node", rectRuleCaption);
				iTypeTxt.BackColor = Color.Transparent;
				iTypeTxt.PenAttr.Color = Color.LightGray;
				iTypeTxt.TextAttr.VerAlign = VerAlignment.Center;
				iTypeTxt.Text = colorName;
				itemTable.Items.Add(new AlfaPresentationDiagram.ColorTableItem(aColor, colorName));
				yPos += nodeWidth;
			}

			AlfaDSize size = new AlfaDSize(nodeWidth + nameWidth, yPos);
			aShape.OriginalSize = size;
			aShape.Box = new AlfaDRect(shapePoint, size);
			return itemTable;
		}

		#endregion
		#region Load Information Flow Diagram

		/// <summary>
		/// Gives each semantic user item the item source of its view item and records the view item
		/// for each class, or class and stereotype, in ClassItemHash. The legend and
		/// SetDiagramPropertyValues later read this hash. Items of classes missing from the model
		/// are skipped.
		/// </summary>
		public void UpdateDiagramUserItems(AlfaDiagram aDiagram, DiagramView aDiagramView)
      {
         // The engine checks the user items and image checking is switched off before any item
         // source is changed.
         aDiagram.Engine.CheckDiagramUserItems();
         aDiagram.CheckUserItemImage = false;
         // Collect all the structural user items
         AlfaDiagramUserItemArray aUserItems = aDiagram.GetSemanticUserItems();
         if (aUserItems.Count == 0)
            return;

         while (aUserItems.Count > 0)
         {
            AlfaDiagramUserItemArray classItems = new AlfaDiagramUserItemArray();
            int classId = aUserItems.ExtractObjectsByClass(classItems);
            if (classId == 0)
               continue;

				AlfaClass aClass = cntx.ModelSource.FindClassById(classId);
            Debug.Assert(aClass != null);
            if (aClass == null)						// Probably a deleted class annotated by the user
               continue;

            // Stereotyped classes are resolved per item, since items of one class can carry
            // different stereotypes.
            if (aClass.HasStereotypes)	// separate by stereotype
            {
               cntx.ModelSource.DiagramManager.SetObjectStereotypes(classItems, aClass, cntx.ModelSource);

               // Actual item hash must be build only on class or stereotyped class
               for (int i = 0; i < classItems.Count; i++)
               {
                  AlfaDiagramUserItem anItem = classItems[i];

                  int st = anItem.Stereotype;
                  // The key combines class and stereotype, and each key is resolved once and then
                  // cached in ClassItemHash. Lookup order is the hash, the view item for the key,
                  // then, for items with a stereotype, the plain class's view item, and finally an
                  // empty DiagramViewItem.
                  string stName = cntx.ModelSource.GetClassAndStereotypeName(anItem.ObjRef, st);
                  DiagramViewItem viewItem = (DiagramViewItem)aDiagramView.ClassItemHash[stName];
                  if (viewItem == null)
                  {
                     viewItem = aDiagramView.Items.FindByClassName(stName);
                     if (viewItem == null && st != -1)	// May be explicitly set to an abstract class, but not a descendant
								viewItem = aDiagramView.Items.FindByClassName(aClass.Name);
                     if (viewItem == null)
                        viewItem = new DiagramViewItem();

                     aDiagramView.ClassItemHash.Add(stName, viewItem);
                  }

                  // Items whose view item has no user item keep their current item source.
                  if (viewItem.UserItem != "")
                     anItem.ItemSource = viewItem.UserItem;
               }
            }
            else
            {
               // Without stereotypes, one view item and one hash entry serve every item of the
               // class.
               DiagramViewItem viewItem = aDiagramView.Items.FindByClassName(aClass.Name);
               if (viewItem == null)
						viewItem = new DiagramViewItem();
					aDiagramView.ClassItemHash.Add(aClass.Name, viewItem);

               if (viewItem.UserItem != "")
               {
                  for (int i = 0; i < classItems.Count; i++)
                     classItems[i].ItemSource = viewItem.UserItem;
               }
            }
         }
      }

      /// <summary>
      /// Places a user item at the tie point of each semantic link whose class has a view item with
      /// a user item and a resolvable toolbox diagram. Each new item is a selector that depends on
      /// its link and copies the link's visibility and enabled state.
      /// </summary>
      public void CreateInformationFlowUserItems(AlfaDiagram aDiagram, DiagramView aDiagramView, InformationFlowDiagramContext ifdContext)
      {
         // Collect all the structural user items
         AlfaDiagramLinkArray aLinks = aDiagram.GetSemanticLinks();
         if (aLinks.Count == 0)
            return;

         while (aLinks.Count > 0)
         {
            AlfaDiagramLinkArray classItems = new AlfaDiagramLinkArray();
            int classId = aLinks.ExtractObjectsByClass(classItems);
            if (classId == 0)
               continue;

				AlfaClass aClass = cntx.ModelSource.FindClassById(classId);
            Debug.Assert(aClass != null);
            if (aClass == null)						// Probably a deleted class annotated by the user
               continue;

            DiagramViewItem viewItem = aDiagramView.Items.FindByClassName(aClass.Name);
            // Link classes with no view item or no user item get no overlay items.
            if (viewItem == null || viewItem.UserItem == "")
               continue;

            String clsName = "", itemSource = "";
            // The user item string is split into a class name and an item source so the toolbox
            // diagram can be found.
            AlfaDiagramSource.ParseItemSourceString(viewItem.UserItem, ref clsName, ref itemSource);
            AlfaDiagram toolboxItem = aDiagram.DiagramManager.GetToolboxItem(clsName, itemSource);
            if (toolboxItem == null)
               continue;

            // The view item is registered only when the class has no entry yet, so an entry added
            // by UpdateDiagramUserItems is kept.
            if (aDiagramView.ClassItemHash[aClass.Name] == null)
               aDiagramView.ClassItemHash.Add(aClass.Name, viewItem);

            Size toolboxSize = toolboxItem.FormatSize;

            // One decoration definition, taken from the first link, sets the tie point for every
            // link of the class.
            LinkDecoration aDec = ifdContext.GetLinkDecorationDef(classItems[0], "");
            for (int i = 0; i < classItems.Count; i++)
            {
               AlfaDiagramLink aLinkObj = classItems[i];

               AlfaDPoint tiePoint = aLinkObj.GetTiePoint(aDec);
               // The item is centred on the tie point: a 40 by 20 toolbox at (100,50) gives a box
               // at (80,40). The halves use integer division, so a width of 41 is shifted by 20.
               AlfaDRect aRect = new AlfaDRect(tiePoint.X - toolboxSize.Width / 2,
                  tiePoint.Y - toolboxSize.Height / 2, toolboxSize.Width, toolboxSize.Height);

               AlfaDiagramUserItem anItem = aDiagram.CreateUserItem(aLinkObj.ObjRef, viewItem.UserItem, aRect, false, -1);
					// The item is created with stereotype -1 and is not flagged; the selector
					// state is set right afterwards.
					anItem.SetStateFlags(AlfaDiagramObjectState.Selector, true);

					// The link and its view item will be depending upon each other
            	aLinkObj.AddDependentObject(anItem);

					// Visibility and enabled state are copied once, when the item is created.
					anItem.Visible = aLinkObj.Visible;
					anItem.Enabled = aLinkObj.Enabled;
            }
         }
      }

      /// <summary>
      /// Returns null if the model has no DiagramViewItem class. Slot lists come from that class's
      /// global properties: String properties starting with "CustomProperty" and Reference
      /// properties starting with "IndicatorType". Every view item gets both lists, then its mapped
      /// property names and resolved indicator types are read from its instance. The color map is
      /// built last.
      /// </summary>
      public DiagramView LoadDiagramView(AlfaReference diagramViewRef)
      {
         AlfaClass aClass = cntx.ModelSource.FindClassByName("DiagramViewItem");
         if (aClass == null)
            return null;

         EvaluationManager evm = new EvaluationManager(cntx);

         DiagramViewItemPropDefArray allCustomPropNames = new DiagramViewItemPropDefArray();
         DiagramViewItemPropDefArray allIndicatorNames = new DiagramViewItemPropDefArray();
         // 'allCustomPropNames' contains all custom properties of DiagramViewItem; 'allIndicatorNames'
         // contains all its indicator type properties
         AlfaPropertyArray gProps = aClass.GlobalProperties;
         for (int i = 0; i < gProps.Count; i++)
         {
            AlfaProperty aProp = gProps[i];
            // A property is taken only when its type and its name prefix both match; the prefix
            // test is case-sensitive.
            if (aProp.Type == AlfaValueType.String && aProp.Name.IndexOf("CustomProperty") == 0)
            {
               DiagramViewItemPropDef newProp = new DiagramViewItemPropDef(aProp.Name);
               allCustomPropNames.Add(newProp);
            }
            if (aProp.Type == AlfaValueType.Reference && aProp.Name.IndexOf("IndicatorType") == 0)
            {
               DiagramViewItemPropDef newProp = new DiagramViewItemPropDef(aProp.Name);
               allIndicatorNames.Add(newProp);
            }
         }

         DiagramView viewInfo = new DiagramView();
         // These two flags decide whether CreateDiagramLegend draws anything at all.
         viewInfo.ShowLegendItems = cntx.GetBoolValue(diagramViewRef, "ShowLegendItems");
         viewInfo.ShowIndicatorLegend = cntx.GetBoolValue(diagramViewRef, "ShowIndicatorLegend");

         // All item instances are loaded in one call, and references without an instance are
         // skipped.
         AlfaInstRefArray itemRefs = new AlfaInstRefArray(cntx.GetRefArrayValue(diagramViewRef, "Items"));
         cntx.ModelSource.GetInstances(itemRefs);
         for (int j = 0; j < itemRefs.Count; j++)
         {
            AlfaInstance itemnst = itemRefs[j].Instance;
            if (itemnst == null)
               continue;
            DiagramViewItem viewItem = new DiagramViewItem();

            allCustomPropNames.CopyTo(viewItem.Properties);
            allIndicatorNames.CopyTo(viewItem.IndicatorTypes);

            viewItem.ClassName = cntx.GetStrValue(itemnst, "ClassName"); // is '' for legend rules
            string uItemName = cntx.GetStrValue(itemnst, "UserItem");
            viewItem.SetUserItem(cntx, uItemName);
            viewItem.IconPropDef.ReadFromInstance(cntx, itemnst);
            // Each custom-property slot stores the name of the object property its instance maps
            // it to, possibly empty.
            for (int i = 0; i < viewItem.Properties.Count; i++)
            {
               DiagramViewItemPropDef viewPropDef = (DiagramViewItemPropDef)viewItem.Properties[i];
               viewPropDef.ObjectProperty = cntx.GetStrValue(itemnst, viewPropDef.ClassProperty);
            }

            // Each indicator slot resolves its referenced type through the EvaluationManager and
            // may be left null.
            for (int i = 0; i < viewItem.IndicatorTypes.Count; i++)
            {
               DiagramViewItemPropDef viewPropDef = (DiagramViewItemPropDef)viewItem.IndicatorTypes[i];
               AlfaReference iTypeRef = cntx.GetRefValue(itemnst, viewPropDef.ClassProperty);
               IndicatorType iType = evm.GetIndicatorType(iTypeRef);
               viewPropDef.IndicatorType = iType;
            }
            viewInfo.Items.Add(viewItem);
         }
         // ColorHash is filled here; UsedColors is filled later, as ApplyColorRules finds colored
         // objects.
         CreateCustomColorMapByRules(diagramViewRef, viewInfo);
         return viewInfo;
      }

      /// <summary>
      /// Applies custom color to diagram items that are found in the
      /// DiagramView (color maps keyed on references and a colors). 
      /// </summary>
      public void ApplyColorRules(AlfaDiagram aDiagram, DiagramView aDiagramView)
      {
         // Goes through every diagram object and applies its ColorHash color, if any. Because
         // GetCustomColor also records the rule names in UsedColors, this must run before a legend
         // with a color map is built.
         for (int i = 0; i < aDiagram.Objects.Count; i++)
         {
            AlfaDiagramObject ado = aDiagram.Objects[i];
            Color customColor = GetCustomColor(ado.ObjRef, aDiagramView);
            if (customColor.IsEmpty == false)
            {
               ado.EnforceBackColor(customColor);
               // For container shapes the original background shape gets the color as well and is
               // made visible, so the color appears behind the contents.
               if (ado.Shape is AlfaDiagramContainerShape)
               {
                  AlfaDiagramContainerShape container = (AlfaDiagramContainerShape)ado.Shape;
                  if (container.OriginalBackShape != null)
                  {
                     container.OriginalBackShape.EnforceBackColor(customColor);
							container.SetShapeAttributes(container.OriginalBackShape);
							container.VisibleBackgroundShape = true;
                  }
               }
            }
         }
      }

      /// <summary>
      /// ColorHash values have the form "htmlColor|ruleName", as built in
      /// CreateCustomColorMapByRules. "#FF0000|Critical" gives red and records Critical in
      /// UsedColors. Anything other than exactly two parts, or a color that fails to parse, gives
      /// Color.Empty.
      /// </summary>
      public Color GetCustomColor(AlfaReference aSemRef, DiagramView aDiagramView)
      {
         String argb = (String)aDiagramView.ColorHash[aSemRef];
         if (argb == null)
            return Color.Empty;
         Color customColor = Color.Empty;
         try
         {
			    // A rule name containing '|' yields more than two parts, and such an entry gets no
			    // color.
			    AlfaStrArray argbs = new AlfaStrArray(argb, '|');
         	if (argbs.Count != 2)
         		return Color.Empty;

         	customColor = ColorTranslator.FromHtml(argbs[0]);
				String rname = argbs[1];
				// Only the first color seen for each rule name goes into UsedColors.
				if (!aDiagramView.UsedColors.ContainsKey(rname))
					aDiagramView.UsedColors.Add(rname, customColor);
			}
		  catch
		  {
		  }
      	return customColor;
      }

      /// <summary>
      /// Create a custom color map from Color Rules specified in the view.
      /// </summary>
      private void CreateCustomColorMapByRules(AlfaReference aViewRef, DiagramView aDiagramView)
      {
         // Fills ColorHash from the results of each color rule of the view, taking the rules in
         // the view's order. An object matched by several rules keeps the first, so with rule 1
         // red and rule 2 blue it stays red.
         AlfaRefArray ruleRefs = cntx.GetRefArrayValue(aViewRef, "ColorRules");
         if (ruleRefs.Count == 0)
            return;

         for (int i = 0; i < ruleRefs.Count; i++)
         {
            // Joins each result to its rule to read the rule's color and name, keeping only
            // results of this rule whose color is not null.
            AlfaSql colorSql = new AlfaSql("ColorRuleResult", "ColorRuleResult.Object,ColorRule.Color,ColorRule.Name");
            colorSql.Join = "INNERJOIN ColorRule ON ColorRuleResult.Owner = ColorRule.REFSTR";
            colorSql.Where = "(AND ColorRuleResult.Owner CONTAINS '" + ruleRefs[i] + "' ColorRuleResult.Color IS NOT NULL)";

            AlfaDataSet colorResults = cntx.GetDataSet(colorSql);
            for (int j = 0; j < colorResults.Count; j++)
            {
               AlfaReference objRef = colorResults.GetReference(j, "ColorRuleResult.Object");
               // Later rules never overwrite an object already in the hash.
               if (!aDiagramView.ColorHash.Contains(objRef))
               {
                  //The first comes first served (assuming that they are prioritized)
						String argb = colorResults.GetString(j, "ColorRule.Color") + "|" + colorResults.GetString(j, "ColorRule.Name");
                  aDiagramView.ColorHash.Add(objRef, argb);
               }
            }
         }
      }

      /// <summary>
      /// Adds the "GenerateSLXML" button only in developer mode, only for presentation diagrams,
      /// and only once, since an existing button with that name is checked for first.
      /// </summary>
      public static void CreateSaveSilverlightButton(AlfaPresentationObject anObject)
      {
			   if (anObject.ModelSource.ExpandManager != null && anObject.ModelSource.ExpandManager.IsDeveloper && anObject is AlfaPresentationDiagram && anObject.FindButtonByName("GenerateSLXML") == null)
			   {
				   AlfaButton newButton = anObject.RootButton.CreateChildButton();
				   newButton.Name = "GenerateSLXML";
				   newButton.Caption = "Generate SL XML";
				   newButton.DisableInShowMode = false;
				   newButton.Operation = ButtonOperation.Custom;
				   newButton.ApplyTo = "BaseInstance";
				   newButton.Enabled = true;
			   }
      }

      public static void SaveSilverlightXML(AlfaPresentationDiagram aPresObject)
      {
      }

      /// <summary>
      /// With V11 set, it merges the ClassItemHash values into viewItems, applies the same early
      /// exits as the diagram legend and fills a new AlfaPOLegend. Otherwise, if
      /// bCreateLegendObject is set, it draws the legend on a separate presentation diagram and
      /// attaches it only when objects were created. With neither switch set, nothing is built.
      /// </summary>
      void CreateDiagramLegend(AlfaPresentationDiagram anObject, AlfaDiagram aDiagram, DiagramView aDiagramView, DiagramViewItemArray viewItems)
      {
         if (V11)
			{
				// Collect all the view classes
				IDictionaryEnumerator e = aDiagramView.ClassItemHash.GetEnumerator();
				while (e.MoveNext())
				{
					DiagramViewItem item = (DiagramViewItem)e.Value;
					if (!viewItems.Contains(item))
						viewItems.Add(item);
				}

				if (!aDiagramView.ShowIndicatorLegend && !aDiagramView.ShowLegendItems)
					return;

				// Have we anything to show at all
				bool bEmpty = true; // Only color map has item's added
				for (int i = 0; i < viewItems.Count; i++)
				{
					if (viewItems[i].ClassName != "")
					{
						bEmpty = false;
						break;
					}
				}

				if (bEmpty && aDiagramView.UsedColors.Count == 0)
					return;

				// The legend is created only after the emptiness checks pass, so an empty view
				// adds no legend.
				AlfaPOLegend aLegend = anObject.CreateLegend();
				CreateIndicatorColorLegendEntries(aDiagramView, viewItems, aLegend);
			}
         else if (bCreateLegendObject)
			{
				// The separate diagram gets a fresh name made from the "LegenDiagram" prefix.
				AlfaPresentationDiagram legendObject = new AlfaPresentationDiagram(anObject.ModelSource, anObject.Globals.CreateNext("LegenDiagram"), "tmp_1");

				AlfaDiagram newDiagram = legendObject.CreateDiagram();

				// An 800 by 500 screen size becomes the logical format of the separate diagram,
				// and its width is the wrap limit for the layout.
				Size screenSize = new Size(800, 500);
				AlfaDSize legInitSize = newDiagram.State.ToLogSize(screenSize);
				newDiagram.FormatSize = (Size)legInitSize;

				legendObject.Diagram = newDiagram;
				CreateDiagramLegend(newDiagram, /*bSeparateDiagram=*/true, aDiagramView, viewItems);

				// The separate diagram is attached as a legend group only when the layout produced
				// at least one object.
				if (newDiagram.Objects.Count > 0)
					anObject.CreateLegend().CreateGroup().CreatePObject(legendObject);
			}
      }
      #endregion
   }
}
