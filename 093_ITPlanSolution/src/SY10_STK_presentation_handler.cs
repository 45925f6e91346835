/*
 * Builds the views and one action for a stack object. The views are a tree grid, a Gantt lifecycle
 * diagram and a tier-by-layer matrix, and the action creates a sub-stack. In each view handler the
 * presentation object's base reference is the stack. The grid and matrix handlers start from the
 * stack's Owner and reach a platform, then read that platform's template Tiers and Layers. The
 * element lists come from StackManager and are resolved against data sets looked up by reference
 * through Rows.IndexOf. Every handler wraps its work in try/catch and records any exception on the
 * presentation object's ErrorState instead of rethrowing it.
 */
namespace ITPlanSolution 
{
    using ITPlanSolution;
    using System;
    using  System.Collections; 
    using System.Collections.Generic;
    using  System.Text; 
    using System.Drawing;
    using System.Data;
  
    using QuanoLix;
    using AlfaCore;
    /*#{using-end}#*/
        //#Add your namespaces here

    using PrideRen;
    using ZendeLin;

    /// <summary>
    /// Presentation handler that fills a tree data set. The tree first groups the stack's component
    /// elements under platform tier and layer rows, then adds a Standard Platforms group and a
    /// Configuration Items group.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class STK_Elements : STK_Base
    {
        /*#{STK_Elements-begin}#*/
        /*#{STK_Elements-end}#*/
        //#Add your code here
        public STK_Elements() { }

        /// <summary>
        /// Result is assigned to aDataSetPO.DataSet only at the very end. An early return or an
        /// exception therefore leaves the DataSet null. Each section adds rows with AddEmptyRow and
        /// then writes them through SetValue(aResDs.Count - 1, ...). That works because AddEmptyRow
        /// appends, so the last index is always the row just created.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler","OnGetData")]
        public override void OnGetData(AlfaPresentationObject aPresObject)
        {
            try
            {
                // The cast throws if the handler is bound to a presentation object of another
                // kind. The catch block below turns that into an ErrorState instead of a crash.
                AlfaPresentationDataSet aDataSetPO = (AlfaPresentationDataSet)aPresObject;
                // Clearing first means a stack with no data, or a failure part way through, shows
                // nothing rather than the previous result.
                aDataSetPO.DataSet = null;
                AlfaReference aStackRef = aDataSetPO.BaseReference;
                // The owner's class name decides in the switch below how the platform is reached.
                AlfaReference aStackOwnerRef = Cntx.GetRefValue(aStackRef,"Owner");
                string aStackOwnerClassName = Cntx.GetClassName(aStackOwnerRef);

                AlfaReference aPlatformRef = AlfaReference.Empty;                

                // Application and Component owners point to their platform through the Platform
                // attribute. A StandardPlatform owner is itself the platform. For any other class
                // name, aPlatformRef stays AlfaReference.Empty.
                switch(aStackOwnerClassName)
                {
                    case "Application":
                    case "Component":
                    {
                        aPlatformRef = Cntx.GetRefValue(aStackOwnerRef,"Platform");
                        break;
                    }
                    case "StandardPlatform":
                    {
                        aPlatformRef = aStackOwnerRef;
                        break;
                    }
                }                

                // The stack's Name and Version are read here only to confirm the stack row exists.
                // A count of zero ends the method with DataSet still null.
                AlfaDataSet aStackDs = Cntx.GetDataSet(aStackRef,"Name,Version","");
                if(aStackDs.Count == 0)
                    return;

                // Tiers and layers are taken from the platform's template, not from the platform
                // itself. Every tier row therefore gets the same set of layer rows.
                AlfaReference aPlatformTemplateRef = Cntx.GetRefValue(aPlatformRef,"PlatformTemplate");

                // get layers under platform template
                AlfaRefArray aLayersArray = Cntx.GetRefArrayValue(aPlatformTemplateRef,"Layers");            
                AlfaDataSet aPlatformLayersDs = Cntx.GetDataSet(aLayersArray,"Position,Name","Position");

                // get tiers under platform template
                aLayersArray = Cntx.GetRefArrayValue(aPlatformTemplateRef,"Tiers");            
                AlfaDataSet aPlatformTiersDs = Cntx.GetDataSet(aLayersArray,"Position,Name","Position");

                // Three kinds of stack entries are read. Each one is used further down through its
                // Component, ComponentStack, IsExcluded and ObjectState columns: component
                // elements fill the tier tree, platform elements fill Standard Platforms, and
                // stack items fill Configuration Items.
                AlfaDataSet aComponentStackDs = StackManager.GetStackComponentElements(Cntx,aStackRef,true);
                AlfaDataSet aPlatformStackDs = StackManager.GetStackPlatformElements(Cntx,aStackRef,true);
                AlfaDataSet aStackItemDs = StackManager.GetStackItems(Cntx,aStackRef,true);
            
                // get platform elements
                AlfaRefArray aPlatformElementsArray = PlatformManager.GetPlatformElements(Cntx,aStackOwnerRef);
                // Platform elements are looked up by component reference. Tier and Layer decide
                // where a component element is placed, Standard fills that column, and Component
                // names the object whose own stacks are counted when the element has no
                // ComponentStack.
                AlfaDataSet aPlatformElementsDs = Cntx.GetDataSet(aPlatformElementsArray,"Name,Version,Tier,Layer,Standard,Component","");

                // ComponentStack references from all three sources are merged and deduplicated
                // into one lookup set, so every Stack cell can resolve its name from a single data
                // set. If two elements point at the same stack, it still appears once.
                AlfaRefArray aStackElementsArray = aComponentStackDs.GetColumnRefArray("ComponentStack");
                aStackElementsArray.Adjoin(aPlatformStackDs.GetColumnRefArray("ComponentStack"));
                aStackElementsArray.Adjoin(aStackItemDs.GetColumnRefArray("ComponentStack"));
                aStackElementsArray.RemoveDuplications();
                AlfaDataSet aStackElementsDs = Cntx.GetDataSet(aStackElementsArray,"Name,Version","");

                aStackElementsArray = aPlatformStackDs.GetColumnRefArray("Component");
                // Names and versions of the components behind platform stack rows. Rows whose
                // component is missing here are not shown in the Standard Platforms section.
                AlfaDataSet aGlobalComponentsDs = Cntx.GetDataSet(aStackElementsArray,"Name,Version","");

                aStackElementsArray = aStackItemDs.GetColumnRefArray("Component");
                // Names and versions of the components linked from stack items. They replace the
                // item's own name when found.
                AlfaDataSet aConfigurationItemsDs = Cntx.GetDataSet(aStackElementsArray,"Name,Version","");


                /********** PREPARE OUTPUT DATA *****/
                AlfaDataSet aResDs = Cntx.CreateDataSet("","");
                // Tier/Layer holds the labels of group rows, and the other columns are filled only
                // on leaf rows. Column headers and widths are set separately through Info at the
                // end.
                aResDs.AddColumn("Tier/Layer",AlfaValueType.String,false);        
                aResDs.AddColumn("Component",AlfaValueType.String,false);
                aResDs.AddColumn("Standard",AlfaValueType.Boolean,false);
                aResDs.AddColumn("Stack",AlfaValueType.String,false);
            
                aResDs.AddColumn("ObjectState",AlfaValueType.String,false);            

                // With IsTree set, rows attached through AddRow are shown nested under their
                // parent row.
                aResDs.IsTree = true;

                // *************  tiers
                for(int i = 0;i < aPlatformTiersDs.Count;i++)
                {
                    // Tier row keyed by the tier reference and expanded by default. Its only value
                    // is the tier name.
                    AlfaDataSetRow aTierRow = aResDs.AddEmptyRow(aPlatformTiersDs[i].Reference);
                    aTierRow.IsExpanded = true;
                    aResDs.SetValue(aResDs.Count - 1,"Tier/Layer", aPlatformTiersDs.GetString(i,"Name"));

                    // ************** layers
                    for(int k = 0;k < aPlatformLayersDs.Count;k++)
                    {
                        // A layer row is created for every layer under every tier. For example, 3
                        // tiers and 4 layers give 12 layer rows, even when a layer holds no
                        // component.
                        AlfaDataSetRow aLayerRow = aResDs.AddEmptyRow(aPlatformLayersDs[k].Reference);
                        aResDs.SetValue(aResDs.Count - 1,"Tier/Layer", aPlatformLayersDs.GetString(k,"Name"));

                        aTierRow.AddRow(aLayerRow);
                    
                        // Every component element is tested against every tier/layer pair. The
                        // scan runs tiers × layers × elements times, for example 3 × 4 × 10 = 120
                        // lookups for 10 elements, and an element is emitted only where both
                        // references match.
                        for(int j = 0;j < aComponentStackDs.Count;j++)
                        {
                            AlfaReference aComponentRef = aComponentStackDs.GetReference(j,"Component");
                            AlfaReference aComponentStackRef = aComponentStackDs.GetReference(j,"ComponentStack");
                            bool bIsExcluded = aComponentStackDs.GetBool(j,"IsExcluded");
                        
                            // An element whose component is not among the owner's platform
                            // elements gets -1 and is left out of the tree entirely.
                            int aItemIndex = aPlatformElementsDs.Rows.IndexOf(aComponentRef);
                            if(aItemIndex != -1)
                            {
                                AlfaReference aTierRef = aPlatformElementsDs.GetReference(aItemIndex,"Tier");
                                AlfaReference aLayerRef = aPlatformElementsDs.GetReference(aItemIndex,"Layer");
                                // An element appears only where both its Tier and its Layer equal
                                // the current pair. An element with either reference unset matches
                                // no pair and is not shown.
                                if(aPlatformTiersDs[i].Reference.Equals(aTierRef) && aPlatformLayersDs[k].Reference.Equals(aLayerRef))
                                {     
                                    // The row is keyed by the stack element's own reference, not
                                    // by the component's.
                                    AlfaDataSetRow aComponentRow = aResDs.AddEmptyRow(aComponentStackDs[j].Reference);
                                    // The name and version are joined with " v.", so Name Db and
                                    // Version 12 would read "Db v.12". Stack names further down
                                    // use " #" instead.
                                    aResDs.SetValue(aResDs.Count - 1,"Component", aPlatformElementsDs.GetCombinedString(aItemIndex,"Name,Version"," v.",true));                                    
                                    aTierRow.AddRow(aComponentRow);   
                                    if(bIsExcluded)
                                    {
                                        // Excluded elements stay in the tree but are drawn in dark
                                        // gray.
                                        aComponentRow.RowInfo = new AlfaDataSetRowInfo(Color.DarkGray);
                                    }

                                    bool bIsStandard = aPlatformElementsDs.GetBool(aItemIndex,"Standard");
                                    aResDs.SetValue(aResDs.Count - 1,"Standard", bIsStandard);
                                    
                                    AlfaReference aPlatformElementRef = aPlatformElementsDs.GetReference(aItemIndex,"Component");
                                    
                                    // Stack cell: if the element names a component stack, that
                                    // stack's name is shown. Otherwise the stacks of the platform
                                    // element's Component are counted. One gives a singular
                                    // message, several give a formatted count, and zero leaves the
                                    // cell empty.
                                    if(aComponentStackRef.IsEmpty == false)
                                    {
                                        aItemIndex = aStackElementsDs.Rows.IndexOf(aComponentStackRef);
                                        if(aItemIndex != -1)
                                        {                                                
                                            aResDs.SetValue(aResDs.Count - 1,"Stack", aStackElementsDs.GetCombinedString(aItemIndex,"Name,Version"," #",true));
                                            // A white cell background overrides the column's
                                            // WhiteSmoke default set at the end, so only Stack
                                            // cells that carry a value are highlighted.
                                            aResDs.CreateCellInfo(aResDs.Count - 1,aResDs.Columns.IndexOf("Stack"),true).BgColor = Color.White;
                                        }
                                    }
                                    else
                                    {
                                        if(aPlatformElementRef.IsEmpty == false)
                                        {
                                            AlfaDataSet aSubStacksDs = StackManager.GetObjectStacksDataSet(Cntx,aPlatformElementRef);
                                            if(aSubStacksDs.Count > 0)
                                            {
                                                aResDs.CreateCellInfo(aResDs.Count - 1,aResDs.Columns.IndexOf("Stack"),true).BgColor = Color.White;
                                                // The singular and plural texts are translated
                                                // separately. For a count of 3, the plural pattern
                                                // receives 3 as its {0}.
                                                if(aSubStacksDs.Count == 1)
                                                    aResDs.SetValue(aResDs.Count - 1,"Stack", SolTr.Translate("1 stack is available."));
                                                else
                                                    aResDs.SetValue(aResDs.Count - 1,"Stack", String.Format(SolTr.Translate("{0} stacks are available."),aSubStacksDs.Count));
                                            }
                                        }
                                    }
                                
                                    // ObjectState is copied raw here and translated for the whole
                                    // column in a single pass after all rows exist.
                                    aResDs.SetValue(aResDs.Count - 1,"ObjectState",aComponentStackDs.GetString(j,"ObjectState",false));                                
                                }
                            }
                        }
                    }

                }



                // ************ standard platforms
                if(aPlatformStackDs.Count > 0)
                {
                    // An empty row with no reference and no values separates the tier tree from
                    // this group.
                    aResDs.AddEmptyRow();
                
                    // The group header has no reference. Its platform-element children are
                    // attached to it with AddRow.
                    AlfaDataSetRow aPlatformRow = aResDs.AddEmptyRow();
                    aPlatformRow.IsExpanded = true;
                    aResDs.SetValue(aResDs.Count - 1,"Tier/Layer",SolTr.Translate("Standard Platforms"));

                    for(int j = 0;j < aPlatformStackDs.Count;j++)
                    {
                        AlfaReference aComponentRef = aPlatformStackDs.GetReference(j,"Component");
                        AlfaReference aComponentStackRef = aPlatformStackDs.GetReference(j,"ComponentStack");
                        bool bIsExcluded = aPlatformStackDs.GetBool(j,"IsExcluded");

                        // Platform stack rows are resolved through the global components set. Rows
                        // whose component is not found produce no output.
                        int aItemIndex = aGlobalComponentsDs.Rows.IndexOf(aComponentRef);
                        if(aItemIndex != -1)
                        {
                            AlfaDataSetRow aComponentRow = aResDs.AddEmptyRow(aPlatformStackDs[j].Reference);
                            aResDs.SetValue(aResDs.Count - 1,"Component", aGlobalComponentsDs.GetCombinedString(aItemIndex,"Name,Version"," v.",true));
                            // Every row in this section is marked Standard, whatever the
                            // component's own data says.
                            aResDs.SetValue(aResDs.Count - 1,"Standard", true);
                            aPlatformRow.AddRow(aComponentRow);                                                
                            if(bIsExcluded)
                            {
                                aComponentRow.RowInfo = new AlfaDataSetRowInfo(Color.DarkGray);
                            }

                            if(aComponentStackRef.IsEmpty == false)
                            {
                                aItemIndex = aStackElementsDs.Rows.IndexOf(aComponentStackRef);
                                if(aItemIndex != -1)
                                {                                                
                                    aResDs.SetValue(aResDs.Count - 1,"Stack", aStackElementsDs.GetCombinedString(aItemIndex,"Name,Version"," #",true));
                                    aResDs.CreateCellInfo(aResDs.Count - 1,aResDs.Columns.IndexOf("Stack"),true).BgColor = Color.White;
                                }
                            }
                            else
                            {
                                // Unlike the tier tree, the sub-stacks are counted for the stack
                                // row's own Component, and no empty-reference check is made before
                                // the call.
                                AlfaDataSet aSubStacksDs = StackManager.GetObjectStacksDataSet(Cntx,aComponentRef);
                                if(aSubStacksDs.Count > 0)
                                {
                                    aResDs.CreateCellInfo(aResDs.Count - 1,aResDs.Columns.IndexOf("Stack"),true).BgColor = Color.White;
                                    if(aSubStacksDs.Count == 1)
                                        aResDs.SetValue(aResDs.Count - 1,"Stack", SolTr.Translate("1 stack is available."));
                                    else
                                        aResDs.SetValue(aResDs.Count - 1,"Stack", String.Format(SolTr.Translate("{0} stacks are available."),aSubStacksDs.Count));
                                }
                            }
                        
                            aResDs.SetValue(aResDs.Count - 1,"ObjectState",aPlatformStackDs.GetString(j,"ObjectState",false));                                                        
                        }
                    }
                }

                // ************* configuration items 
                if(aStackItemDs.Count > 0)
                {
                    // Unlike the other two sections, every stack item produces a row here, whether
                    // or not its component is found.
                    AlfaDataSetRow aConfigurationItemRow = aResDs.AddEmptyRow();
                    aConfigurationItemRow.IsExpanded = true;
                    aResDs.SetValue(aResDs.Count - 1,"Tier/Layer",SolTr.Translate("Configuration Items"));

                    for(int j = 0;j < aStackItemDs.Count;j++)
                    {
                        AlfaReference aComponentRef = aStackItemDs.GetReference(j,"Component");
                        AlfaReference aComponentStackRef = aStackItemDs.GetReference(j,"ComponentStack");

                        bool bIsExcluded = aStackItemDs.GetBool(j,"IsExcluded");
                        AlfaDataSetRow aCIRow = aResDs.AddEmptyRow(aStackItemDs[j].Reference);
                        aConfigurationItemRow.AddRow(aCIRow);

                        if(bIsExcluded)
                        {
                            aCIRow.RowInfo = new AlfaDataSetRowInfo(Color.DarkGray);
                        }                        

                        // The item's own Name is the default label. If the linked component is
                        // found, the label is replaced with the component's name and version and
                        // Standard is set true. Otherwise Standard stays unset.
                        aResDs.SetValue(aResDs.Count - 1,"Component", aStackItemDs.GetString(j,"Name"));
                        if(aComponentRef.IsEmpty == false)
                        {
                            int aItemIndex = aConfigurationItemsDs.Rows.IndexOf(aComponentRef);
                            if(aItemIndex != -1)
                            {
                                aResDs.SetValue(aResDs.Count - 1,"Standard",true);
                                aResDs.SetValue(aResDs.Count - 1,"Component", aConfigurationItemsDs.GetCombinedString(aItemIndex,"Name,Version"," v.",true));
                            }
                        }

                        if(aComponentStackRef.IsEmpty == false)
                        {
                            int aItemIndex = aStackElementsDs.Rows.IndexOf(aComponentStackRef);
                            if(aItemIndex != -1)
                            {                                                
                                aResDs.SetValue(aResDs.Count - 1,"Stack", aStackElementsDs.GetCombinedString(aItemIndex,"Name,Version"," #",true));
                                aResDs.CreateCellInfo(aResDs.Count - 1,aResDs.Columns.IndexOf("Stack"),true).BgColor = Color.White;
                            }
                        }
                        else
                        {
                            // Sub-stacks are counted only when the item has a linked component. An
                            // item with neither a stack nor a component leaves the Stack cell
                            // empty.
                            if(aComponentRef.IsEmpty == false)
                            {
                                AlfaDataSet aSubStacksDs = StackManager.GetObjectStacksDataSet(Cntx,aComponentRef);
                                if(aSubStacksDs.Count > 0)
                                {
                                    aResDs.CreateCellInfo(aResDs.Count - 1,aResDs.Columns.IndexOf("Stack"),true).BgColor = Color.White;
                                    if(aSubStacksDs.Count == 1)
                                        aResDs.SetValue(aResDs.Count - 1,"Stack", SolTr.Translate("1 stack is available."));
                                    else
                                        aResDs.SetValue(aResDs.Count - 1,"Stack", String.Format(SolTr.Translate("{0} stacks are available."),aSubStacksDs.Count));
                                }
                            }
                        }
                        
                        aResDs.SetValue(aResDs.Count - 1,"ObjectState",aStackItemDs.GetString(j,"ObjectState",false));                                                
                    }
                }
                // Runs once over the finished ObjectState column, after every section has written
                // its values.
                aResDs.TranslateMMStrings("ObjectState");

                // A fresh Info object carries the column captions, widths and colors. Row numbers
                // are hidden.
                aResDs.Info = new AlfaDataSetInfo();            

                aResDs.Info.ShowRowNumbers = false;            
                aResDs.Info.CreateColInfo(SolTr.Translate("Platform Tier/Platform Layer"),aResDs.Columns.IndexOf("Tier/Layer"),22);
                aResDs.Info.CreateColInfo(SolTr.Translate("Components"),aResDs.Columns.IndexOf("Component"),30);            
                aResDs.Info.CreateColInfo(SolTr.Translate("Standard"),aResDs.Columns.IndexOf("Standard"),10);
                // WhiteSmoke is the default background of the Stack column. The white cell infos
                // set above mark the cells that have content.
                aResDs.Info.CreateColInfo(SolTr.Translate("Stack"),aResDs.Columns.IndexOf("Stack"),30).BgColor = Color.WhiteSmoke;
                aResDs.Info.CreateColInfo(SolTr.Translate("Object State"),aResDs.Columns.IndexOf("ObjectState"),10);

                // Publishing last keeps a half-built data set from reaching the view when an
                // exception occurs earlier.
                aDataSetPO.DataSet = aResDs;
            }
            catch(System.Exception E)
            {
                // The exception is stored on the presentation object and not rethrown, so the view
                // shows the error state.
                aPresObject.ErrorState.Set(E);
            }
        }
    }

    /// <summary>
    /// Presentation handler that draws a Gantt diagram. It shows the lifecycle of the stack's owner
    /// and of the stack, and under the stack row it lists its non-excluded component and platform
    /// elements.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class STK_Lifecycle : ObjectsTimeSchedule
    {
        /*#{STK_Lifecycle-begin}#*/
        /*#{STK_Lifecycle-end}#*/
        //#Add your code here
        public STK_Lifecycle() { }


        /// <summary>
        /// Order matters here. Context and button state are read before the diagram is cleared, and
        /// the default diagram is created only after the stack is known to exist. All rows are
        /// added before AdjustDiagramBeginEnd, the optional milestones and the legend. An empty
        /// stack data set returns with GanttDiagram null.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler","OnGetData")]
        public void OnGetData(AlfaPresentationObject aPresObject)
        {        
            try
            {
                AlfaPresentationGanttDiagram aGanttPresObject = (AlfaPresentationGanttDiagram)aPresObject;

                // The context's TimeStep string becomes the scale argument of the default diagram
                // created below.
                string scale = Cntx.GetStrValue(aGanttPresObject.ContextReference,"TimeStep");

                ReadGanttContext(aGanttPresObject);
                SetGanttButtonState(aGanttPresObject);
                                                                
                // Cleared so that an early return or a failure shows no diagram rather than a
                // stale one.
                aGanttPresObject.GanttDiagram = null;

                AlfaReference aStackRef = aGanttPresObject.BaseReference;

                AlfaDataSet aStackDs = Cntx.GetDataSet(aStackRef,"Owner,Name,Version,StartDate,EndDate","");                

                if(aStackDs.Count == 0)
                    return;

                // The diagram object is created only past the empty-stack check. From here on,
                // GanttDiagram.CreateRow can be used.
                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx,aGanttPresObject,"",scale,default(AlfaGanttStyle));

                // Row 0 of the stack data set supplies the Owner. The owner's dates below are read
                // from row 0 of its own data set.
                AlfaReference aStackOwnerRef = aStackDs.GetReference(0,"Owner");
                string aStackOwnerClassName = Cntx.GetClassName(aStackOwnerRef);
                
                AlfaDataSet aStackOwnerDs = Cntx.GetDataSet(aStackOwnerRef,"Name,Version,StartDate,EndDate","");                
            
                AlfaDataSet aStackComponentDs = StackManager.GetStackComponentElements(Cntx,aStackRef,true);
            
                AlfaRefArray aComponentArray = aStackComponentDs.GetColumnRefArray("Component");            
                // Each component's own Component attribute is read as well. For components marked
                // Standard, it points at the component whose dates and lifecycle are used instead.
                AlfaDataSet aComponentDs = Cntx.GetDataSet(aComponentArray,"Name,Version,Component,Standard,StartDate,EndDate","");

                aComponentArray = aComponentDs.GetColumnRefArray("Component");            
                // The components referenced by that attribute, with their dates, are used only for
                // Standard components.
                AlfaDataSet aGlobalComponentDs = Cntx.GetDataSet(aComponentArray,"Name,Version,StartDate,EndDate","");

                
                AlfaDataSet aStackPlatformDs = StackManager.GetStackPlatformElements(Cntx,aStackRef,true);
                aComponentArray = aStackPlatformDs.GetColumnRefArray("Component");
                // Components behind the stack's platform elements. They label the Standard
                // Platform rows when an element has no component stack.
                AlfaDataSet aStackPlatformComponentDs = Cntx.GetDataSet(aComponentArray,"Name,Version,StartDate,EndDate","");

                
                // ComponentStack references from both element kinds are merged here. Duplicates
                // are removed only in the lifecycle array below, and lookups use IndexOf on this
                // set.
                aComponentArray = aStackComponentDs.GetColumnRefArray("ComponentStack");
                aComponentArray.Adjoin(aStackPlatformDs.GetColumnRefArray("ComponentStack"));
                
                AlfaDataSet aComponentStackDs = Cntx.GetDataSet(aComponentArray,"Name,Version,StartDate,EndDate","");

                // Every object that can get a row is collected: stack, owner, global components,
                // components, platform components and component stacks. After RemoveDuplications,
                // a single call builds the timelines hash that each FillGanttRow call is given.
                AlfaRefArray aLifeCycleObjectsArray = new AlfaRefArray();

                aLifeCycleObjectsArray.Add(aStackDs.GetRowsReferences());
                aLifeCycleObjectsArray.Add(aStackOwnerDs.GetRowsReferences());
                aLifeCycleObjectsArray.Add(aGlobalComponentDs.GetRowsReferences());
                aLifeCycleObjectsArray.Add(aComponentDs.GetRowsReferences());
                aLifeCycleObjectsArray.Add(aStackPlatformComponentDs.GetRowsReferences());
                aLifeCycleObjectsArray.Add(aComponentStackDs.GetRowsReferences());

                
                aLifeCycleObjectsArray.RemoveDuplications();

                Hashtable aTimelinesHash = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx,aLifeCycleObjectsArray);
              
                AlfaGanttDiagramRow aMainGanttRow = null;

                //=== row for stack owner
                AlfaRefImage aObjectRef = aStackOwnerDs.GetRefImage(0,"Name,Version"," v.");
                DateTime aObjectSD = aStackOwnerDs.GetDate(0,"StartDate");
                DateTime aObjectED = aStackOwnerDs.GetDate(0,"EndDate");

                aMainGanttRow = aGanttPresObject.GanttDiagram.CreateRow(aObjectRef);
                objectColors.SetGanttRowStyle(aMainGanttRow,aObjectRef.Reference);
                // GetLifeCycleDef is called with the row object's class id before every
                // FillGanttRow call. Each row block below repeats this pair in the same order.
                GetLifeCycleDef(aObjectRef.ClassId);

                ObjectLifeCycleManagerHelper.FillGanttRow(Cntx,aMainGanttRow,aObjectRef.Reference,aObjectSD,aObjectED,aTimelinesHash,true);
   
                //=== row for stack
                aObjectRef = aStackDs.GetRefImage(0,"Name,Version"," #");
                aObjectSD = aStackDs.GetDate(0,"StartDate");
                aObjectED = aStackDs.GetDate(0,"EndDate");

                AlfaGanttDiagramRow aStackGanttRow = aGanttPresObject.GanttDiagram.CreateRow(aObjectRef);
                objectColors.SetGanttRowStyle(aStackGanttRow,aObjectRef.Reference);
                GetLifeCycleDef(aObjectRef.ClassId);

                ObjectLifeCycleManagerHelper.FillGanttRow(Cntx,aStackGanttRow,aObjectRef.Reference,aObjectSD,aObjectED,aTimelinesHash,true);

                #region component stack rows
                // Component elements flagged IsExcluded get no row. Each remaining element becomes
                // one child of the stack row, and its component stack takes precedence over its
                // component.
                for(int j = 0;j < aStackComponentDs.Count;j++)
                {
                    if(aStackComponentDs.GetBool(j,"IsExcluded"))
                        continue;

                    AlfaReference aComponentRef = aStackComponentDs.GetReference(j,"Component");
                    AlfaReference aComponentStackRef = aStackComponentDs.GetReference(j,"ComponentStack");

                    // When no row matches the element's ComponentStack, the element falls back to
                    // a component row.
                    int aComponentIndex = aComponentStackDs.Rows.IndexOf(aComponentStackRef);
                    if(aComponentIndex != -1)
                    {
                        aObjectRef = aComponentStackDs.GetRefImage(aComponentIndex,"Name,Version"," #");
                        // A translated prefix tells the row kinds apart. For example, a stack
                        // named Base with version 2 would read "Component Stack: Base #2".
                        aObjectRef.Image = SolTr.Translate("Component Stack") + ": " + aObjectRef.Image;
                        aObjectSD = aComponentStackDs.GetDate(aComponentIndex,"StartDate");
                        aObjectED = aComponentStackDs.GetDate(aComponentIndex,"EndDate");                    

                        AlfaGanttDiagramRow aRow = aStackGanttRow.CreateRow(aObjectRef);
                        objectColors.SetGanttRowStyle(aRow,aObjectRef.Reference);
                        GetLifeCycleDef(aObjectRef.ClassId);

                        ObjectLifeCycleManagerHelper.FillGanttRow(Cntx,aRow,aObjectRef.Reference,aObjectSD,aObjectED,aTimelinesHash,true);
                    }
                    else
                    {
                        aComponentIndex = aComponentDs.Rows.IndexOf(aComponentRef);
                        if(aComponentIndex != -1)
                        {                            
                            // A Standard component is shown through the component its Component
                            // attribute points at. If that component is not in the global set, the
                            // element gets no row at all.
                            if(aComponentDs.GetBool(aComponentIndex,"Standard"))
                            {
                                aComponentRef = aComponentDs.GetReference(aComponentIndex,"Component");
                                int aGLobalComponentIndex = aGlobalComponentDs.Rows.IndexOf(aComponentRef);
                                if(aGLobalComponentIndex != -1)
                                {
                                    aObjectRef = aGlobalComponentDs.GetRefImage(aGLobalComponentIndex,"Name,Version"," v.");
                                    aObjectRef.Image = SolTr.Translate("Component") + ": " + aObjectRef.Image;
                                    aObjectSD = aGlobalComponentDs.GetDate(aGLobalComponentIndex,"StartDate");
                                    aObjectED = aGlobalComponentDs.GetDate(aGLobalComponentIndex,"EndDate");
                
                                    AlfaGanttDiagramRow aRow = aStackGanttRow.CreateRow(aObjectRef);
                                    objectColors.SetGanttRowStyle(aRow,aObjectRef.Reference);
                                    GetLifeCycleDef(aObjectRef.ClassId);

                                    ObjectLifeCycleManagerHelper.FillGanttRow(Cntx,aRow,aObjectRef.Reference,aObjectSD,aObjectED,aTimelinesHash,true);
                                }

                            }
                            else
                            {
                                // A non-standard component is shown with its own name and its own
                                // dates.
                                aObjectRef = aComponentDs.GetRefImage(aComponentIndex,"Name,Version"," v.");
                                aObjectRef.Image = SolTr.Translate("Component") + ": " + aObjectRef.Image;
                                aObjectSD = aComponentDs.GetDate(aComponentIndex,"StartDate");
                                aObjectED = aComponentDs.GetDate(aComponentIndex,"EndDate");
                
                                AlfaGanttDiagramRow aRow = aStackGanttRow.CreateRow(aObjectRef);
                                objectColors.SetGanttRowStyle(aRow,aObjectRef.Reference);
                                GetLifeCycleDef(aObjectRef.ClassId);

                                ObjectLifeCycleManagerHelper.FillGanttRow(Cntx,aRow,aObjectRef.Reference,aObjectSD,aObjectED,aTimelinesHash,true);
                            }
                        }
                    }
                }
                #endregion

                #region platform stack element rows
                // Platform elements follow the same pattern. A row for the component stack is
                // labelled "Standard Platform Stack", and otherwise a row for the platform
                // component is labelled "Standard Platform". Excluded elements are skipped.
                for(int j = 0;j < aStackPlatformDs.Count;j++)
                {
                    if(aStackPlatformDs.GetBool(j,"IsExcluded"))
                        continue;

                    AlfaReference aComponentStackRef = aStackPlatformDs.GetReference(j,"ComponentStack");

                    int aComponentIndex = aComponentStackDs.Rows.IndexOf(aComponentStackRef);
                    if(aComponentIndex != -1)
                    {
                        aObjectRef = aComponentStackDs.GetRefImage(aComponentIndex,"Name,Version"," #");
                        aObjectRef.Image = SolTr.Translate("Standard Platform Stack") + ": " + aObjectRef.Image;
                        aObjectSD = aComponentStackDs.GetDate(aComponentIndex,"StartDate");
                        aObjectED = aComponentStackDs.GetDate(aComponentIndex,"EndDate");                    

                        AlfaGanttDiagramRow aRow = aStackGanttRow.CreateRow(aObjectRef);
                        objectColors.SetGanttRowStyle(aRow,aObjectRef.Reference);
                        GetLifeCycleDef(aObjectRef.ClassId);

                        ObjectLifeCycleManagerHelper.FillGanttRow(Cntx,aRow,aObjectRef.Reference,aObjectSD,aObjectED,aTimelinesHash,true);
                    }
                    else
                    {
                        // The fallback needs the element's component only here, so it is read
                        // inside the else branch.
                        AlfaReference aComponentRef = aStackPlatformDs.GetReference(j,"Component");
                        aComponentIndex = aStackPlatformComponentDs.Rows.IndexOf(aComponentRef);
                        if(aComponentIndex != -1)
                        {
                            aObjectRef = aStackPlatformComponentDs.GetRefImage(aComponentIndex,"Name,Version"," v.");
                            aObjectRef.Image = SolTr.Translate("Standard Platform") + ": " + aObjectRef.Image;
                            aObjectSD = aStackPlatformComponentDs.GetDate(aComponentIndex,"StartDate");
                            aObjectED = aStackPlatformComponentDs.GetDate(aComponentIndex,"EndDate");
                
                            AlfaGanttDiagramRow aRow = aStackGanttRow.CreateRow(aObjectRef);
                            objectColors.SetGanttRowStyle(aRow,aObjectRef.Reference);
                            GetLifeCycleDef(aObjectRef.ClassId);

                            ObjectLifeCycleManagerHelper.FillGanttRow(Cntx,aRow,aObjectRef.Reference,aObjectSD,aObjectED,aTimelinesHash,true);
                        }
                    }
                }
                #endregion
                              
                // Runs after all rows are filled, so the diagram bounds take every row into
                // account.
                AdjustDiagramBeginEnd(aGanttPresObject);

                // Enterprise milestones are added only when the inherited flag is set. The legend
                // is created in either case.
                if(bShowEnterpriseMilestones)
                    CreateEnterpriseMilestones(aGanttPresObject);

                CreateGanttLegend(aGanttPresObject);

                
            }
            catch(System.Exception E)
            {
                aPresObject.ErrorState.Set(E);
            }
        }

    }

    /// <summary>
    /// Presentation handler that fills a matrix. Column headers are platform tiers and row headers
    /// are layers. Cells hold this stack's component elements, the elements of the platform stacks
    /// it includes, and its stack items that have both a tier and a layer.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class STK_Matrix : STK_Base
    {
        /*#{STK_Matrix-begin}#*/
        /*#{STK_Matrix-end}#*/
        //#Add your code here
        public STK_Matrix() { }

        /// <summary>
        /// Index 0 of each axis holds headers, so each layer and tier index is shifted by one. With
        /// 2 tiers and 3 layers, MatrixSize is (3, 4), and an element in layer 1 and tier 0 goes to
        /// CreateItem(2, 1). Each early return leaves the matrix without items.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler","OnGetData")]
        public override void OnGetData(AlfaPresentationObject aPresObject)
        {
            try
            {
                AlfaMatrix aMatxPresObject = (AlfaMatrix)aPresObject;

                int aPlatformElementClassId = Cntx.GetClassId("PlatformElement");
                // The item definitions of four classes are read only for their background colors.
                // The colors are applied to matching cells and repeated in the legend at the end.
                AlfaPresentationItemDef aDefaultTypeDef = aMatxPresObject.GetItemDef(new AlfaReference(aPlatformElementClassId,1));

                int aLocalComponentClassId = Cntx.GetClassId("LocalComponent");
                AlfaPresentationItemDef aExcludedTypeDef = aMatxPresObject.GetItemDef(new AlfaReference(aLocalComponentClassId,1));

                int aStackElementClassId = Cntx.GetClassId("StackElement");
                AlfaPresentationItemDef aDefaultStackTypeDef = aMatxPresObject.GetItemDef(new AlfaReference(aStackElementClassId,1));

                int aStackItemClassId = Cntx.GetClassId("StackItem");
                AlfaPresentationItemDef aStackItemTypeDef = aMatxPresObject.GetItemDef(new AlfaReference(aStackItemClassId,1));

                AlfaReference aStackRef = aMatxPresObject.BaseReference;
                AlfaReference aStackOwnerRef = Cntx.GetRefValue(aStackRef,"Owner");
                string aStackOwnerClassName = Cntx.GetClassName(aStackOwnerRef);

                AlfaReference aPlatformRef = AlfaReference.Empty;                

                switch(aStackOwnerClassName)
                {
                    case "Application":
                    case "Component":
                    {
                        aPlatformRef = Cntx.GetRefValue(aStackOwnerRef,"Platform");
                        // Unlike the grid handler, an Application or Component owner without a
                        // platform ends the method here. An owner of any other class still goes on
                        // with an empty platform reference.
                        if(aPlatformRef.IsEmpty)
                            return;
                        break;
                    }
                    case "StandardPlatform":
                    {
                        aPlatformRef = aStackOwnerRef;
                        break;
                    }
                }                
                
                AlfaDataSet aStackDs = Cntx.GetDataSet(aStackRef,"Name,Version","");
                if(aStackDs.Count == 0)
                    return;
                
                AlfaReference aPlatformTemplateRef = Cntx.GetRefValue(aPlatformRef,"PlatformTemplate");

                // get layers under platform template
                AlfaRefArray aLayersArray = Cntx.GetRefArrayValue(aPlatformTemplateRef,"Layers");                
                AlfaDataSet aPlatform_LayersDs = Cntx.GetDataSet(aLayersArray,"Position,Name","Position");                

                // get tiers under platform template
                aLayersArray = Cntx.GetRefArrayValue(aPlatformTemplateRef,"Tiers");            
                AlfaDataSet aTiersDs = Cntx.GetDataSet(aLayersArray,"Position,Name","Position");                

                AlfaDataSet aStackElementsDs = StackManager.GetStackComponentElements(Cntx,aStackRef,true);
                // ComponentStack references of the stack's platform elements, meaning the stacks
                // it includes.
                AlfaRefArray aStackElementsArray = StackManager.GetStackPlatformElements(Cntx,aStackRef,true).GetColumnRefArray("ComponentStack");

                for(int i = 0;i < aStackElementsArray.Count;i++)
                {
                    AlfaDataSet aTmpDs = StackManager.GetStackComponentElements(Cntx,aStackElementsArray[i],true);
                    if(aTmpDs.Count != 0)
                    {
                        aStackElementsDs.AddDataSet(aTmpDs,false);
                    }
                }

                // get platform elements
                aStackElementsArray = aStackElementsDs.GetColumnRefArray("Component");
                // The Tier and Layer of each element's component decide its cell. Elements whose
                // component is not found are skipped.
                AlfaDataSet aPlatformElementsDs = Cntx.GetDataSet(aStackElementsArray,"Name,Version,Tier,Layer","");

                aStackElementsArray = aStackElementsDs.GetColumnRefArray("ComponentStack");
                aStackElementsArray.RemoveDuplications();

                AlfaDataSet aComponentStacksDs = Cntx.GetDataSet(aStackElementsArray,"Name,Version","");
                                
                aMatxPresObject.MatrixSize = new Size(aTiersDs.Count + 1, aPlatform_LayersDs.Count + 1);                

                // The top-left corner cell labels the whole stack, for example "Stack Base #2".
                AlfaRefImage aRefImage = new AlfaRefImage(aStackRef,"Stack " + aStackDs.GetCombinedString(0,"Name,Version"," #",true));
                AlfaMatrixItem aItem = aMatxPresObject.CreateItem(0,0,aRefImage);

                for(int i = 0;i < aPlatform_LayersDs.Count;i++)
                {
                    aItem = aMatxPresObject.CreateItem(i + 1,0,aPlatform_LayersDs.GetRefImage(i,"Name"," "));                    
                }

                for(int j = 0;j < aTiersDs.Count;j++)
                {
                    aItem = aMatxPresObject.CreateItem(0,j + 1,aTiersDs.GetRefImage(j,"Name"," "));                    
                }

                for(int j = 0;j < aStackElementsDs.Count;j++)
                {                    
                    bool bIsExcluded = aStackElementsDs.GetBool(j,"IsExcluded");

                    AlfaReference aStackRef_tmp = aStackElementsDs.GetReference(j,"Stack");

                    if(!aStackRef_tmp.Equals(aStackRef)&& bIsExcluded)
                        continue;

                     AlfaReference aComponentRef = aStackElementsDs.GetReference(j,"Component");

                    int aItemIndex = aPlatformElementsDs.Rows.IndexOf(aComponentRef);
                    if(aItemIndex != -1)
                    {
                        AlfaReference aLayerRef = aPlatformElementsDs.GetReference(aItemIndex,"Layer");
                        AlfaReference aTierRef = aPlatformElementsDs.GetReference(aItemIndex,"Tier");

                        // The header data sets give the position on each axis. An element whose
                        // layer or tier is not in the template gets -1 and no cell.
                        int aLayerRow = aPlatform_LayersDs.Rows.IndexOf(aLayerRef);
                        int aTierRow = aTiersDs.Rows.IndexOf(aTierRef);

                        if(aLayerRow != -1 && aTierRow != -1)
                        {
                            // The cell points at the stack element and shows the component's name
                            // and version. If the element has a resolvable component stack, the
                            // stack's name and version are shown instead.
                            aRefImage = new AlfaRefImage(aStackElementsDs[j].Reference,"");
                            aRefImage.Image = aPlatformElementsDs.GetCombinedString(aItemIndex,"Name,Version"," v.",true);

                            AlfaReference aComponentStackRef = aStackElementsDs.GetReference(j,"ComponentStack");
                            if(aComponentStackRef.IsEmpty == false)
                            {
                                aItemIndex = aComponentStacksDs.Rows.IndexOf(aComponentStackRef);
                                if(aItemIndex != -1)
                                {
                                    aRefImage.Image = aComponentStacksDs.GetCombinedString(aItemIndex,"Name,Version"," #",true);
                                }
                            }

                            aItem = aMatxPresObject.CreateItem(aLayerRow + 1,aTierRow + 1,aRefImage);
                            if(bIsExcluded)
                            {
                                aItem.BColor = aExcludedTypeDef.BColor;
                                aItem.FColor = Color.DarkGray;
                            }

                            if(!aStackRef_tmp.Equals(aStackRef))
                            {
                                aItem.Reference = aComponentRef;
                                aItem.BColor = aDefaultTypeDef.BColor;
                            }
                        }
                    }
                }

                // stack items
                AlfaSql aSql = new AlfaSql("StackItem","Name,Tier,Layer,IsExcluded,Component");
                // Only items of this stack with both Tier and Layer set are fetched. The base
                // reference is written into the filter text in its string form.
                aSql.Where = "(AND Tier IS NOT NULL Layer IS NOT NULL Stack CONTAINS '" + aMatxPresObject.BaseReference + "')";
                AlfaDataSet aStackItemDs = Cntx.GetDataSet(aSql);
                for(int j = 0;j < aStackItemDs.Count;j++)
                {
                      AlfaReference aLayerRef = aStackItemDs.GetReference(j,"Layer");
                      AlfaReference aTierRef = aStackItemDs.GetReference(j,"Tier");

                      int aLayerRow = aPlatform_LayersDs.Rows.IndexOf(aLayerRef);
                      int aTierRow = aTiersDs.Rows.IndexOf(aTierRef);

                      // As with elements, an item whose tier or layer is missing from the template
                      // gets no cell.
                      if(aLayerRow != -1 && aTierRow != -1)
                      {
                           aRefImage = aStackItemDs.GetRefImage(j,"Name","");
                           aItem = aMatxPresObject.CreateItem(aLayerRow + 1,aTierRow + 1,aRefImage);
                           // Excluded stack items take the StackItem background color with gray
                           // text. Non-excluded items keep the matrix's default coloring.
                           if(aStackItemDs.GetBool(j,"IsExcluded"))
                           {
                                aItem.BColor = aStackItemTypeDef.BColor;
                                aItem.FColor = Color.DarkGray;
                           }
                            
                      }
                }


                // Sorting by label runs after every cell item exists, so elements and stack items
                // within one cell are ordered together.
                aMatxPresObject.SortCellItemsByImage();

                // Four legend entries set out in four columns, one per color assigned above.
                AlfaPOLegendGroup aReferenceGroup = aMatxPresObject.CreateLegend().CreateGroup();
                aReferenceGroup.ColumnCount = 4;                
                aReferenceGroup.CreateRectangle(SolTr.Translate("Component in Stack"),aDefaultStackTypeDef.BColor);
                aReferenceGroup.CreateRectangle(SolTr.Translate("Component in Included Stack"),aDefaultTypeDef.BColor);
                aReferenceGroup.CreateRectangle(SolTr.Translate("Component Is Not Included in Stack."),aExcludedTypeDef.BColor);
                aReferenceGroup.CreateRectangle(SolTr.Translate("Configuration Item"),aStackItemTypeDef.BColor);
            }
            catch(System.Exception E)
            {
                aPresObject.ErrorState.Set(E);
            }
        }
    }

    /// <summary>
    /// Handler for the stack's sub-stack relation. Creating an instance through it also links the
    /// new object to the stack as a sub-stack.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class STK_SubStacks : ObjectRelationDataSet
    {
        /*#{STK_SubStacks-begin}#*/
        /*#{STK_SubStacks-end}#*/
        //#Add your code here
        public STK_SubStacks() { }

        /// <summary>
        /// CreateSubStack receives the base stack and the instance reference, and UpdateObjectState
        /// then runs on that same instance reference. If the first call throws, the second is
        /// skipped and the error goes to the object's ErrorState.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler","OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                StackManager.CreateSubStack(Cntx,anObject.BaseReference,anInfo.Reference);
                StackManager.UpdateObjectState(Cntx,anInfo.Reference);
            }
            catch(System.Exception E)
            {
                anObject.ErrorState.Set(E);
            }
        }
    }
}
