using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen.Model;
using PrideRen.NextGen;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Request.DevExpressDashboard;
using MibeNor.Model.Response;
using MibeNor.Model.Response.DevExpressDashboard;
using DevExpress.DashboardCommon;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    /// <summary>
    /// Предоставляет механизмы для построения представления объекта, представленного с
    /// помощью технологии DevExpress Dashboard
    /// </summary>
    public class AlfaDevExpDashboardPresentationObject : AlfaPresentationObject
    {
        public const string LocationXVarName = "Location.X";
        public const string LocationYVarName = "Location.Y";
        private const string ActionEventName = "OnExecuteAction";
        private static readonly string[] _dashboardActions = { ActionName.SaveDashboard, ActionName.Configure, ActionName.View };

        /// <summary>
        /// Перечисление действий на дашборде, определенное для системы
        /// </summary>
        public static class ActionName
        {
            public const string SaveDashboard = "SaveDashboard";
            public const string GetDataSet = "GetDataSet";
            public const string ListDataSets = "ListDataSets";
            public const string Configure = "Configure";
            public const string View = "View";
            public const string SaveDashboardAndSwitch = "SaveDashboardAndSwitch";
            public const string GetDashboard = "GetDashboard";
            public const string GetDashboardItemIds = "GetDashboardItemIds";
        }

        public static class Interaction
        {
            /// <summary>
            /// Произошли изменения в дашборде, Arg содержит bool - true, если
            /// были сделаны изменения, которые еще не сохранены в БД
            /// </summary>
            public const string DashboardChanged = "dashboard_changed";

            /// <summary>
            /// Была нажата кнопка 'Сохранить дашборд'
            /// </summary>

            public const string DashboardSaved = "dashboard_saved";

            /// <summary>
            /// Пользователь переключился из состояния конфигурирования на просмотр (сохраненного дашборда)
            /// </summary>

            public const string SwitchToView = "switch_to_view";

            /// <summary>
            /// Пользователь переключился из состояния просмотра в состояние конфигурирования
            /// </summary>

            public const string SwitchToEdit = "switch_to_edit";

            /// <summary>
            /// Показать превью сохраненного дашборда
            /// </summary>

            public const string ShowPreview = "show_preview";

            /// <summary>
            /// Переходит к указанному в агрументе объекту
            /// </summary>

            public const string Navigate = "navigate";
        }

        public AlfaDevExpDashboardPresentationObject(AlfaView aView, AlfaControl aControl) : base( aView, aControl)
        {
        }

        public string DashboardName { get; set; }
        // Режим работы с Dashboard
        public DashboardPresentationMode DashboardMode { get; set; }
        /// <summary>
        /// Set by the dashboard_changed interaction and cleared by dashboard_saved. While true, the
        /// selection is empty, the Save button is enabled in edit mode, and the View action asks
        /// for confirmation.
        /// </summary>
        bool _hasUnsavedChanges = false;

        public override void PreprocessEvent(PresentationEvent e)
        {
            base.PreprocessEvent(e);
            var actionInfo = e.ActionInfo;
            // Leaving edit mode with unsaved changes turns View into a confirmation prompt. The
            // user's answer comes back to ExecuteEvent as a Message_Close event for the View
            // button.
            if (actionInfo?.Name == "View" && _hasUnsavedChanges)
            {
                actionInfo.ShowConfirmation = true;
                actionInfo.Message = Tr.Translate("Save changes before proceeding?");
            }
        }

        public enum DashboardPresentationMode
        {
            View,
            Edit
        }

       
        public override bool HasExportButton
        {
            get
            {
               
                // When native export is on, the application's own export button is hidden whatever
                // the base allows.
                return !UseDevExpressNativeExport && base.HasExportButton;
            }
        }

        /// <summary>
        /// While changes are unsaved, the selection stays empty even when a reference exists.
        /// Toolbar buttons driven by the selection then act only on the saved dashboard.
        /// </summary>
        public override AlfaRefArray GetSelection()
        {
            var selection = new AlfaRefArray();
          
            if (!_hasUnsavedChanges && !AlfaReference.IsNullOrEmpty(baseReference))
                selection.Add(baseReference);

            return selection;
        }

        public override POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons()
        {
            var selection = new POSelectionArray();
          
            if (!_hasUnsavedChanges && !AlfaReference.IsNullOrEmpty(baseReference))
                selection.Add(new POSelection(baseReference));

            return selection;
        }

        /// <summary>
        /// Перечисление возможные действий при интеграции с DevExpress Dashboard.
        /// 
        /// Данные действия передаются клиентской стороной на сервер для построения дашборда
        /// </summary>
        public static class DashboardCommands
        {
            // Сохранить дашборд
            public static string SaveDashboard = "save_dashboard";

            // Переключиться в режим конфигурации
            public static string SwitchToEditMode = "switch_to_edit";

            // Переключиться в режим просмотра
            public static string SwitchToViewMode = "switch_to_view";

            public static string SaveDashboardAndSwitchToViewMode = "save_dashboard_switch_to_view";
        }

        /// <summary>
        /// This is static, so it applies to every instance in the process.
        /// </summary>
        public static bool UseDevExpressNativeExport { get; set; } = false;

        public override bool InitObject()
        {
            // NOTE: Этот класс может использоваться для отображения как страниц на сайте, так и представлений
            // на форме в приложении. Для различия этих режимов входные данные имеют разный вид. Для
            // представлений на сайте по ссылке создается класс TorlafenDevExPrenentationObject, а на форме - нет,
            // т.е. baseReference содержит пустую ссылку
            var reference = baseReference;
            // The reference is resolved in this order: own baseReference, then the view's
            // BaseReference, then a reference parsed from ContextArgs. baseReference is
            // overwritten only when one of these is non-empty.
            if (AlfaReference.IsNullOrEmpty(reference))
            {
                reference = view?.BaseReference;
                if (AlfaReference.IsNullOrEmpty(reference))
                    // ContextArgs может содержать (base) ссылку на объект, в которую будет сохранен результат
                    AlfaReference.TryParse(view?.ContextArgs, out reference);

                if (!AlfaReference.IsNullOrEmpty(reference))
                    baseReference = reference;
            }

            // This runs after the fallback above, so base initialisation sees the resolved
            // reference.
            var res = base.InitObject();

            // Buttons that FindButtonByName does not return are left untouched.
            SetToolbarButtonsState();

            return res;
        }

        /// <summary>
        /// Проверяет, нужно ли выполнить повторное проецирование представления в модель после выполнения аргументом события
        /// </summary>
        /// <param name="e">Описывает событие переключения представления</param>
        /// <returns>true, если нужно повторное проецирование, в противном случае - false</returns>
        public override bool MustRescanParentViews(PresentationEvent e)
        {
            // Only buttons with the dashboard button operation cause a rescan. Events without a
            // button never do.
            var tbButton = e.ActionInfo?.Button;
            return tbButton != null && tbButton.Operation == ButtonOperation.DevExpressDashboardBtnOperation;
        }

        /// <summary>
        /// Класс, описывающий результат GetDashboard - DashboardXDoc содержит собранный дашборд,
        /// ConnectionDataSetCaptions - список источников данных, доступных в приложении
        /// </summary>
        public class DevExpressDashboardLoadResult
        {
            public XDocument DashboardXDoc;
            public IEnumerable<string> ConnectionDataSetCaptions;
        }

        public void SaveDashboard(XDocument aDoc)
        {
            var actionInfo = new AlfaActionInfo
            {
                Name = ActionName.SaveDashboard,
                Argument = aDoc,
            };

            ExecuteActionEvent(ActionEventName, actionInfo);
        }

        public DataSet GetDataSet(string aDataSetName)
        {
            var actionInfo = new AlfaActionInfo
            {
                Name = ActionName.GetDataSet,
                Argument = aDataSetName
            };

            var res = ExecuteActionEvent(ActionEventName, actionInfo);
            // Both a failed action and a Tag that is not a DataSet yield null.
            return !res ? null : actionInfo.Tag as DataSet;
        }

        /// <summary>
        /// Загружает дашборд и синхронизирует его источники данных с источниками,
        /// доступными в приложении.
        /// </summary>
        /// <returns> XML-документ дашборда или null</returns>
        public XDocument GetDasboard()
        {
            var act = new AlfaActionInfo
            {
                Name = ActionName.GetDashboard,
                Tag = null
            };

            ExecuteActionEvent(ActionEventName, act);

            // The model answers GetDashboard by putting a DevExpressDashboardLoadResult in Tag.
            // Any other Tag, including the initial null, means there is no dashboard, and null is
            // returned.
            if (act.Tag is not DevExpressDashboardLoadResult result)
                return null;

            var doc = result.DashboardXDoc;

            if (doc == null)
            {
                // Если модель не вернула XDocument, создается новый дашборд
                var newDash = new Dashboard();
                // A new dashboard gets one object data source per available caption. For example,
                // captions "A" and "B" give a dashboard with sources A and B and no items.
                foreach (IDashboardDataSource dataSource in 
                    result.ConnectionDataSetCaptions.Select(n => new DashboardObjectDataSource(n)))
                    newDash.DataSources.Add(dataSource);

                doc = newDash.SaveToXDocument();
            }
            else
            {
                // Источники данных сохраненного дашборда синхронизируются с доступными источниками
                var cachedDash = new Dashboard();
                cachedDash.LoadFromXDocument(doc);
                var cachedDashDataSources = cachedDash.DataSources;
                // Sources are matched by name only. Duplicate names in a stored dashboard make
                // ToDictionary throw ArgumentException.
                var dashboardDefinedSources = cachedDashDataSources.ToDictionary(ds => ds.Name, ds => ds);
                var savedDsNames = result.ConnectionDataSetCaptions.ToArray();

                // проверяем наличие в дашборде объектов, на которые больше нет ссылок, также проверяем
                // новые объекты, добавленные в решение
                var redundantSavedDsNames = dashboardDefinedSources.Keys.Except(savedDsNames).ToArray();
                var newSavedDsNames = savedDsNames.Except(dashboardDefinedSources.Keys).ToArray();

                // The document is re-serialized only when the name sets differ, so an unchanged
                // dashboard is returned exactly as stored.
                if (newSavedDsNames.Length > 0 || redundantSavedDsNames.Length > 0)
                {
                    // если переменная redundantSavedDsNames отлична от пустого множества, значит в хранимых
                    // на сервере дашбордах (xdoc) присутствуют ссылки на несуществующие объекты данных,
                    // в этом случае нужно удалить эти ссылки из xdoc, чтобы клиент не запрашивал не существующие данные

                    foreach (var ds in redundantSavedDsNames.Select(dsName => dashboardDefinedSources[dsName]))
                        cachedDashDataSources.Remove(ds);

                    foreach (var dbds in newSavedDsNames.Select(n => new DashboardObjectDataSource(n)))
                        cachedDashDataSources.Add(dbds);

                    doc = cachedDash.SaveToXDocument();
                }
            
            }

            return doc;
        }

        private IEnumerable<string> GetDashboardItemIds()
        {
            var act = new AlfaActionInfo
            {
                Name = ActionName.GetDashboardItemIds,
                Tag = null
            };

            ExecuteActionEvent(ActionEventName, act);
            // Returns an empty sequence, never null, when Tag is not a string collection.
            return act.Tag is not ICollection<string> coll ? Enumerable.Empty<string>() : coll;
        }

        private IEnumerable<string> GetDataSetNames()
        {
            var actionInfo = new AlfaActionInfo
            {
                Name = ActionName.ListDataSets
            };

            if (!ExecuteActionEvent(ActionEventName, actionInfo))
                return Enumerable.Empty<string>();
            return actionInfo.Tag as IEnumerable<string>;
        }

        /// <summary>
        /// Обрабатывает действия и взаимодействия клиентской стороны с дашбордом
        ///
        /// Данные действия и взаимодействия определены в классе Interaction
        /// </summary>
        /// <param name="ev"></param>
        public void HandleDashboardInteraction(PresentationEvent ev)
        {
            // Interactions answer through response parts and never request a rescan themselves.
            ev.NeedRescan = false;
            var buttonId = ev.ButtonId;
            switch (buttonId)
            {
                case Interaction.DashboardChanged:
                    // Ответ, полученный с клиентской стороны о том, что объект дашборда
                    // был изменен пользователем в режиме конфигурации
                    // Arg содержит bool - true, если были сделаны изменения, которые еще не сохранены в БД

                    if (bool.TryParse((string)ev.Arg, out var hasModifications))
                        _hasUnsavedChanges = hasModifications;
                    SetToolbarButtonsState();
                    var factory = GetDashboardFactory();
                    // No dashboard command is passed, so only the refreshed state goes to the
                    // client.
                    ev.ResponseParts.AddRange(factory.CreateUpdateModel(control, null));
                    return;

                case Interaction.DashboardSaved:

                    // Режим конфигурации сохранил дашборд
                    _hasUnsavedChanges = false;
                    SetToolbarButtonsState();
                    var f1 = GetDashboardFactory();
                    ev.ResponseParts.AddRange( f1.CreateUpdateModel(control, null));
                    break;

                case Interaction.Navigate:
                    // Команда навигации к объекту в приложении
                    var actionInfo = new AlfaActionInfo(ev.ButtonId, ButtonOperation.DevExpressDashboardBtnNavigate)
                    {
                        RescanAfterExecution = false,
                        Argument = ev.Arg
                    };

                    ExecuteActionEvent(ActionEventName, actionInfo);

                    // A navigation response is built only when the model put a non-empty reference
                    // in Tag and its actual instance exists. Otherwise an EmptyResponseModel is
                    // sent, so the client still gets a reply.
                    if (actionInfo.Tag is AlfaReference navTarget && !AlfaReference.IsNullOrEmpty(navTarget))
                    {
                        var actualInstance = ms.GetActualInstance(navTarget);
                        if (actualInstance != null)
                        {
                            var button = CreateDefaultNavigationButton(ms, actualInstance);
                            // The event is rewritten as an action for the default navigation
                            // button. The reference is set after SetButton, and the link below is
                            // built from ev.ActionInfo afterwards, so it carries navTarget.
                            ev.Type = PresentationEventType.Action;
                            ev.SubType = button.Operation;
                            ev.SetButton(button);
                            ev.ActionInfo.Reference = navTarget;

                            ApplicationLinkFactory.MakeNavigateToReferenceEvent(ev, navTarget, ms);
                            var navModel =
                                NavigateUrlModelFactory.Create(
                                    ApplicationLinkFactory.CreateViewNavigationLink(ms, ev.ActionInfo, string.Empty), NavigationTargetOptions.SameWindow);
                            ev.ResponseParts.Add(navModel);
                            ev.NeedRescan = false;
                            ev.ActionInfo.RescanAfterExecution = false;
                            return;
                        }
                    }

                    ev.ResponseParts.Add(EmptyResponseModel.Default);
                    break;
                default:
                    break;
            }
        }

       
        public void HandleDashboardClientRequest(PresentationEvent ev)

        {
            // An Arg that is not a dashboard request is ignored and no response part is added.
            var request = ev.Arg as DevExpressDashboardRequestModelBase;
            if (request == null)
                return;
            
            var requestType = request.RequestType;
            switch (requestType)
            {
                case "GetAvailableDashboardsInfo":

                    // Exactly one dashboard is offered, with DashboardName as both its id and its
                    // caption.
                    var dashboardInfo = new DevExpressDashboardInfo(DashboardName, DashboardName);
                    var responseModel = new DevExpressDashboardGetAvailableDashboardsInfoResponseModel(new[] { dashboardInfo });
                    ev.ResponseParts.Add(responseModel);
                    break;
                case "LoadDashboard":

                    string result = GetDasboard()?.ToString();

                    var responseModelLoadDashboard = new DevExpressDashboardLoadDashboardResponseModel(result);
                    ev.ResponseParts.Add(responseModelLoadDashboard);
                  
                    break;
                case "SaveDashboard":
                    var model = (DevExpressDashboardSaveDashboardRequestModel)request;
                    using (TextReader reader = new StringReader(model.SerializedDashboardContent))
                    {
                        // Malformed XML throws here, before anything is passed to the model for
                        // saving.
                        var doc = XDocument.Load(reader);
                        SaveDashboard(doc);

                        var dashboardSaveModel = new DevExpressDashboardSaveDashboardResponseModel();
                        ev.ResponseParts.Add(dashboardSaveModel);
                    }
                    break;
                case "DataLoading":
                    var loadModel = (DevExpressDashboardLoadDataRequestModel)request;
                    var loadedResult = GetDataSet(loadModel.DataSourceName)?.GetXml();
                    var dataSetModel = new DevExpressDashboardLoadDataResponseModel(loadedResult);
                    ev.ResponseParts.Add(dataSetModel);
                    break;
                    
                case "AddDashboard":
                    break;
                default:
                    // Request types not listed above are rejected with an exception instead of
                    // being ignored.
                    throw new AlfaSolutionException(string.Format(Tr.Translate("Unknown request type: '{0}'"), request.RequestType));
            }
            
            
          
        }

        /// <summary>
        /// Вызывается после нажатия пользователем кнопки действия на дашборде
        ///
        /// Данные действия определены в классе ActionName
        /// </summary>
        /// <param name="e"></param>
        public override void ExecuteEvent(PresentationEvent e)
        {
            var actionInfo = e.ActionInfo;

            // From this point on, a navigate action is handled under the interaction operation.
            if (actionInfo is {Operation: ButtonOperation.DevExpressDashboardBtnNavigate})
            {
                actionInfo.SetOperation(ButtonOperation.DevExpressDashboardInteraction);
            }

            // This handles the answer to that prompt. A positive answer sends one combined
            // save-and-switch command to the client. A negative answer falls through to the plain
            // View action below, which switches to view mode without saving.
            if (e.Type == PresentationEventType.Message_Close && "View" == actionInfo?.Button?.Name)
            {
                if (e.IsResultPositive)
                {
                    var responseParts = GetDashboardFactory().CreateUpdateModel(control, DashboardCommands.SaveDashboardAndSwitchToViewMode);
                    DashboardMode = DashboardPresentationMode.View;
                    e.ResponseParts.AddRange(responseParts);

                    e.NeedRescan = false;
                    if (actionInfo != null)
                        actionInfo.RescanAfterExecution = false;

                    return;
                }
            }

            // Only SaveDashboard, Configure and View buttons are handled on the dashboard itself.
            // All other actions go to the base implementation.
            if (_dashboardActions.Contains(actionInfo?.Button?.Name))
            {
                ExecuteDashboardAction(e);
                return;
            }

            base.ExecuteEvent(e);
        }

        

        ///  <summary>
        ///  Выполняет различные операции
        /// 
        /// В зависимости от аргумента Param возможны следующие действия:
        ///  -сохранить дашборд
        ///  -начать конфигурацию дашборда
        ///  -закончить конфигурацию дашборда
        /// </summary>
        /// <param name="e"></param>
        private void ExecuteDashboardAction(PresentationEvent e)
        {
            // Dashboard actions are carried out on the client through update models, so neither
            // the event nor the action triggers a rescan.
            e.NeedRescan = false;

            if (e.ActionInfo != null)
            {
                e.ActionInfo.RescanAfterExecution = false;
            }

            var factory = GetDashboardFactory();
            // ExecuteEvent calls this only after matching actionInfo.Button.Name, so ActionInfo
            // and Button are non-null here.
            var actionName = e.ActionInfo.Button.Name;

            switch (actionName)
            {
                case ActionName.SaveDashboard:
                    {
                        // Saving does not change the mode or the unsaved flag. The flag is cleared
                        // only by the dashboard_saved interaction.
                        var responseModelParts = factory.CreateUpdateModel(Control, DashboardCommands.SaveDashboard);
                        e.ResponseParts.AddRange(responseModelParts);
                        break;
                    }

                case ActionName.View:
                    {
                        DashboardMode = DashboardPresentationMode.View;
                        SetToolbarButtonsState();
                        var responseModelParts = factory.CreateUpdateModel(Control, DashboardCommands.SwitchToViewMode);

                        e.ResponseParts.AddRange(responseModelParts);
                        break;

                    }
                case ActionName.Configure:
                    {
                        DashboardMode = DashboardPresentationMode.Edit;
                        SetToolbarButtonsState();
                        var responseModelParts = factory.CreateUpdateModel(Control, DashboardCommands.SwitchToEditMode);
                        e.ResponseParts.AddRange(responseModelParts);
                        break;
                    }
            }
        }

        private DevExpDashboardModelFactory GetDashboardFactory()
        {
            // The factory comes from the service container on every call. If it is not registered,
            // this throws.
            return ms.ServiceProvider.GetRequiredService<DevExpDashboardModelFactory>();
        }

        /// <summary>
        /// Переопределение умалчиваемой реализации.
        /// На разных представлениях DevExpress Dashboard достпен свой набор форматов экспорта.
        /// </summary>
        /// <returns></returns>
        protected override AlfaStrArray GetExportFormatTypes()
        {
            // Export formats exist only in view mode. In edit mode null is returned.
            if (DashboardMode != DashboardPresentationMode.View)
                return null;

            var list = new AlfaStrArray();
            // The entry has the form "caption|extension".
            list.Add(Tr.Translate("Adobe PDF") + "|.pdf");
            return list;
        }

       

        private void SetToolbarButtonsState()
        {
            // View is shown only in edit mode and Configure only in view mode, so exactly one of
            // the two is visible. Each is enabled exactly when it is visible.
            var viewBtn = FindButtonByName("View");
            if (viewBtn != null)
            {
                bool enabled = DashboardMode == DashboardPresentationMode.Edit;
                viewBtn.Enabled = enabled;
                viewBtn.Visible = enabled;
            }

            var configBtn = FindButtonByName("Configure");
            
            if (configBtn != null)
            {
                bool enabled = DashboardMode == DashboardPresentationMode.View;
                configBtn.Enabled = enabled;
                configBtn.Visible = enabled;
            }

            var saveBtn = FindButtonByName("SaveDashboard");
            
            if (saveBtn != null)
            {
                bool show = DashboardMode == DashboardPresentationMode.Edit;
                saveBtn.Visible = show;
                // Save is visible in edit mode but enabled only while there are unsaved changes.
                bool enable = show && _hasUnsavedChanges;
                saveBtn.Enabled = enable;
            }
        }
        
        public override bool IsExportPageSizeSupported(AlfaExportDocumentPageSizeManager.PageSizeDef aPageSizeDef)
        {
            // Every page size except Custom is accepted for export.
            return aPageSizeDef.PaperKind != System.Drawing.Printing.PaperKind.Custom;
        }
    }
}
