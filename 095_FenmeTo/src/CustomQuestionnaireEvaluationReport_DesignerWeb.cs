/*
 * Editor handler for a questionnaire evaluation report in the web report designer. On entering the
 * view, it first builds the list of class properties that items may show. It then reads the report
 * definition from the XML of the view's first Presentation/DataSet control and gives an empty
 * report one default item. The explorer tree mirrors the report: a root node for the report, with
 * item nodes nested under it recursively. Selecting a node binds a descriptor to the property
 * grid. Paste, delete and add commands edit the report and its nodes together, and on an accepted
 * exit the report is serialized back into the same control's XmlDef.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;
using System;
using System.Xml;

namespace FenmeTo
{
    /// <summary>
    /// Обработчик редактора
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class CustomQuestionnaireEvaluationReport_DesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// The definition being edited. It is null when the view has no DataSet control, and then
        /// nothing is saved on exit. PasteInReport can replace it with a new object.
        /// </summary>
        private QuestionnaireEvaluationReportDef report;
        /// <summary>
        /// Свойства Person, которые выводятся на дашборде "Заключение" 
        /// </summary>
        private AlfaStrArray showPropsList = new AlfaStrArray();

        public CustomQuestionnaireEvaluationReport_DesignerWeb()
        {
        }

        /// <summary>
        /// Обработчик входа в редактор
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(PrideRen.IAlfaView aView)
        {
            try
            {
                // InitBase comes first because the steps below read alfaReport and ms.
                InitBase(aView);
                // The list is rebuilt on every entry; CreateShowPropertiesList clears it first, so
                // repeated entries do not add duplicates.
                CreateShowPropertiesList();
                // A report without a view gets a custom one built from ms, so the control search
                // below always has a view to scan.
                AlfaViewDef viewDef = alfaReport.ViewDef ?? alfaReport.CreateCustomReportView(ms);
                AlfaControlDefArray arrControls = viewDef.GetAllControls();
                // Only the first control with Type "Presentation" and SubType "DataSet" is used;
                // the break ignores any later match. If none matches, controlDef is not assigned
                // here.
                for (int i = 0; i < arrControls.Count; i++)
                {
                    AlfaControlDef aDef = arrControls[i];
                    if (aDef.Type.Equals("Presentation") && aDef.SubType.Equals("DataSet"))
                    {
                        controlDef = aDef;
                        break;
                    }
                }
                if (controlDef != null)
                {
                    report = new QuestionnaireEvaluationReportDef();
                    // The report's content comes from that control's XmlDef; OnExitView writes to
                    // the same control.
                    report.ReadXml(controlDef.XmlDef);
                    // Имя отчёта переносим в report.Name (т.к. это свойство нужно для ЕГФ)
                    report.Name = alfaReport.Name;
                }
                // Runs after the read so that a loaded report with no items gets a default one; it
                // does nothing when report is null.
                InitializeTree();
            }
            catch (Exception e)
            {
                // Any failure is put into the view's error state instead of being rethrown, so a
                // failure partway can leave report unset.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Обработчик выхода из редактора
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(PrideRen.IAlfaView aView, bool bRes)
        {
            // A false bRes means the editor closed without accepting, so the control's XML is left
            // as it was.
            if (!bRes)
            {
                return;
            }
            try
            {
                if (controlDef != null && report != null)
                {
                    // The whole report is serialized into the control, then SetChanges hands the
                    // modified alfaReport to the designer; the order matters because the XML must
                    // be in place before the changes are passed on.
                    controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
                    reportDesigner.SetChanges(alfaReport);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Обработка вызова контекстного меню дерева файлов элемента
        /// </summary>
        /// <param name="aNode">Узел, для которого вызывается контекстное меню</param>
        [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
        public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
            // The base menu is built first, and the copy and paste items are added after it.
            base.OnGetExplorerMenu(anObject, aNode, aMenu);
            WebDesignerMenuItem mi = null;

            mi = aMenu.CreateCopyItem();
            CeCopy(mi);

            mi = aMenu.CreatePasteItem();
            CePaste(mi);

        }


        /// <summary>
        /// Создание списка свойств Person, выводимых в отчёт
        /// </summary>
        private void CreateShowPropertiesList()
        {
            // Cleared so that each entry starts from an empty list.
            this.showPropsList.Clear();
            // Сформируем список свойств Person, выводимых на дашборд "Заключение"
            AlfaStrArray tmpArray = new AlfaStrArray();
            // The set of class names is fixed. Sorting it makes the result group entries by class
            // in alphabetical order, e.g. every "Answer.X" entry comes before any "Person.Y"
            // entry.
            tmpArray.Add("Person");
            tmpArray.Add("Question");
            tmpArray.Add("QuestionSet");
            tmpArray.Add("QuestionSetCategory");
            tmpArray.Add("Answer");
            tmpArray.Add("AnswerSet");
            tmpArray.Add("AnswerSetCategory");
            tmpArray.Add("Questionary");
            tmpArray.Add("QuestionaryIndicator");
            tmpArray.Add("QuestionnaireEvaluation");
            tmpArray.Sort();
            for (int i = 0; i < tmpArray.Count; i++)
            {
                // A class name that ms does not know is skipped without error.
                AlfaClass aClass = ms.FindClassByName(tmpArray[i]);
                if (aClass != null)
                {
                    AlfaPropertyArray aProperties = aClass.Properties;
                    // By default, the allowed names are the class's comma-separated
                    // PropertiesNames string.
                    string strAllowedProperties = aClass.PropertiesNames;
                    if (aClass.Name == "Person")
                    {
                        // For Person only, the PreviewProperties of the solution's class settings
                        // replace that default, but only when those settings exist.
                        AlfaClassSettings classSettings = ms.Solution.GetClassSettings(aClass.Name, false);
                        if (classSettings != null)
                        {
                            /// для класса "Person" свойства для вывода берутся из информационного ресурса "Настройка решения по типам объектов"
                            strAllowedProperties = classSettings.PreviewProperties;
                        }
                    }
                    // The list is split once into whole names, so a name that is only part of a
                    // longer one does not match.
                    AlfaStrArray allowedProperties = new AlfaStrArray(strAllowedProperties, ',');
                    // Trimming removes the spaces around each name, so a list written as "A, B"
                    // still matches a property named "B".
                    allowedProperties.Trim();
                    // Entries follow the class's property order, not the order of the allowed
                    // list.
                    for (int itemIndex = 0; itemIndex < aProperties.Count; itemIndex++)
                    {
                        AlfaProperty aProperty = aProperties[itemIndex];
                        // Отброшенные свойства не попадают в список
                        if (allowedProperties.Contains(aProperty.Name))
                        {
                            // Отсееваем свойства классов (кроме отдельных типов)
                            if ((aProperty.Type == AlfaValueType.Boolean)
                                || (aProperty.Type == AlfaValueType.Date)
                                || (aProperty.Type == AlfaValueType.DateTime)
                                || (aProperty.Type == AlfaValueType.Real)
                                || (aProperty.Type == AlfaValueType.Enum)
                                || (aProperty.Type == AlfaValueType.Real)
                                || (aProperty.Type == AlfaValueType.Integer)
                                || (aProperty.Type == AlfaValueType.Text)
                                || (aProperty.Type == AlfaValueType.Memo)
                                || (aProperty.Type == AlfaValueType.Bindata)
                                || (aProperty.Type == AlfaValueType.Text)
                            )
                            {
                                // Entries take the form "Class.Property"; a property of any type
                                // not listed above is left out even when it is allowed.
                                this.showPropsList.Add(aClass.Name + "." + aProperty.Name);
                            }
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Обновить дерево на основе ReportDef
        /// </summary>
        protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
        {
            try
            {
                // The tree is stored here because SetPropertyGridObject, OnNodeChanged and the
                // commands read dTree later.
                dTree = aTree;
                errors.Clear();
                (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();

                // A single unnamed child of the explorer root stands for the report; its text is
                // set later by SetNodeProperties.
                reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
                reportRoot.Tag = report;
                // aSelObj is passed down so that the item node whose object is that same instance
                // gets selected.
                BuildReportNode(reportRoot, report, aSelObj);
                reportRoot.IsExpanded = true;
                SelectNode(reportRoot);

            }
            catch (Exception e)
            {
                // Errors are collected into errors rather than thrown out of the rescan.
                errors.Add(e.Message);
            }

        }

        /// <summary>
        /// Sets tag, text, picture and menu from the object's type; an object of any other type
        /// leaves the node unchanged.
        /// </summary>
        private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
        {
            if (aSemObj is QuestionnaireEvaluationReportDef)
            {
                QuestionnaireEvaluationReportDef gr = (QuestionnaireEvaluationReportDef)aSemObj;
                aNode.Tag = gr;
                aNode.Text = gr.Name;
                aNode.Picture = "RDReport";
                aNode.HasMenu = true;
            }
            if (aSemObj is QuestionnaireEvaluationReportItem)
            {
                QuestionnaireEvaluationReportItem x = (QuestionnaireEvaluationReportItem)aSemObj;
                aNode.Tag = x;
                aNode.Text = x.Name;
                aNode.Picture = "RDItem";
                aNode.HasMenu = true;
            }
        }


        /// <summary>
        /// Построить/заново построить поддерево
        /// </summary>
        private void BuildReportNode(AlfaExplNode aNode, QuestionnaireEvaluationReportDef anObj, object aSelObj)
        {
            // Old children are removed before the rebuild, and each item adds its own subtree
            // through CreateItemNode and BuildItemNode, so items can nest to any depth.
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);

            for (int i = 0; i < anObj.Items.Count; i++)
            {
                QuestionnaireEvaluationReportItem item = (QuestionnaireEvaluationReportItem)anObj.Items[i];
                CreateItemNode(aNode, item, aSelObj);
            }
        }

        private void CreateItemNode(AlfaExplNode aParentNode, QuestionnaireEvaluationReportItem anObj, object aSelObj)
        {
            AlfaExplNode nd = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            // Reference comparison: only the very instance passed as aSelObj is selected.
            if (anObj == aSelObj)
            {
                SelectNode(nd);
            }
            BuildItemNode(nd, anObj, aSelObj);
        }

        private void BuildItemNode(AlfaExplNode aNode, QuestionnaireEvaluationReportItem anObj, object aSelObj)
        {
            // Children are cleared here so that rebuilding an existing item node, as PasteInItem
            // does, does not keep the old children.
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);
            for (int i = 0; i < anObj.Items.Count; i++)
            {
                QuestionnaireEvaluationReportItem item = (QuestionnaireEvaluationReportItem)anObj.Items[i];
                CreateItemNode(aNode, item, aSelObj);
            }
        }

        /// <summary>
        /// Определить элемент отчёта для аНода
        /// </summary>
        /// <param name="aNode"></param>
        /// <returns></returns>
        private QuestionnaireEvaluationReportDef GetCurrentReport(AlfaExplNode aNode)
        {
            // Uses GetCurrentTypeNode with the report type to find the report node for aNode;
            // returns null if no such node is found.
            AlfaExplNode n = GetCurrentTypeNode(aNode, typeof(QuestionnaireEvaluationReportDef));
            if (n != null)
            {
                return (QuestionnaireEvaluationReportDef)n.Tag;
            }
            return null;
        }

        /// <summary>
        /// Определить объект по аНоду и вернуть его массив
        /// </summary>
        /// <param name="aNode"></param>
        /// <returns></returns>
        private NameableObjectArray GetObjectItemsArray(AlfaExplNode aNode)
        {
            // Returns the child list of a report or an item. For any other tag it returns a new
            // empty array, which callers can loop over without a null check; changes made to it
            // are not kept.
            object o = aNode.Tag;
            if (o is QuestionnaireEvaluationReportDef)
            {
                return ((QuestionnaireEvaluationReportDef)o).Items;
            }
            else if (o is QuestionnaireEvaluationReportItem)
            {
                return ((QuestionnaireEvaluationReportItem)o).Items;
            }
            return new NameableObjectArray();
        }

        /// <summary>
        /// Связаться с редактором свойств
        /// </summary>
        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            // Without a grid or a node there is nothing to bind.
            if (dTree.Grid == null)
            {
                return;
            }
            if (aNode == null)
            {
                return;
            }
            // Cleared first so that the previous descriptor is not left shown when a tag matches
            // neither branch.
            dTree.Grid.SelectedObject = null;
            IAlfaPropertyGrid pg = dTree.Grid;

            AlfaObjDescriptor mObj = null;
            if (aNode.Tag is QuestionnaireEvaluationReportDef)
            {
                QuestionnaireEvaluationReportDef gr = (QuestionnaireEvaluationReportDef)aNode.Tag;
                // The report descriptor gets no property list; only the item descriptor below
                // receives showPropsList.
                mObj = new QuestionnaireEvaluationReportDescriptor(pg, gr);
                dTree.Grid.SelectedObject = mObj;
                // Both member and method changes go to OnNodeChanged, so the tree can follow
                // renames.
                mObj.OnMemberChangeEvent += OnNodeChanged;
                mObj.OnMethodChangeEvent += OnNodeChanged;
                return;
            }

            if (aNode.Tag is QuestionnaireEvaluationReportItem)
            {
                QuestionnaireEvaluationReportItem it = (QuestionnaireEvaluationReportItem)aNode.Tag;
                // Items get showPropsList, the "Class.Property" names built on entry.
                mObj = new QuestionnaireEvaluationReportItemDescriptor(pg, it, showPropsList);
                dTree.Grid.SelectedObject = mObj;
                mObj.OnMemberChangeEvent += OnNodeChanged;
                mObj.OnMethodChangeEvent += OnNodeChanged;
                return;
            }
        }

        /// <summary>
        /// Событие на изменение свойств в редакторе по- умолчанию
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            // Works on the selected node rather than the sender; the grid always shows the
            // selected node's object.
            AlfaExplNode aNode = dTree.SelectedNode;
            if (aNode == null)
            {
                return;
            }
            object o = aNode.Tag;
            if (o is IIxviDexInfo)
            {
                ((IIxviDexInfo)o).TechInfo.ChangeTechInfo();
            }
            GetCurrentReport(aNode);
            // Only a change to Name or ClassName refreshes the node's text and picture.
            if (e.Property.Name.Equals("Name") || e.Property.Name.Equals("ClassName"))
            {
                SetNodeProperties(aNode, aNode.Tag);
            }
        }

        private void ClearChildNodes(AlfaExplNode aNode)
        {
            if (aNode.HasSubNodes)
            {
                aNode.Nodes.Clear();
            }
        }

        /// <summary>
        /// узнаём формат данных в буфере и вставляем по- разному
        /// </summary>
        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            /// Возможно, что вставлен не объект отчета, а текст пунктов отчета. Тогда разбираем его
            /// если текст вставлен в узел дерева с отчетом - то просто перебираем текст и добавляем в Items 
            /// пункты из текста. Узел перестраиваем
            ///
            /// если текст вставлен в узел дерева с пунктом - то перебираем текст, выбирая первый пункт (Item)
            /// и заменяем его на текущий (в пункт). Узел перестраиваем, но только для Item
            /// 
            if (aNode.Tag is QuestionnaireEvaluationReportDef)
            {
                // Dispatch is by the tag of the target node; a node with any other tag ignores the
                // paste.
                PasteInReport(reader, aNode);
            }
            if (aNode.Tag is QuestionnaireEvaluationReportItem)
            {
                PasteInItem(reader, aNode);
            }
        }

        private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
        {
            QuestionnaireEvaluationReportDef gr = (QuestionnaireEvaluationReportDef)aNode.Tag;
            // Reads forward until the first QuestionnaireEvaluationReport or Item element, handles
            // it and stops. Other elements are skipped, and if neither is found, nothing changes.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("QuestionnaireEvaluationReport"))
                    {
                        QuestionnaireEvaluationReportDef tmp = new QuestionnaireEvaluationReportDef();
                        tmp.ReadXml(reader);
                        // The pasted report takes the current report's name, so the name is not
                        // pasted.
                        tmp.Name = gr.Name;
                        // The tree is rebuilt from tmp and tmp becomes the edited report.
                        BuildReportNode(aNode, tmp, tmp);
                        // The field is replaced so that OnExitView saves the pasted report and not
                        // the old one.
                        report = tmp;
                        PrepareTreeUpdate(aNode, tmp);
                        return;
                    }
                    if (reader.Name.Equals("Item"))
                    {
                        QuestionnaireEvaluationReportItem tmp = new QuestionnaireEvaluationReportItem();
                        tmp.ReadXml(reader);
                        // GetUniqueName keeps the new item's name distinct from its siblings, e.g.
                        // when the same item is pasted twice into one report.
                        tmp.Name = gr.Items.GetUniqueName(tmp.Name);
                        gr.Items.Add(tmp);
                        // The new item is appended at the end of the top-level items, and its node
                        // is selected.
                        CreateItemNode(aNode, tmp, tmp);
                        return;
                    }

                }
            }
        }
        private void PasteInItem(XmlReader reader, AlfaExplNode aNode)
        {
            QuestionnaireEvaluationReportDef gr = GetCurrentReport(aNode);
            QuestionnaireEvaluationReportItem it = (QuestionnaireEvaluationReportItem)aNode.Tag;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("Item"))
                    {
                        QuestionnaireEvaluationReportItem tmp = new QuestionnaireEvaluationReportItem();
                        tmp.ReadXml(reader);
                        // The pasted item keeps the name of the item it replaces.
                        tmp.Name = it.Name;
                        // The item is swapped in place in its parent's list. For example, with
                        // parent items [A, B, C], pasting onto B gives [A, B', C], where B' is
                        // named B.
                        NameableObjectArray arr = GetObjectItemsArray((AlfaExplNode)aNode.Parent);
                        int index = arr.IndexOfObject(it);
                        arr.RemoveAt(index);
                        arr.Insert(index, tmp);
                        // The node is reused and rebuilt, so its children now come from the pasted
                        // item.
                        BuildItemNode(aNode, tmp, tmp);
                        PrepareTreeUpdate(aNode, tmp);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Удаление узла
        /// </summary>
        protected override void CmDelete(PresentationEvent ev)
        {
            AlfaExplNode aNode = dTree.SelectedNode;
            if (aNode == null)
            {
                return;
            }
            // Nothing is deleted outside a report subtree.
            if (GetCurrentReport(aNode) == null)
            {
                return;
            }
            // Only item nodes are deleted; the report root stays. The item is removed from its
            // parent's list before the node goes.
            if (aNode.Tag is QuestionnaireEvaluationReportItem)
            {
                QuestionnaireEvaluationReportItem it = (QuestionnaireEvaluationReportItem)aNode.Tag;
                GetObjectItemsArray((AlfaExplNode)aNode.Parent).RemoveObject(it);
                DeleteOneNode(aNode);
            }
        }

        /// <summary>
        /// Добавление нового источника пункта
        /// </summary>
        protected void CmAddNewItem(PresentationEvent ev)
        {
            if ((dTree.SelectedNode == null) || (dTree.SelectedNode.Tag == null))
            {
                return;
            }
            // At report level a new item is added only while the report has none. On an item node,
            // a child is added whatever the count.
            if (dTree.SelectedNode.Tag is QuestionnaireEvaluationReportDef)
            {
                QuestionnaireEvaluationReportDef gr = (QuestionnaireEvaluationReportDef)dTree.SelectedNode.Tag;
                if (gr.Items.Count > 0)
                {
                    return;
                }
            }
            AlfaExplNode aNode = dTree.SelectedNode;

            NameableObjectArray items = GetObjectItemsArray(aNode);
            QuestionnaireEvaluationReportItem NewItem = new QuestionnaireEvaluationReportItem();
            // Named from the base "Item", made unique among its siblings.
            NewItem.Name = items.GetUniqueName("Item");
            items.Add(NewItem);

            CreateItemNode(aNode, NewItem, NewItem);
            // The new item's node is created and selected, then PrepareTreeUpdate is called with
            // that item.
            PrepareTreeUpdate(aNode, NewItem);
        }

        protected void InitializeTree()
        {
            try
            {
                QuestionnaireEvaluationReportDef rep = report;
                // Only a loaded report with no items is changed; it receives one item named from
                // "Item".
                if (rep == null || rep.Items.Count > 0)
                {
                    return;
                }
                NameableObjectArray items = rep.Items;
                if (items.Count > 0)
                {
                    return;
                }
                QuestionnaireEvaluationReportItem NewItem = new QuestionnaireEvaluationReportItem();
                NewItem.Name = items.GetUniqueName("Item");
                items.Add(NewItem);
            }
            catch (Exception e)
            {
                // A failure is only written to the debug log, so entering the editor still
                // continues.
                LogHelper.WriteDebug(LogSubjects.Report, e.Message);
            }

        }

    }

}
