/*
 * Handles property-grid commands that a client sends as presentation events, tracking which member
 * or method of the selected object descriptor is being edited and writing the client's value back
 * into it. ExecuteEvent is the entry point: it stores the reported scroll offsets, dispatches on
 * the "cmd" payload, and ends by calling Refresh, which re-sorts members and methods with
 * ObjPropDescrComparer. An edit takes two steps. StartEdit records the property and its current
 * value, and for dialog-backed editors it also picks curSysEditor, raises an edit event and
 * rewrites the command to stop-edit. StopEdit converts the payload through PutControlValue and
 * assigns the result only when it differs from the recorded value, then moves the finished edit
 * into LastEditedProp and LastEditedValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using QuanoLix;

namespace PrideRen
    {
    public partial class AlfaPresentationPropertyGrid : AlfaPresentationObject, IAlfaPropertyGrid
        {
        //
        public const string CMD_STARTEDIT = "PropertyGrid_StartEdit";
        /// <summary>
        /// These values are matched against the "cmd" payload entry in ExecuteEvent. StartEdit also
        /// writes CMD_STOPEDIT back into the payload for dialog editors.
        /// </summary>
        public const string CMD_STOPEDIT = "PropertyGrid_StopEdit";
        public const string CMD_EXPAND = "PropertyGrid_Expand";
        public const string CMD_COLLAPSE = "PropertyGrid_Collapse";
        public const string CMD_EXPANDCAT = "PropertyGrid_ExpandCategory";
        public const string CMD_COLLAPSECAT = "PropertyGrid_CollapseCategory";
        public const string CMD_SWITCH_CONTENT = "PropertyGrid_SwitchContent";
        public const string CMD_SWITCH_VIEW = "PropertyGrid_SwitchView";
        public const string CMD_COLLAPSEALL = "PropertyGrid_CollapseAll";
        /// <summary>
        /// CMD_SHOWPROPMPT has no case in ExecuteEvent and falls into default. CMD_CLOSEPROPMPT has
        /// an explicit empty case, so both still get the final Refresh.
        /// </summary>
        public const string CMD_SHOWPROPMPT = "PropertyGrid_ShowPrompt";
        public const string CMD_CLOSEPROPMPT = "PropertyGrid_ClosePrompt";
        // 
        public enum ContentTypes
            {
            /// <summary>
            /// Decides whether StartEdit looks the id up among methods or among members.
            /// CMD_SWITCH_CONTENT toggles it.
            /// </summary>
            Memebers,
            Methods,
            }
        //
        public enum ViewTypes
            {
            /// <summary>
            /// Passed to ObjPropDescrComparer. Alphabetical orders by DisplayName only, while
            /// Categorized orders by Category and then by DisplayName.
            /// </summary>
            Categorized,
            Alphabetical
            }
        //
        public const string EventTag = "prop_grid";
        //
        protected IAlfaObjDescriptor objDescr;
        /// <summary>
        /// Defaults to Memebers, the first enum value, so a new grid edits members until it is
        /// switched.
        /// </summary>
        protected ContentTypes contentType;
        /// <summary>
        /// Defaults to Categorized, the first enum value.
        /// </summary>
        protected ViewTypes viewType;
        /// <summary>
        /// Defaults to false, which gives ascending order in both views.
        /// </summary>
        protected bool bDescSort;
        /// <summary>
        /// Set by StartEdit, or by PutControlValue when no edit is active, and cleared by StopEdit
        /// and ClearEdit. A non-null value means an edit is in progress.
        /// </summary>
        protected AlfaObjPropDescriptor curEditedProp;
        /// <summary>
        /// Read when the edit starts. StopEdit compares the converted client value against it and
        /// skips SetValue when they are equal.
        /// </summary>
        protected object curEditedValue;
        /// <summary>
        /// Name of the dialog editor chosen by StartEdit. It is empty after StopEdit or ClearEdit.
        /// </summary>
        protected string curSysEditor = "";
        /// <summary>
        /// Only assigned by the second constructor or by the GridOwner property.
        /// </summary>
        protected IPresentationObject gridOwner;
        //
        public AlfaObjPropDescriptor LastEditedProp;
        public object LastEditedValue;
        //
        public bool IsOneValueEditor { get; set; }
        public bool HasMethodTab { get; set; } = true;
        
        //
        protected ClientSettings clientSettings = new ClientSettings();
        /// <summary>
        /// Holds the scroll offsets reported with each event. ExecuteEvent replaces the grid's
        /// instance on every call, so it reflects only the latest event.
        /// </summary>
        public class ClientSettings
            {
            //
            private int vScroll;
            private int hScroll;
            //
            public ClientSettings()
                {
                }
            //
            public int VScroll { get { return vScroll; } set { vScroll = value; } }
            public int HScroll { get { return hScroll; } set { hScroll = value; } }
            //
            public static ClientSettings GetFromEvent(PresentationEvent ev)
                {
                var res = new ClientSettings();
                // Payload values are read as nullable floats and truncated to int, so a "vscroll"
                // of 120.7 becomes 120. A null value leaves the field at 0.
                float? vsc = (float?)ev.EventPayload["vscroll"];
                if (vsc != null)
                    res.vScroll = (int)vsc.Value;
                float? hsc = (float?)ev.EventPayload["hscroll"];
                if (hsc != null)
                    res.hScroll = (int)hsc.Value;
                return res;
                }
            }
        //
        public class ObjPropDescrComparer : System.Collections.IComparer
            {
            //
            private ViewTypes viewType;
            private bool bDesc;
            //
            public ObjPropDescrComparer(ViewTypes viewType, bool bDesc)
                {
                this.viewType = viewType;
                this.bDesc = bDesc;
                }
            //
            public int Compare(object obj1, object obj2)
                {
                AlfaObjPropDescriptor pd1, pd2;
                pd1 = obj1 as AlfaObjPropDescriptor;
                pd2 = obj2 as AlfaObjPropDescriptor;
                //
                if (viewType == ViewTypes.Alphabetical)
                    {
                    // When bDesc is false this gives plain ascending order by name ("A" before
                    // "B"). When it is true the operands are swapped and the order is reversed.
                    if (!bDesc)
                        return pd1.DisplayName.CompareTo(pd2.DisplayName);
                    else
                        return pd2.DisplayName.CompareTo(pd1.DisplayName);
                    }
                else
                    {
                    // For strings, != compares values. Two entries that are both in "Layout"
                    // therefore fall through to the DisplayName comparison, while "Data" and
                    // "Layout" are ordered by category, reversed when bDesc is set.
                    if (pd1.Category != pd2.Category)
                        {
                        if (!bDesc)
                            return pd1.Category.CompareTo(pd2.Category);
                        else
                            return pd2.Category.CompareTo(pd1.Category);
                        }
                    else
                        {
                        if (!bDesc)
                            return pd1.DisplayName.CompareTo(pd2.DisplayName);
                        else
                            return pd2.DisplayName.CompareTo(pd1.DisplayName);
                        }
                    }
                }
            }

        //
        public AlfaPresentationPropertyGrid(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
            {
            // This constructor goes through the view/control base constructor. Only objDef is
            // created here.
            this.objDef = new AlfaPresentationDef();
            }
        //
        public AlfaPresentationPropertyGrid(AlfaCore.AlfaModelSource aMS, IPresentationObject anOwner)
            {
            // This path leaves the base default constructor to run and sets the model source.
            // GetSelIconName depends on that model source for the icon list.
            this.gridOwner = anOwner;
            this.ms = aMS;
            this.objDef = new AlfaPresentationDef();
            }
        //
        public IPresentationObject GridOwner { get { return this.gridOwner; } set { this.gridOwner = value; } }
        //
        public ContentTypes ContentType { get { return contentType; } set { contentType = value; } }
        public ViewTypes ViewType { get { return viewType; } set { viewType = value; } }
        public bool Descending { get { return bDescSort; } set { bDescSort = value; } }
        //
        public object SelectedObject { get { return this.objDescr; } set { objDescr = (IAlfaObjDescriptor)value; } }
        //
        public AlfaObjPropDescriptor CurrentEditedProperty { get { return curEditedProp; } }
        /// <summary>
        /// Both views use "as", so each returns null when there is no edit or when the current edit
        /// is of the other kind.
        /// </summary>
        public AlfaMemberDescriptor CurrentMember { get { return curEditedProp as AlfaMemberDescriptor; } }
        public AlfaMethodDescriptor CurrentMethod { get { return curEditedProp as AlfaMethodDescriptor; } }
        //
        public object CurrentEditedValue { get { return curEditedValue; } }
        //
        public string CurrentSystemEditor { get { return curSysEditor; } }
        //
        public ClientSettings GridClientSettings { get { return clientSettings; } }

        //
        static public string GetCommand(PresentationEvent ev)
            {
            // Command name taken from the "cmd" entry of the event payload.
            return (string)ev.EventPayload["cmd"];
            }
        //
        static public string GetPropertyID(PresentationEvent ev)
            {
            // The "pg_id" entry holds a member or method id for edit and expand commands. For the
            // category commands ExecuteEvent reads the same entry as a category name.
            return (string)ev.EventPayload["pg_id"];
            }

        //-----------------------------------
        //      PRESENTATION EVENTS HANDLING
        //-----------------------------------
        #region PE_HANDLING
        //
        static private void SetCommand(PresentationEvent ev, string cmd)
            {
            ev.EventPayload["cmd"] = cmd;
            }
        //
        static private void SetStopEditCommand(PresentationEvent ev)
            {
            // Rewrites the command in the same payload, so after StartEdit the event carries
            // CMD_STOPEDIT instead of CMD_STARTEDIT.
            ev.EventPayload["cmd"] = CMD_STOPEDIT;
            }
        //
        public override void ExecuteEvent(PresentationEvent ev)
            {
            // This runs before the null check, so scroll positions are kept even when no object is
            // selected.
            clientSettings = ClientSettings.GetFromEvent(ev);

            // With no selected object, any pending edit state is dropped and no command is
            // processed or sorted.
            if (objDescr == null)
                {
                ClearEdit();
                return;
                }

            // A finished upload completes the edit before any command handling. PutControlValue
            // branches on this event type to save the file.
            if (ev.Type == PresentationEventType.UploadFile_Close)
                this.StopEdit(ev);

            if (ev.Type == PresentationEventType.PropertyGrid_Cmd)
                {
                string cmd = GetCommand(ev);
                switch (cmd)
                    {
                    case CMD_CLOSEPROPMPT:
                        break;
                    case CMD_STARTEDIT:
                        // StopEdit commits the leftover edit only when ev.Result is "ok";
                        // otherwise it simply discards it.
                        if (this.curEditedProp != null) // если вдруг остались от предыдущего запроса - отдадим
                            {
                            this.StopEdit(ev);
                            }
                        this.StartEdit(ev);
                        break;
                    case CMD_STOPEDIT:
                        // StartEdit runs first so that the property named by pg_id, and its
                        // current value, are taken from this same event. StopEdit then converts
                        // the payload and compares against that value.
                        this.StartEdit(ev);
                        this.StopEdit(ev);
                        break;
                    case CMD_EXPAND:
                        {
                        string sId = GetPropertyID(ev);
                        // Only members are searched, and an unknown id is ignored.
                        AlfaObjPropDescriptor expPD = objDescr.FindMemberById(sId);
                        if (expPD == null)
                            break;
                        expPD.IsExpanded = true;
                        break;
                        }
                    case CMD_COLLAPSE:
                        {
                        string sId = (string)ev.EventPayload["pg_id"];
                        AlfaObjPropDescriptor expPD = objDescr.FindMemberById(sId);
                        if (expPD == null)
                            break;
                        expPD.IsExpanded = false;
                        break;
                        }
                    case CMD_EXPANDCAT:
                        {
                        string cat = (string)ev.EventPayload["pg_id"];
                        // Category state lives in MemberCategories, keyed by category name, with
                        // true meaning expanded.
                        objDescr.MemberCategories[cat] = true;
                        break;
                        }
                    case CMD_COLLAPSECAT:
                        {
                        string cat = (string)ev.EventPayload["pg_id"];
                        objDescr.MemberCategories[cat] = false;
                        break;
                        }
                    case CMD_SWITCH_CONTENT:
                        // Refresh is also called again at the end of ExecuteEvent, so the lists
                        // are sorted twice for this command.
                        if (this.contentType == ContentTypes.Methods)
                            this.contentType = ContentTypes.Memebers;
                        else
                            this.contentType = ContentTypes.Methods;
                        this.Refresh();
                        break;
                    case CMD_SWITCH_VIEW:
                        if (this.viewType == ViewTypes.Alphabetical)
                            this.viewType = ViewTypes.Categorized;
                        else
                            this.viewType = ViewTypes.Alphabetical;
                        this.Refresh();
                        break;
                    case CMD_COLLAPSEALL:
                        this.CollapseAll();
                        this.Refresh();
                        break;
                    default:
                        break;
                    }
                }

            // Every handled event ends with a re-sort, so the order always matches the current
            // view type and direction.
            this.Refresh();
            }
        //
        private void CollapseAll()
            {
            // Acts only when the selection is a concrete AlfaObjDescriptor. Other
            // IAlfaObjDescriptor implementations are left untouched.
            if(this.SelectedObject != null)
                {
                AlfaObjDescriptor objDesc = this.SelectedObject as AlfaObjDescriptor;
                if (objDesc != null)
                    {
                    // A snapshot of the keys is taken first, so writing values inside the loop
                    // does not change the collection being enumerated.
                    foreach (string key in objDesc.MemberCategories.Keys.ToList())
                        {
                        objDesc.MemberCategories[key] = false;
                        }
                    // Each member is cast to TorlafenObjPropDescriptor without a null check, so
                    // every entry in Members must be one.
                    foreach (System.ComponentModel.PropertyDescriptor member in objDesc.Members)
                        {
                        AlfaObjPropDescriptor prop  = member as AlfaObjPropDescriptor;
                        prop.IsExpanded = false;
                        }
                    }
                }
            }
        //
        public void StartEdit(PresentationEvent ev)
            {
            // Resetting all four fields before the lookup means a failed lookup leaves no edit
            // active. curSysEditor is not reset here and keeps its previous value until StopEdit
            // or ClearEdit.
            curEditedProp = null;
            curEditedValue = null;
            LastEditedProp = null;
            LastEditedValue = null;
            string sId = GetPropertyID(ev);

            // A null, empty or whitespace-only id such as "  " starts no edit.
            if (sId == null || sId.Trim().Length == 0)
                return;

            // In methods mode only the method list is searched, and no editor dialog is chosen for
            // a method.
            if (this.contentType == ContentTypes.Methods)
                {
                AlfaMethodDescriptor method = this.objDescr.FindMethodById(sId);
                if(method != null)
                    {
                    curEditedProp = method;
                    curEditedValue = this.GetPropertyValue(method);
                    }
                return;
                }

            AlfaMemberDescriptor prop = objDescr.FindMemberById(sId);
            if (prop == null)
                return;

            curEditedProp = prop;
            curEditedValue = this.GetPropertyValue(prop);
            // Each dialog case sets curSysEditor, raises an edit event for the control
            // "btnPropGridEdit" and rewrites the command to stop-edit. Editor types without a
            // case, such as EnumEdit or None, open no dialog; their value arrives inline and is
            // converted in PutControlValue.
            switch (prop.MemberAttribute.DesignEditorType)
                {
                case AlfaPropGridEditorTypes.PropTypeInfoEditor:  // Значение TorlafenValueType
                    {
                    curSysEditor = "PropGridValueTypeInfoDialog";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть                    
                    break;
                    }
                case AlfaPropGridEditorTypes.PropAnonymInfoEditor: // Информация о свойстве и формуле
                    {
                    curSysEditor = "PropGridPropAnonymInfoDialog";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.PropAutoTrInfoEditor: // свойство пркседура автогенерации
                    {
                    curSysEditor = "PropGridPropAutoTrInfoDialog";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.OrderObjectsDlg: // Переупорядочение списка объектов - oneless        
                    {
                    curSysEditor = "PropGridReorderDialog";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.CheckObjectsDlg: // чек коллекции экземпляров-пересечения групп - oneless        
                    {
                    curSysEditor = "PropGridCheckObjectsDialog";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.TextEditor:
                    {
                    curSysEditor = "PropGridTextEditor";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.MMTagEditor:
                    {
                    curSysEditor = "PropGridMMTagEditor";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.ControlSourceEditor: // контрол контена редактора
                    {
                    curSysEditor = "PropGridControlSourceEditor";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.ViewSourceEditor: // контрол контена редактора
                    {
                    curSysEditor = "PropGridViewSourceEditorHandler";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.ConditionUseEditor: // одиночная  завпись условия атрибута
                    {
                    curSysEditor = "PropGridConditionUseEditor";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.ConditionsUseEditor: // группа записей условий атрибута (здесь же используется для триггтера)
                    {
                    curSysEditor = "PropGridConditionsUseEditor";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.ClassLocalSettingsEditor: // регионные настройки класса
                    {
                    curSysEditor = "PropGridClassLocalSettingsEditor";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.AQLEditor:
                    {
                    curSysEditor = "PropGridAQLBuilder";
                    // The query type is written to Globals before CreateEditEvent. The
                    // NoInstruction variant below also sets the instructions flag to "false" for
                    // the same dialog.
                    Globals[AlfaPresentationAQLBuilder.GlobVar_SqlType] = "aql"; 
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.AQLEditorNoInstruction:   
                    {
                    curSysEditor = "PropGridAQLBuilder";
                    Globals[AlfaPresentationAQLBuilder.GlobVar_SqlType] = "aql";
                    Globals[AlfaPresentationAQLBuilder.GlobVar_ShowInstructions] = "false";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.SQLEditor:
                    {
                    curSysEditor = "PropGridQueryInstructionsEditor";
                    // Both SQL variants use the same dialog. They differ from the AQL cases in
                    // dialog name and in setting the query type to "native".
                    Globals[AlfaPresentationAQLBuilder.GlobVar_SqlType] = "native";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.SQLEditorNoInstructions: 
                    {
                    curSysEditor = "PropGridQueryInstructionsEditor";
                    Globals[AlfaPresentationAQLBuilder.GlobVar_SqlType] = "native";
                    Globals[AlfaPresentationAQLBuilder.GlobVar_ShowInstructions] = "false";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.ValueEditor:
                    {
                    curSysEditor = "PropGridValueEditor";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.MMDeployEditor:
                    {
                    curSysEditor = "PropGridMMDeployEditor";
                    // MMDeployEditor and MMConfigEditor open the same dialog and differ only in
                    // this Globals flag, false here and true below.
                    Globals["IsUpdateMMConfigEditor"] = false;
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.MMConfigEditor:
                    {
                    curSysEditor = "PropGridMMDeployEditor";
                    Globals["IsUpdateMMConfigEditor"] = true;
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.ViewSchemeEditor:
                    {
                    curSysEditor = "PropGridViewSchemeEditor";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.CollectionEditor:
                    {
                    curSysEditor = "PropGridCollectionEditor";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }

                case AlfaPropGridEditorTypes.IconSelector:
                    {
                    curSysEditor = "AlfaPropGridIconSelectorEditor";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                case AlfaPropGridEditorTypes.FileUpload:
                    {
                    // The upload dialog ends with an UploadFile_Close event, which ExecuteEvent
                    // routes straight to StopEdit.
                    curSysEditor = "PropertyGridFileUploadDialog";
                    this.CreateEditEvent(ev, "btnPropGridEdit", curSysEditor);
                    SetStopEditCommand(ev); // чтобы при одном клике по кнопке происходил и закрыть
                    break;
                    }
                default:
                    break;
                }
            }
        //
        public void ClearEdit()
            {
            // This is a full reset, including curSysEditor and the last-edit fields. It is used
            // when an event arrives with no selected object.
            curEditedProp = null;
            curEditedValue = null;
            curSysEditor = "";
            LastEditedProp = null;
            LastEditedValue = null;
            }
        //
        public void StopEdit(PresentationEvent ev)
            {
            // Any result other than exactly "ok", including null, discards the edit without
            // converting anything. LastEditedProp and LastEditedValue keep what they had.
            if (ev.Result != "ok")
                {
                curEditedProp = null;
                curEditedValue = null;
                curSysEditor = "";
                return;
                }
            try
                {
                object ctlval;
                // When no edit is active, PutControlValue may set curEditedProp itself, but it
                // then returns null, so nothing is written for that event.
                ctlval = this.PutControlValue(ev);
                if (curEditedProp != null && ctlval != null)
                    {
                    // A null result writes nothing. If the original value was 5 and the client
                    // sends "5", parsed to int 5, Equals is true, so SetValue is skipped and
                    // NeedRescan is left as it was.
                    if ((curEditedValue == null) || !(curEditedValue.Equals(ctlval)))
                        {
                        curEditedProp.SetValue(objDescr, ctlval);
                        // Tells the caller that the selected object changed, because a value was
                        // written.
                        ev.NeedRescan = true;
                        }
                    }
                }
            catch(Exception exp)
                {
                // Conversion and SetValue failures are rewrapped with PRESENTATION_PUTVALUE and
                // the property Id, which is null if no property was resolved. The edit state is
                // not cleared on this path.
                exp = ErrorState.GetInnerException(exp);
                string propName = curEditedProp?.Id;
                throw new AlfaCore.AlfaDesignException(AlfaError.PRESENTATION_PUTVALUE, exp.Message, propName);
                }
            // This is reached for every "ok" result, even when no value was written.
            LastEditedProp = curEditedProp;
            LastEditedValue = curEditedValue;

            curEditedProp = null;
            curEditedValue = null;
            curSysEditor = "";
            }
        //
        public object GetPropertyValue(AlfaObjPropDescriptor md)
            {
            // Nested AlfaObjDescriptor values are unwrapped through BaseObject until a
            // non-descriptor or null remains. A descriptor wrapping a descriptor wrapping a string
            // returns the string.
            object res = md.GetValue(objDescr);
            while(res != null && res is AlfaObjDescriptor)
                res = ((AlfaObjDescriptor)res).BaseObject;
            return res;
            }
        //
        private object PutControlValue(PresentationEvent ev)
            {
            object res = null;
            JArray lst;
            // Returns the converted value for StopEdit, or null when there is nothing to write.
            if (ev.Type == PresentationEventType.UploadFile_Close)
                {
                res = this.UploadFile(ev);
                }
            else
                {
                // Only the "value" of the first entry in the "data" array is used. A missing or
                // empty array yields null.
                lst = (JArray)ev.EventPayload["data"];
                if (lst == null || lst.Count == 0)
                    return null;
                string val = (string)((JObject)lst[0])["value"];
                // This branch only resolves the member and its current value. res stays null, so
                // this event writes nothing.
                if (this.curEditedProp == null)
                    {
                    string sId = (string)ev.EventPayload["pg_id"];
                    AlfaMemberDescriptor prop = objDescr.FindMemberById(sId);
                    if (prop != null)
                        {
                        curEditedProp = prop;
                        curEditedValue = this.GetPropertyValue(prop);
                        }
                    }
                else if (this.curEditedProp is AlfaMemberDescriptor member)
                    {
                    switch (member.MemberAttribute.DesignEditorType)
                        {
                        case AlfaPropGridEditorTypes.EnumEdit:
                            {
                            // The value is read as a list of indices into Enum.GetNames of the
                            // current value's runtime type, so a current value must exist. The
                            // names are joined with ", ", and Enum.Parse combines comma-separated
                            // names as flags. For example, with names [None, A, B, C] and the
                            // ignore-zero attribute, indices [0, 2] become 1 and 3, giving "A, C",
                            // which parses to A | C.
                            AlfaIntArray arr = new AlfaIntArray(val);
                            // Для того, чтобы UI не паниковал, пропустим 0-ое значение в Enum-ах. см. TorlafenEnumObjIdMemberEditor
                            Type et = this.CurrentEditedValue.GetType();
                            bool ignZeroMember = IsIgnoreZeroMemberEnum(et);
                            string[] enumnames = Enum.GetNames(et);

                            string s = "";
                            for (int i = 0; i < arr.Count; i++)
                                {
                                int arri = arr[i] + (ignZeroMember ? 1 : 0);
                                string s1 = enumnames[arri];
                                if (s != "")
                                    s += ", ";
                                s += s1;
                                }
                            // For a byte current value, an empty selection maps to the first name
                            // returned by GetNames.
                            if (CurrentEditedValue is byte)
                                {
                                if (s == "")
                                    s = enumnames[0];
                                res = Enum.Parse(curEditedValue.GetType(), s);
                                }
                            else
                                {
                                // An empty selection uses the zero value when zero is a defined
                                // member. Otherwise it calls Enum.Parse with the empty string,
                                // which raises an error that StopEdit reports as a design
                                // exception.
                                if (string.IsNullOrEmpty(s))
                                    {
                                    Type enumType = this.curEditedValue.GetType();
                                    var enumVal = (Enum)Enum.ToObject(enumType, 0);
                                    if (Enum.IsDefined(enumType, enumVal))
                                        res = enumVal;
                                    else
                                        res = Enum.Parse(curEditedValue.GetType(), s);
                                    }
                                else
                                    res = Enum.Parse(curEditedValue.GetType(), s);
                                }
                            break;
                            }
                        // These editors take the client string unchanged; for FileUpload the path
                        // normally comes from UploadFile instead.
                        case AlfaPropGridEditorTypes.AlfaObjRefEdit:
                        case AlfaPropGridEditorTypes.FileUpload:
                        case AlfaPropGridEditorTypes.AlfaObjIdListEdit:
                            {
                            res = val;
                            break;
                            }
                        case AlfaPropGridEditorTypes.AlfaValueImageSelectionEdit: // знач имя идентификатра иконки
                            {
                            // The client sends a list position, and GetSelIconName turns it into
                            // the icon's name for the given icon type.
                            res = GetSelIconName(val, AlfaIconType.AlfaValueImage);
                            break;
                            }
                        case AlfaPropGridEditorTypes.AlfaListImageSelectionEdit: // знач имя идентификатра иконки
                            {
                            res = GetSelIconName(val, AlfaIconType.AlfaListImage);
                            break;
                            }
                        case AlfaPropGridEditorTypes.AlfaFaceImageSelectionEdit: // знач имя идентификатра иконки
                            {
                            res = GetSelIconName(val, AlfaIconType.AlfaFaceImage);
                            break;
                            }
                        case AlfaPropGridEditorTypes.AlfaDecorationImageSelectionEdit: // знач имя идентификатра иконки
                            {
                            res = GetSelIconName(val, AlfaIconType.AlfaDecorationsImage);
                            break;
                            }
                        case AlfaPropGridEditorTypes.None:
                            {
                            // For an enum without a custom editor, an editable combobox sends the
                            // member name, and otherwise the position in GetValues. For example,
                            // "2" selects the third value.
                            if (member.PropertyType.BaseType == typeof(Enum))
                                {
                                if (IsEditableCombobox(curEditedProp))
                                    res = Enum.Parse(member.PropertyType, val);
                                else
                                    res = Enum.GetValues(member.PropertyType).GetValue(Int32.Parse(val));
                                break;
                                }
                            // Only the listed types are converted, and any other type leaves res
                            // null, so nothing is written. The numeric and date parses use the
                            // current culture, so "1,5" versus "1.5" depends on it.
                            switch (member.PropertyType.FullName)
                                {
                                case "System.String":
                                    res = objDescr.GetStringValue(member, val, IsEditableCombobox(curEditedProp)); // TorlafenPresentationTextObject
                                    break;
                                case "System.Int32":
                                    res = Int32.Parse(val);
                                    break;
                                case "System.Single":
                                    res = Single.Parse(val);
                                    break;
                                case "System.Double":
                                    res = Double.Parse(val);
                                    break;
                                case "System.Boolean":
                                    res = Boolean.Parse(val);
                                    break;
                                case "System.DateTime":
                                    res = DateTime.Parse(val);
                                    break;
                                case "System.Drawing.Color":
                                    // An unreadable HTML color string is logged and Color.Empty is
                                    // returned. It is written only if it differs from the original
                                    // color.
                                    System.Drawing.Color color = System.Drawing.Color.Empty;
                                    try
                                        {
                                        color = System.Drawing.ColorTranslator.FromHtml(val);
                                        }
                                    catch(Exception em)
                                        {
                                        LogHelper.WriteDebug(LogSubjects.General, em.Message, em);
                                        }
                                    res = color;
                                    break;
                                }
                            break;
                            }
                        default:
                            break;
                        }
                    }
                else
                    {
                    // Method values are passed through as the raw client string.
                    res = val;
                    }
                }
            return res;
            }
        //
        private string GetSelIconName(string strIndex, AlfaIconType aType)
            {
            // The client index is offset by 2, so "2" selects the first icon and "5" selects the
            // icon at position 3. An empty string or a value below 2 yields an empty name.
            string sid = "";
            if (strIndex != "")
                {
                int curInd = Int32.Parse(strIndex) - 2;
                if (curInd >= 0)
                    sid = ms.IconManager.GetAllIcons(aType)[curInd].Name;
                }
            return sid;
            }
        //
        public static bool IsIgnoreZeroMemberEnum(Type aType)
            {
            // Checks the enum type's custom attributes, inherited ones included, for
            // FlagsIgnorZeroValInPropGrid. When it is found, the EnumEdit conversion shifts every
            // client index up by one.
            bool res = false;
            var attrs = aType.GetCustomAttributes(true);
            if (attrs != null)
                for(int i = 0; i < attrs.Length; i++)
                    {
                    if (attrs[i] is FlagsIgnorZeroValInPropGrid)
                        {
                        res = true;
                        break;
                        }
                    }
            return res;
            }
        //
        //---------------------------------------
        //      PROPERTY VIEWING
        //---------------------------------------
        public bool IsEditableCombobox(AlfaObjPropDescriptor aPropDesc)
            {
            // Checks are short-circuited in order: any method, then an editable property, then a
            // current member that is not exclusive in the selected object's collection. The last
            // clause looks at CurrentMember, not at aPropDesc.
            return aPropDesc is AlfaMethodDescriptor || aPropDesc.IsEditable || ( this.CurrentMember != null && !((IAlfaObjDescriptor)this.SelectedObject).IsMemberCollectionExclusive(this.CurrentMember));
            }

        //
        public void Refresh()
            {
            // Does nothing without a selected object. Otherwise members and methods are both
            // re-sorted, whatever the content type.
            if (this.objDescr == null)
                return;
            this.objDescr.SortMembers(new ObjPropDescrComparer(viewType, bDescSort));
            this.objDescr.SortMethods(new ObjPropDescrComparer(viewType, bDescSort));
            }
        #endregion
        //----------------------------------------
        //      AUXILARY METHODS
        //----------------------------------------
        private string UploadFile(PresentationEvent ev)
            {
            // ev.Arg must be an AlfaRequestFile. Only the last path segment of the client file
            // name, taken through FileInfo.Name, goes into GetTmpFileName.
            AlfaRequestFile file = (AlfaRequestFile)ev.Arg;
            string tmpFileName = GridUploadFile.GetTmpFileName(new System.IO.FileInfo(file.FileName).Name);
            string strFullPath = System.IO.Path.Combine(AlfaCore.AlfaRunTimeEnv.TmpPhysicalPath, tmpFileName);
            file.SaveAs(strFullPath);
            //            
            string res = strFullPath;
            // The saved path is recorded in TmpFiles and returned, and it becomes the property
            // value through StopEdit.
            TmpFiles.Add(strFullPath);
            //
            return res;
            }
        //
        //---------------------------------------
        //      ITorlafenPropertyGrid  INTFC
        //---------------------------------------
        //Message showing
        public void ShowMessage(string aMsg, MessageType aType)
            {
            // Every message, whatever its type, is raised as a PrideRenException carrying the
            // text, so this call never returns normally.
            throw new PrideRenException(aMsg);
            }
        //
        //read-only mode for property prop descriptor
        public void SetReadOnlyMode(AlfaObjPropDescriptor pd)
            {
            }

        }
    }
