/*
 * Turns the workbench's class, perspective columns and a set of references into a text query
 * definition. It also builds the presentation controls and toolbar entries that show and filter
 * the query's results. GetQuery writes a fixed sequence: a header, FIND and the class, generic
 * attribute lines, a REFSTR filter, an optional Instructions block, then an XML QueryDef. That
 * QueryDef holds column elements, link lines and an optional hidden sub-level column. The chart,
 * kanban and Gantt builders each pair a control with a presentation object named from Def.Name,
 * link them through Source, and add both to _viewDef. CheckNavToDwbFilters reads filters from the
 * view's context values and deletes dataset rows that fail them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using System.Text;
using AlfaCore.DataWorkbench;
using System.Linq;

namespace PrideRen.DataWorkbench
{
    public partial class AlfaDataWorkbench
    {
        /// <summary>
        /// Builds the query text for the current view class, or for aClassName and aStereotype when
        /// a class name is passed. refs limits the result to those references, and selectedProps,
        /// when not null, limits which visible columns are emitted. Any exception is only logged at
        /// debug level, and the text built up to that point is returned, so a caller can receive a
        /// definition without its closing QueryDef tag.
        /// </summary>
        public string GetQuery(AlfaRefArray refs,
            AlfaQueryPropArray selectedProps = null,
            bool bForKanban = false,
            string aClassName = "",
            string aStereotype = "",
            string hasSublevelsSubSelect = "")
        {
            // Declared outside the try block so that the partial text can still be returned from
            // the catch path.
            StringBuilder queryDef = new StringBuilder();

            try
            {
                // Holds the class name with its optional ":stereotype" suffix, used for caption
                // and perspective lookups, while aClassName holds the bare name used in the query
                // itself.
                string fullClassName = "";

                AlfaDataWorkbench viewDef = this;
                AlfaClass theClass = viewDef.GetClass();
                if (string.IsNullOrEmpty(aClassName))
                {
                    // Def.ClassName may carry a stereotype after a colon; for example
                    // "Risk:Operational" gives aClassName "Risk" and fullClassName
                    // "Risk:Operational".
                    aClassName = Def.ClassName.Split(':')[0];
                    fullClassName = Def.ClassName;
                }
                else
                {
                    // An explicit class name replaces the view's own class, and the stereotype, if
                    // given, is appended to form the same "Class:Stereotype" shape.
                    theClass = MS.Context.FindClassByName(aClassName);
                    fullClassName = aClassName;
                    if (!string.IsNullOrEmpty(aStereotype))
                        fullClassName += ":" + aStereotype;
                }

                // The caller's sub-select text refers to the current rows through @BASES; for
                // example, with a TechName of "T1" every @BASES becomes "T1.REFSTR" before the
                // text is embedded below.
                if (!string.IsNullOrEmpty(hasSublevelsSubSelect))
                    hasSublevelsSubSelect = hasSublevelsSubSelect.Replace("@BASES", $"{theClass.TechName}.REFSTR");

                // These hold, in order, the instruction lines for the Instructions block, the link
                // lines written after the column elements, and the generic attribute lines written
                // right after the class name.
                AlfaStrArray propertiesQuery = new AlfaStrArray();
                AlfaStrArray propertyLinkQuery = new AlfaStrArray();
                AlfaStrArray genericAttributeQuery = new AlfaStrArray();
                AlfaClass baseClass = MS.Context.FindClassByName(aClassName);
                MS.Solution.GetClassSettings(baseClass.Name, false);
                // This call must come first, because its out parameters supply the lists that the
                // next two calls receive by ref and may add to.
                HandleRefPropertiesWithTypeInfoAQL(theClass, selectedProps, out propertiesQuery, out propertyLinkQuery, out genericAttributeQuery, fullClassName);
                HandleEnumTranslations(theClass, selectedProps, ref propertiesQuery, fullClassName);
                HandleGenericAttributesAQL(theClass, selectedProps, ref genericAttributeQuery, fullClassName);

                // The header, FIND keyword and bare class name open every definition, including
                // those where the later parts end up empty.
                queryDef.AppendLine("BRIRITOR_QUERY_500");
                queryDef.AppendLine("FIND");
                queryDef.AppendLine(aClassName);


                //////////////////////////////////////////
                // Generic attributes

                for (int i = 0; i < genericAttributeQuery.Count; i++)
                {
                    // Generic attribute lines sit between the class name and the WHERE clause.
                    queryDef.AppendLine(genericAttributeQuery[i]);
                }


                //////////////////////////////////////////
                // Filter refstr

                if (refs != null && refs.Count > 0)
                {
                    // When there are more references than the database accepts in one IN list and
                    // a RefsKey is set, the rows are joined against the refs table filtered by
                    // that key instead. Single quotes in the key are doubled for the SQL literal,
                    // so a key O'X becomes 'O''X'. Without a RefsKey, even a long list falls
                    // through to the IN form.
                    if (refs.Count > MS.DB.MaxNumberElementsInInExpression && !string.IsNullOrEmpty(RefsKey))
                    {
                        queryDef.AppendLine($" InnerJoin {DataWorkbenchDef.MAIN_TABLE_REFS} ON {aClassName}.REFSTR = {DataWorkbenchDef.MAIN_TABLE_REFS}.REFSTR ");
                        queryDef.AppendLine($"WHERE {DataWorkbenchDef.MAIN_TABLE_REFS}.A_KEY = '{RefsKey.Replace("'", "''")}' ");
                    }
                    else
                        queryDef.AppendLine($"WHERE {aClassName}.REFSTR IN ({ExtendedDataSetHelper.NonConvertableInExpressionVariableName}) ");
                }
                else
                {
                    // With null or empty refs a WHERE clause is still written, but its IN list
                    // holds only an empty string literal instead of any reference.
                    queryDef.AppendLine($"WHERE {aClassName}.REFSTR IN ('')");
                }

                // The Instructions block is written only when at least one property instruction
                // exists; otherwise neither marker appears.
                if (0 < propertiesQuery.Count)
                {
                    queryDef.AppendLine("Instructions");

                    for (int i = 0; i < propertiesQuery.Count; i++)
                    {
                        queryDef.AppendLine(propertiesQuery[i]);
                    }

                    queryDef.AppendLine("EndOfInstructions");
                }

                // These two markers separate the text part of the definition from the XML that
                // follows.
                queryDef.AppendLine("AUTODSINFO");
                queryDef.AppendLine("QUERY_XML");

                ///////////////////////////////////////
                // Start  <QueryDef>

                queryDef.AppendLine("<QueryDef>");

                // The perspective's visible columns for the stereotyped class drive the XML; a
                // null result is treated as an empty list, which leaves an empty QueryDef apart
                // from links and the sub-level column.
                AlfaQueryPropArray props = viewDef.GetVisibleColumnsByCurrentPerspective(fullClassName);
                foreach (AlfaQueryProperty prop in props ?? Enumerable.Empty<AlfaQueryProperty>())
                {
                    AlfaDataWorkbencConfigProperty workbenchProp = prop as AlfaDataWorkbencConfigProperty;

                    // A generic attribute column is dropped when a selection is given but holds no
                    // matching generic attribute column for this view's stereotype.
                    if (workbenchProp != null && prop.Type == AlfaDataWorkbenchConfigType.GenericAttribute.ToString() &&
                        selectedProps != null && GetFirstGenericAttributeColumn(selectedProps, workbenchProp.GenericAttributeName, viewDef.GetStereotype()) == null)
                    {
                        continue;
                    }

                    // With a selection, any column whose name is not in it is skipped; with
                    // selectedProps null, every visible column is emitted.
                    if (selectedProps != null && selectedProps.FindByName(prop.Name) == null)
                    {
                        //constraint based perspective
                        continue;
                    }

                    // A generic attribute column produces two elements: the attribute itself, and
                    // a RefStr column for the same class and alias.
                    if (prop.Type == AlfaDataWorkbenchConfigType.GenericAttribute.ToString() && workbenchProp != null)
                    {
                        string escapedShowName = EscapeTextXml(prop.Name); // Name of the new column
                        string escapedAttributeName = EscapeTextXml(workbenchProp.GenericAttributeName); // Real name of the attribute in DB (can contain ':')
                        string escapedCurrentAttributeName = EscapeTextXml(GetCurrentGenericAttributeName(workbenchProp.GenericAttributeName)); // Current name of the attribute 

                        queryDef.AppendLine($"<ShowGenericAttribute " +
                        $"GenericAttributeName=\"{escapedAttributeName}\" " +
                        $"Type=\"Property\" " +
                        $"ClassName=\"{prop.ClassName}\" " +
                        $"ClassAlias=\"{prop.ClassAlias}\" " +
                        $"Name =\"{escapedShowName}\" " +
                        $"ShowName=\"{escapedCurrentAttributeName}\" " +
                        $"/>");

                        queryDef.AppendLine($"<ShowProperty " +
                        $"ClassName=\"{prop.ClassName}\" " +
                        $"ClassAlias=\"{prop.ClassAlias}\" " +
                        $"Name =\"RefStr\" " +
                        $"ShowName=\"RefStr\" " +
                        $"/>");
                    }
                    else if (prop.Type == AlfaDataWorkbenchConfigType.Property.ToString())
                    {
                        // The model property is needed both for its caption and for its value
                        // type, which chooses the Type attribute below.
                        AlfaProperty theProp = prop.GetProperty(MS);


                        string showName = prop.Name;

                        // Check if the property has a backup name
                        string backupName = MS.Solution.GetClassPropertyCaption(fullClassName, theProp.Name,true);
                        // A caption from the solution settings for the stereotyped class takes
                        // precedence; otherwise the class's own caption is used. Either one is
                        // translated and then escaped for the XML attribute.
                        if (!string.IsNullOrEmpty(backupName)) 
                        {
                            showName = Tr.TranslateMM(backupName);
                        }
                        else 
                        {
                            showName = Tr.TranslateMM(theClass.GetPropertyCaption(prop.Name, true));
                        }

                        showName = EscapeTextXml(showName);
                        string newName = EscapeTextXml(prop.Name);

                        // Enum properties and shadow Boolean properties get a combined Type: for a
                        // column of type "Property" holding an Enum, the attribute reads
                        // "Property_DW_Enum". All other value types keep the plain column type.
                        if (theProp.Type == AlfaValueType.Enum)
                        { 
                            queryDef.AppendLine($"<ShowProperty " +
                                $"Type=\"{prop.Type}_DW_{theProp.Type}\" " +
                                $"ClassName=\"{aClassName}\" " +
                                $"Name =\"{newName}\" " +
                                $"ShowName=\"{showName}\"/>");
                        }
                        else if (theProp.Type == AlfaValueType.Boolean && theProp.IsShadow)
                        {
                            queryDef.AppendLine($"<ShowProperty " +
                                $"Type=\"{prop.Type}_DW_{theProp.Type}\" " +
                                $"ClassName=\"{aClassName}\" " +
                                $"Name =\"{newName}\" " +
                                $"ShowName=\"{showName}\"/>");
                        }
                        else
                        {
                            // Property columns use aClassName, the bare class, while generic
                            // attribute columns above use the column's own ClassName and
                            // ClassAlias.
                            queryDef.AppendLine($"<ShowProperty " +
                                $"Type=\"{prop.Type}\" " +
                                $"ClassName=\"{aClassName}\" " +
                                $"Name =\"{newName}\" " +
                                $"ShowName=\"{showName}\"/>");
                        }
                    }
                    else if (prop.Type == AlfaDataWorkbenchConfigType.Indicator.ToString())
                    {
                        // The flag is lower-cased, so True is written as "true"; a kanban query
                        // always writes "false" so that indicators come as values rather than
                        // icons.
                        string showAsIcon = prop.ShowAsIcon.ToString().ToLower();
                        if (bForKanban)
                        {
                            showAsIcon = "false";
                        }

                        string newName = EscapeTextXml(prop.Name);
                        string showName = EscapeTextXml(Tr.TranslateMM(prop.ShowName));

                        queryDef.AppendLine($"<ShowProperty Type=\"{prop.Type}\" " +
                            $"ClassName=\"{aClassName}\" Name =\"{newName}\" " +
                            $"ShowName=\"{showName}\" " +
                            $"ShowAsIcon=\"{showAsIcon}\"/>");
                    }
                    else if (prop.Type == AlfaDataWorkbenchConfigType.RoleType.ToString())
                    {
                        // The image property settings are copied into their attributes as they
                        // are, without EscapeTextXml.
                        string imageProps1 = prop.ImageProps1;
                        string imageProps2 = prop.ImageProps2;

                        string newName = EscapeTextXml(prop.Name);
                        string showName = EscapeTextXml(Tr.TranslateMM(prop.ShowName));

                        queryDef.AppendLine($"<ShowProperty Type=\"{prop.Type}\" " +
                            $"ClassName=\"{aClassName}\" Name =\"{newName}\"  " +
                            $"ShowName=\"{showName}\" " +
                            $"ImageProps1=\"{imageProps1}\" ImageProps2=\"{imageProps2}\" />");
                    }
                }

                // Link lines from the first helper call follow all column elements, inside the
                // QueryDef.
                for (int i = 0; i < propertyLinkQuery.Count; i++)
                {
                    queryDef.AppendLine(propertyLinkQuery[i]);
                }

                // When a sub-level query is given, a hidden Boolean sub-select column named
                // HierarchicalDWB_SubLevelsColName is added. Its query text already has @BASES
                // replaced, and it is inserted into QueryText as it stands.
                if (!string.IsNullOrEmpty(hasSublevelsSubSelect)) 
                {
                    string hasSublevelsSubSelectNode =
                        $"<{AlfaSqlQuery.ShowSubQuery} " +
                        $" Type=\"SubSelect\" " +

                        $" Name=\"{HierarchicalDWB_SubLevelsColName}\" " +
                        $" >" +
                        $" <{AlfaSubSelectQueryProperty.TagName} " +
                        $"  QueryText=\"{hasSublevelsSubSelect}\" " +
                        $"  ColType=\"{AlfaValueType.Boolean}\" " +
                        $"  IsVisible=\"false\" " +
                        $"  IsHierarchicalSubLevelsCol=\"true\" " +
                        $" /> " +
                        $"</{AlfaSqlQuery.ShowSubQuery}>";

                    queryDef.AppendLine(hasSublevelsSubSelectNode);
                }

                // End  </QueryDef>



                queryDef.AppendLine("</QueryDef>");
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the stack trace and exception type are
                // not.
                LogHelper.WriteDebug(LogSubjects.Server, e.Message);
            }

            return queryDef.ToString();
        }


        /// <summary>
        /// Every text written into an XML attribute value in GetQuery passes through here first.
        /// </summary>
        private static string EscapeTextXml(string aText)
        {
            return AlfaSql.ToXmlAtrrString(aText);
        }

        /// <summary>
        /// Adds a business graphics control and its presentation object to _viewDef, both named
        /// from Def.Name and the chart type. The control's Source equals the presentation object's
        /// name, which links the two. The control is returned.
        /// </summary>
        internal AlfaControlDef CreateBusinessChart(DataWorkbenchBusinessChartDef pChart) 
        {
            AlfaControlDef pFlowControl = new AlfaControlDef();

            // Shared by the control's Source and the presentation object's Name, so changing one
            // side without the other breaks the link.
            string presentationObjectName = "DataWorkbench_BusinessChart_PO_" + Def.Name + "_" + pChart.ChartType;

            pFlowControl.Name = "DataWorkbench_BusinessChart_" + Def.Name + "_" + pChart.ChartType;
            pFlowControl.Type = "Presentation";
            pFlowControl.SubType = "BusinessGraphics";
            pFlowControl.Dock = "Fill";
            pFlowControl.RefreshOnSubmit = true;
            pFlowControl.Source = presentationObjectName;
            pFlowControl.TabIndex = 1;

            // Each AlfaMethod pairs a handler name with a DataWorkbenchEvent name; the chart
            // registers four: data, navigation, actions and confirmation messages.
            AlfaMethod pMethod = new AlfaMethod("OnGetBusinessGraphic", DataWorkbenchEvent.OnGetPresentationData.ToString());
            pFlowControl.Methods.Add(pMethod);

            pMethod = new AlfaMethod("OnBeforeNavigate", DataWorkbenchEvent.OnBeforeNavigate.ToString());
            pFlowControl.Methods.Add(pMethod);

            pMethod = new AlfaMethod("OnExecuteAction", DataWorkbenchEvent.OnExecuteAction.ToString());
            pFlowControl.Methods.Add(pMethod);

            pMethod = new AlfaMethod("OnGetConformationMessage", DataWorkbenchEvent.OnGetConformationMessage.ToString());
            pFlowControl.Methods.Add(pMethod);

            // The control is added before the presentation object it refers to through Source.
            _viewDef.Controls.Add(pFlowControl);

            AlfaPresentationDef pPresentationObject = new AlfaPresentationDef();
            pPresentationObject.Name = presentationObjectName;
            pPresentationObject.HasEditButton = false;
            pPresentationObject.HasExportButton = true;
            pPresentationObject.HasNavigateButton = true;
            pPresentationObject.HasCaptionBar = true;
            pPresentationObject.HasActionButton = true;

            _viewDef.PresentationObjects.Add(pPresentationObject);

            return pFlowControl;
        }

        /// <summary>
        /// Builds an affinity-matrix control named "MatrixMap_" plus Def.Name and its presentation
        /// object, then adds both to _viewDef. The presentation object carries toolbar buttons for
        /// creating, adding, editing, deleting and detaching objects, and an item definition that
        /// only allows navigation.
        /// </summary>
        internal AlfaControlDef CreateKanban()
        {
            AlfaControlDef pFlowControl = new AlfaControlDef();

            string presentationObjectName = "MatrixMap_PO_" + Def.Name;

            pFlowControl.Name = "MatrixMap_" + Def.Name;
            pFlowControl.Type = "Presentation";
            pFlowControl.SubType = "AffinityMatrix";
            pFlowControl.Dock = "Fill";
            pFlowControl.RefreshOnSubmit = true;
            pFlowControl.Source = presentationObjectName;
            pFlowControl.TabIndex = 1;

            // Besides data, actions and navigation, the kanban registers drag handlers, for
            // checking and performing a move, and handlers for creating, adding and detaching
            // instances.
            pFlowControl.Methods.Add(new AlfaMethod("OnGetMatrixData", DataWorkbenchEvent.OnGetPresentationData.ToString()));

            pFlowControl.Methods.Add(new AlfaMethod("OnExecuteAction", DataWorkbenchEvent.OnExecuteAction.ToString()));

            //Data changes in matrix kanban
            pFlowControl.Methods.Add(new AlfaMethod("OnCanDropItemMatrix", DataWorkbenchEvent.OnCanDropItem.ToString()));
            pFlowControl.Methods.Add(new AlfaMethod("OnMoveItemMatrix", DataWorkbenchEvent.OnMoveItem.ToString()));

            pFlowControl.Methods.Add(new AlfaMethod("OnCreateInstanceMatrix", DataWorkbenchEvent.OnCreateInstance.ToString()));
            pFlowControl.Methods.Add(new AlfaMethod("OnAddInstanceMatrix", DataWorkbenchEvent.OnAddInstance.ToString()));
            pFlowControl.Methods.Add(new AlfaMethod("OnDetachInstanceMatrix", DataWorkbenchEvent.OnDetachInstance.ToString()));

            pFlowControl.Methods.Add(new AlfaMethod("OnBeforeNavigateMatrix", DataWorkbenchEvent.OnBeforeNavigate.ToString()));

            _viewDef.Controls.Add(pFlowControl);

            // The built-in edit, delete, detach, show and zoom buttons are turned off, so those
            // operations are offered only through the Buttons list that follows.
            AlfaPresentationDef pPresentationObject = new AlfaPresentationDef
            {
                Name = presentationObjectName,
                HasEditButton = false,
                HasExportButton = true,
                HasCaptionBar = true,
                HasActionButton = true,
                AssemblyName = "",
                AssemblyClass = "",
                HasDeleteButton = false,
                HasDetachButton = false,
                HasShowButton = false,
                HasNavigateButton = true,
                HasToolBar = true,
                HasZoomButton = false
            };

            // Create works on the base instance, is disabled in show mode, and opens the new
            // object for editing because EditAfterCreate is set.
            AlfaButton btCreateObject = new AlfaButton();
            pPresentationObject.Buttons.Add(btCreateObject);

            btCreateObject.Name = "&CreateObject";
            btCreateObject.Type = AlfaButtonType.Action;
            btCreateObject.ClassName = "";
            btCreateObject.Picture = "New";
            btCreateObject.Hint = "Create Object...";
            btCreateObject.Visible = true;
            btCreateObject.DisableInShowMode = true;
            btCreateObject.ApplyTo = "BaseInstance";
            btCreateObject.ViewMode = AppViewMode.Edit;
            btCreateObject.Operation = ButtonOperation.Create;
            btCreateObject.EditAfterCreate = true;

            // Add also works on the base instance, with MultiSelect on.
            AlfaButton btAddObject = new AlfaButton();
            pPresentationObject.Buttons.Add(btAddObject);

            btAddObject.Name = "&AddObject";
            btAddObject.Type = AlfaButtonType.Action;
            btAddObject.ClassName = "";
            btAddObject.Picture = "AddObject";
            btAddObject.Hint = "Add Object...";
            btAddObject.Visible = true;
            btAddObject.DisableInShowMode = true;
            btAddObject.ApplyTo = "BaseInstance";
            btAddObject.ViewMode = AppViewMode.Edit;
            btAddObject.Operation = ButtonOperation.OpAdd;
            btAddObject.MultiSelect = true;

            // Edit applies to a single selected item of category SEMOBJ, with MultiSelect off.
            AlfaButton btEditObject = new AlfaButton();
            pPresentationObject.Buttons.Add(btEditObject);

            btEditObject.Name = "&EditObject";
            btEditObject.Type = AlfaButtonType.Action;
            btEditObject.ClassName = "";
            btEditObject.Picture = "Edit";
            btEditObject.Hint = "Edit Object...";
            btEditObject.Visible = true;
            btEditObject.DisableInShowMode = true;
            btEditObject.ApplyTo = "SingleSelection";
            btEditObject.ApplyToCategory = "SEMOBJ";
            btEditObject.ViewMode = AppViewMode.Edit;
            btEditObject.Operation = ButtonOperation.Edit;
            btEditObject.MultiSelect = false;

            // Delete uses ApplyTo "SingleSelection" and category SEMOBJ, with MultiSelect set to
            // true.
            AlfaButton btDeleteObject = new AlfaButton();
            pPresentationObject.Buttons.Add(btDeleteObject);
            btDeleteObject.Name = "&DeleteObject";
            btDeleteObject.Type = AlfaButtonType.Action;
            btDeleteObject.ClassName = "";
            btDeleteObject.Picture = "Delete";
            btDeleteObject.Hint = "Delete Object...";
            btDeleteObject.Visible = true;
            btDeleteObject.DisableInShowMode = true;
            btDeleteObject.ApplyTo = "SingleSelection";
            btDeleteObject.ApplyToCategory = "SEMOBJ";
            btDeleteObject.ViewMode = AppViewMode.Edit;
            btDeleteObject.Operation = ButtonOperation.Delete;
            btDeleteObject.MultiSelect = true;

            // Detach is configured the same way as Delete, apart from its picture, hint and
            // operation.
            AlfaButton btDetachObject = new AlfaButton();
            pPresentationObject.Buttons.Add(btDetachObject);
            btDetachObject.Name = "&DetachObject";
            btDetachObject.Type = AlfaButtonType.Action;
            btDetachObject.ClassName = "";
            btDetachObject.Picture = "Detach";
            btDetachObject.Hint = "Detach Object...";
            btDetachObject.Visible = true;
            btDetachObject.DisableInShowMode = true;
            btDetachObject.ApplyTo = "SingleSelection";
            btDetachObject.ApplyToCategory = "SEMOBJ";
            btDetachObject.ViewMode = AppViewMode.Edit;
            btDetachObject.Operation = ButtonOperation.Detach;
            btDetachObject.MultiSelect = true;

            // Items of "SEMANTICCLASS" may only be navigated; delete, detach, edit and show are
            // turned off. The braces only group the assignments.
            AlfaPresentationItemDef semItemDef = new AlfaPresentationItemDef("SEMANTICCLASS");
            {
                semItemDef.CanDelete = false;
                semItemDef.CanDetach = false;
                semItemDef.CanEdit = false;
                semItemDef.CanShow = false;
                semItemDef.CanNavigate = true;
            }
            pPresentationObject.Items.Add(semItemDef);

            _viewDef.PresentationObjects.Add(pPresentationObject);
            return pFlowControl;
        }

        /// <summary>
        /// Builds a Gantt diagram control named "GantDataSet_" plus Def.Name and its presentation
        /// object, then adds both to _viewDef. It has no extra toolbar buttons and has the same
        /// navigation-only item definition as the kanban.
        /// </summary>
        internal AlfaControlDef CreateGantt()
        {
            AlfaControlDef pFlowControl = new AlfaControlDef();

            string presentationObjectName = "GantDataSet_PO_" + Def.Name;

            pFlowControl.Name = "GantDataSet_" + Def.Name;
            pFlowControl.Type = "Presentation";
            pFlowControl.SubType = "GanttDiagram";
            pFlowControl.Dock = "Fill";
            pFlowControl.RefreshOnSubmit = true;
            pFlowControl.Source = presentationObjectName;
            pFlowControl.TabIndex = 1;

            pFlowControl.Methods.Add(new AlfaMethod("OnGetGanttData", DataWorkbenchEvent.OnGetPresentationData.ToString()));
            pFlowControl.Methods.Add(new AlfaMethod("OnExecuteAction", DataWorkbenchEvent.OnExecuteAction.ToString()));
            // The Gantt settings handler is registered under the OnAfterEdit event.
            pFlowControl.Methods.Add(new AlfaMethod("OnAfterGanttSettings", DataWorkbenchEvent.OnAfterEdit.ToString()));
            pFlowControl.Methods.Add(new AlfaMethod("OnBeforeNavigate", DataWorkbenchEvent.OnBeforeNavigate.ToString()));


            _viewDef.Controls.Add(pFlowControl);

            AlfaPresentationDef pPresentationObject = new AlfaPresentationDef
            {
                Name = presentationObjectName,
                HasEditButton = false,
                HasExportButton = true,
                HasCaptionBar = true,
                HasActionButton = true,
                AssemblyName = "",
                AssemblyClass = "",
                HasDeleteButton = false,
                HasDetachButton = false,
                HasShowButton = false,
                HasNavigateButton = true,
                HasToolBar = true,
                HasZoomButton = false
            };

            AlfaPresentationItemDef semItemDef = new AlfaPresentationItemDef("SEMANTICCLASS");
            {
                semItemDef.CanDelete = false;
                semItemDef.CanDetach = false;
                semItemDef.CanEdit = false;
                semItemDef.CanShow = false;
                semItemDef.CanNavigate = true;
            }
            pPresentationObject.Items.Add(semItemDef);

            _viewDef.PresentationObjects.Add(pPresentationObject);
            return pFlowControl;
        }

        /// <summary>
        /// When a semantic handler exists it creates all operations itself, and the default content
        /// menu is not built. Otherwise the content button is rebuilt with three child entries.
        /// </summary>
        internal void CreateToolbarMenu(AlfaPresentationObject anObject)
        {
            //perspective semantic. The semantic needs to create what it needs.
            if (_semanticHandler != null)
            {
                _semanticHandler.CreateOperations(anObject);
                return;
            }

            //configure content button
            anObject.RootButton.RemoveChildButton(AlfaDataWorkbench.EventType.OnShowContentPane.ToString());

            // One counter is shared by all four calls. If anObject.Id is "P7", the ids are
            // "P7btn1" for the content button, then "P7btn2" through "P7btn4" for its children.
            int counter = 0;
            AlfaButton btnSubConfContent = CreateToolbarButton(anObject, anObject.RootButton, AlfaDataWorkbench.EventType.OnShowContentPane, Tr.Translate("Content..."), Tr.Translate("Configure Content"), ref counter);
            CreateToolbarButton(anObject, btnSubConfContent, AlfaDataWorkbench.EventType.ConfigureProperties, Tr.Translate("Add Properties..."), Tr.Translate("Add Properties to the result"), ref counter);
            CreateToolbarButton(anObject, btnSubConfContent, AlfaDataWorkbench.EventType.ConfigureIndicators, Tr.Translate("Add Indicators..."), Tr.Translate("Add Indicators to the result"), ref counter);
            CreateToolbarButton(anObject, btnSubConfContent, AlfaDataWorkbench.EventType.ConfigureRoles, Tr.Translate("Add Roles..."), Tr.Translate("Add Roles to the result"), ref counter);
        }

        /// <summary>
        /// Returns an existing menu item with the same event name and caption unchanged, without
        /// using the counter. Otherwise it places a new button and sets it up as a web service
        /// action on the base instance. bInsertAtFirstPosition takes precedence over addAtIndex,
        /// and an index of -1 appends through CreateChildButton.
        /// </summary>
        public AlfaButton CreateToolbarButton(AlfaPresentationObject anObject,
            AlfaButton aRootButton, AlfaDataWorkbench.EventType eventType, string aCaption, string aHint, ref int aCounter, bool bInsertAtFirstPosition = false, int addAtIndex = -1)
        {
            // Both Name and Caption must match, so the same event with a different caption
            // produces a second button.
            AlfaButton button = aRootButton.MenuItems.Find(i => i.Name == eventType.ToString() && i.Caption == aCaption);

            if (button != null)
            {
                return button;
            }

            if (bInsertAtFirstPosition)
            {
                button = new AlfaButton();
                aRootButton.MenuItems.Insert(0, button);
            }
            else if (addAtIndex > -1)
            {
                button = new AlfaButton();
                aRootButton.MenuItems.Insert(addAtIndex, button);
            }
            else
            {
                button = aRootButton.CreateChildButton();
            }

            button.Name = eventType.ToString();
            button.Caption = aCaption;
            button.Hint = aHint;
            // The counter is increased before use, so the first new button gets 1. Invariant
            // culture keeps the digits free of culture-specific formatting.
            button.Id = anObject.Id + "btn" + (++aCounter).ToString(System.Globalization.CultureInfo.InvariantCulture);
            button.Operation = ButtonOperation.OP_INVOKE_WEB_SERVICE;
            button.Type = AlfaButtonType.Action;
            button.DisableInShowMode = false;
            button.ApplyTo = "BaseInstance";

            return button;
        }



        /// <summary>
        /// Dictionary filter: The property name is the key, the filter text is the value
        /// </summary>
        private void CheckNavToDwbFilters(AlfaPresentationObject anObject, ref AlfaDataSet ds)
        {
            // alwaysPass is the predicate used for each filter kind that has no entries, so the
            // combined check in the removal loop can call all five predicates without testing
            // which kinds are active.
            bool alwaysPass(AlfaDataSetRow row)
            {
                return true;
            }

            var filterToReplaceTag = "<FILTER_TO_REPLACE>";

            // Stays empty unless the context carries the internal selected-refs entry, in which
            // case TryParse replaces it.
            AlfaRefArray filteredRefs = new AlfaRefArray();

            // Holds a map of <PropertyName, FilterValue>
            Dictionary<string, string> propFiltersToApply = new Dictionary<string, string>();
            // There is one map per filter kind, keyed by generic attribute, role or indicator
            // name. Add throws ArgumentException if two context keys that differ only in their
            // leading character name the same entry, and this method does not catch it.
            Dictionary<string, string> genericAttrFiltersToApply = new Dictionary<string, string>();
            Dictionary<string, string> rolesFiltersToApply = new Dictionary<string, string>();
            Dictionary<string, string> indFiltersToApply = new Dictionary<string, string>();

            // With no context values nothing is parsed and the dataset is left as it is.
            if (anObject.View.ContextValueHash.Count > 0)
            {
                foreach (DictionaryEntry kvp in anObject.View.ContextValueHash)
                {
                    // The key holds a leading character, then filter tag, filter type and property name joined by the separator
                    var propInfo = new AlfaStrArray(((string)kvp.Key).Substring(1), DWB_NavTo_Filter_Sep);

                    // Only keys that split into exactly three parts, with the first equal to
                    // DWB_NavTo_Filter, are treated as filters; all other context entries are
                    // ignored.
                    if (propInfo.Count == 3 && propInfo[0] == DWB_NavTo_Filter)
                    {
                        string filterTechType = propInfo[1];
                        string filterPropToApply = propInfo[2];

                        string filterText = "";

                        // An undefined AlfaValue still adds a filter, with empty text, while a
                        // null or empty string value is skipped altogether. In both forms the
                        // ampersand tag is turned back into "&".
                        if (kvp.Value is AlfaValue v)
                        {
                            if (v.Defined())
                            {
                                filterText = v.ToString().Replace(DataWorkbenchManager.ampToReplaceTag, "&");
                            }

                        }
                        else
                        {
                            string s = kvp.Value as string;
                            if (string.IsNullOrEmpty(s))
                            {
                                continue;
                            }
                            filterText = s.Replace(DataWorkbenchManager.ampToReplaceTag, "&");
                        }

                        if (filterTechType == AlfaDataWorkbenchConfigType.Property.ToString())
                        {
                            // The internal selected-refs name carries a space-separated reference
                            // list for matching rows by reference, not a column filter; filter
                            // types other than the four checked here are ignored.
                            if (filterPropToApply == DWB_NavTo_Filter_InternalSelectedRefs) 
                            {
                                AlfaRefArray.TryParse(filterText, out filteredRefs, " ");
                            }
                            else
                            {
                                propFiltersToApply.Add(filterPropToApply, filterText);
                            }
                        }
                        else if (filterTechType == AlfaDataWorkbenchConfigType.GenericAttribute.ToString())
                        {
                            genericAttrFiltersToApply.Add(filterPropToApply, filterText);
                        }
                        else if (filterTechType == AlfaDataWorkbenchConfigType.Indicator.ToString())
                        {
                            indFiltersToApply.Add(filterPropToApply, filterText);
                        }
                        else if (filterTechType == AlfaDataWorkbenchConfigType.RoleType.ToString())
                        {
                            rolesFiltersToApply.Add(filterPropToApply, filterText);
                        }
                    }
                }

                // The translated AUT_NO_STR text is what a cell may show in place of an empty
                // value, and it is compared in the property check below.
                var emptyFilterValueTr = Tr.Translate(AlfaUIControlTexts.AUT_NO_STR);

                // With selected refs present, a row is kept only if a reference built from its
                // RefStr is among them.
                Func<AlfaDataSetRow, bool> checkFilteredRefs = filteredRefs != null && filteredRefs.Count > 0 ? row => filteredRefs.Contains(new AlfaReference(row.RefStr)) : (Func<AlfaDataSetRow, bool>)alwaysPass;
                var dsColumns = ds; // ds is a ref parameter, which the lambda below cannot read
                Func<AlfaDataSetRow, bool> checkPropFiltersToApply = propFiltersToApply.Count > 0 ? row => propFiltersToApply.All(kvp =>
                {
                    // The cell is found by the filter's property name. A null cell gives a null
                    // propValue, which never equals the filter text, because that text is never
                    // null here.
                    var propValue = row[dsColumns.GetColIndex(kvp.Key)]?.ToString();

                    // A cell showing the translated AUT_NO_STR text counts as empty when the
                    // filter asks for an empty value; for example, a filter of "" matches such a
                    // cell.
                    if (propValue == emptyFilterValueTr && kvp.Value == string.Empty)
                    {
                        propValue = string.Empty;
                    }

                    // The comparison is exact and case-sensitive, and All requires every property
                    // filter to match.
                    return propValue == kvp.Value;
                }) : (Func<AlfaDataSetRow, bool>)alwaysPass;

                var rows = ds.Rows;
                // Role filters are handed to filterByRoleTypes in groups of ten, and the
                // references it returns are concatenated; 23 role filters mean three calls, for
                // 10, 10 and 3 entries. ToArray runs these lookups once, so the per-row checks
                // below do not repeat them.
                var rolesFilterRefs = rolesFiltersToApply.Chunk(10).SelectMany(chunk =>
                    filterByRoleTypes(rows, chunk)).ToArray();

                // Generic attribute filters go to filterByGenericAttrs in the same groups of ten,
                // with the results collected once.
                var gaFilterRefs = genericAttrFiltersToApply.Chunk(10).SelectMany(chunk =>
                    filterByGenericAttrs(rows, chunk)).ToArray();

                // Indicator filters go to filterByIndicators in the same groups of ten.
                var indFilterRefs = indFiltersToApply.Chunk(10).SelectMany(chunk =>
                    filterByIndicators(rows, chunk)).ToArray();

                // Each of these checks is active only when its map has entries, and it keeps a row
                // whose RefStr reference appears in the collected results.
                Func<AlfaDataSetRow, bool> checkRoleFiltersToApply = rolesFiltersToApply.Count > 0 ? row => rolesFilterRefs.Contains(new AlfaReference(row.RefStr)) : (Func<AlfaDataSetRow, bool>)alwaysPass;
                Func<AlfaDataSetRow, bool> checkGenericAttrFiltersToApply = genericAttrFiltersToApply.Count > 0 ? row => gaFilterRefs.Contains(new AlfaReference(row.RefStr)) : (Func<AlfaDataSetRow, bool>)alwaysPass;
                Func<AlfaDataSetRow, bool> checkIndFiltersToApply = indFiltersToApply.Count > 0 ? row => indFilterRefs.Contains(new AlfaReference(row.RefStr)) : (Func<AlfaDataSetRow, bool>)alwaysPass;

                // The loop runs only when at least one kind of filter is active.
                if ((filteredRefs != null && filteredRefs.Count > 0) || rolesFiltersToApply.Count > 0 || genericAttrFiltersToApply.Count > 0 || indFiltersToApply.Count > 0 || propFiltersToApply.Count > 0)
                {
                    // Remove them if they don't comply at least one filter.
                    for (int i = ds.Count - 1; i >= 0; i--)
                    {
                        // Walking from the last index down means RemoveAt(i) only shifts rows
                        // already checked. With five rows, removing index 3 moves the old index 4
                        // to 3, which has already been visited.
                        AlfaDataSetRow row = rows[i];

                        // A row stays only if it passes all five checks, which are evaluated in
                        // order and stop at the first failure; the empty branch is the kept case.
                        if (checkFilteredRefs(row) && checkPropFiltersToApply(row) && checkRoleFiltersToApply(row) && checkGenericAttrFiltersToApply(row) && checkIndFiltersToApply(row))
                        {

                        }
                        else
                        {
                            // Failing any single check is enough to remove the row.
                            rows.RemoveAt(i);
                        }
                    }
                }
            }
        }


    }


}
