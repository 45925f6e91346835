/*
 * Turns a page event whose target reads "type|view" into an action event that opens a configured
 * assistant or a wizard design session on a temporary instance. StartAssistant resolves the owner
 * by type, loads the assistant definitions, and fills in the event's ActionInfo according to the
 * assistant's view type. It stores the owner under the same Globals key that the designer uses.
 * The remaining methods check a decrypted URL query for design-page keys, and read, create or
 * delete ALFA_DESIGN_TMP rows keyed by a CONTEXTARGS value.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor;
using Microsoft.Extensions.Primitives;

namespace PrideRen.Helpers
{
    public static class DesignAssistantHelper
    {
        /// <summary>
        /// Query key whose presence alone marks a design-page login flow.
        /// </summary>
        private static string evntIsDesignPage = "IsDesignPage";

        /// <summary>
        /// Public static fields rather than constants, so other code can read them and could
        /// reassign them at run time.
        /// </summary>
        public static string ParamUserName = "UserName";
        public static string ButtonName = "btnStartAssistant";
        public static string ParamContextArgs = "ContextArgs";
        public static string DesignTMPClass = "ALFA_DESIGN_TMP";
        public static string Runtime_Application = "Design_RunApplication";
        public static string Userprofile = "UserProfile";

        public static void StartAssistant(PresentationEvent e, AlfaPresentationApp App)
        {
            // The target must give exactly two parts separated by '|', e.g. "Report|Sales" gives
            // type "Report" and view "Sales"; any other count makes the call return without doing
            // anything.
            AlfaStrArray contexts = new AlfaStrArray(e.HtmlOperation.Target, "|");

            if (contexts.Count != 2)
                return;

            string type = contexts[0];
            string view = contexts[1];

            IAssistantOwner owner = null;
            // Unknown types leave the owner null and end in the "not defined" exception below; the
            // two resource-bundle types resolve the same way.
            switch (type)
            {
                case "XmlObject":
                    owner = App.ModelSource.ViewManager.GetXmlObjectDef(view);
                    break;
                case "ADIFScheme":
                    owner = ADIF_SchemeManager.ReadScheme(App.ModelSource.Context, view);
                    break;
                case "Report":
                    owner = App.ModelSource.ReportManager.GetReport(view);
                    break;
                case "OASResourceBundleSet":
                case "ResourceBundleSetGrid":
                    owner = App.ModelSource.ResourceBundleManager.GetResourceBundleInfo(view);
                    break;
            }

            if (owner == null)
            {
                throw new AlfaSolutionException(
                    string.Format(Tr.Translate("The assistant owner {0} is not defined."), view)
                );
            }

            if (string.IsNullOrWhiteSpace(owner.Assistant))
            {
                throw new AlfaSolutionException(Tr.Translate("Assistant is not defined"));
            }

            var assiManager = new AlfaAssistantManager(App.ModelSource);
            // The assistant list is read from the database on every call before it is searched by
            // name.
            assiManager.ReadFromDatabase();
            AlfaAssistant assistant = assiManager.Assistans.FindByName(owner.Assistant);
            if (assistant == null)
            {
                throw new AlfaSolutionException(
                    string.Format(Tr.Translate("The {0} assistant has not been found."), owner.Assistant)
                );
            }

            switch (assistant.ViewType)
            {
                case AlfaAssistant.ViewTypes.Editor:
                    {
                        AlfaViewDef ev = App.ModelSource.ViewManager.GetEditViewDef(assistant.View);
                        if (ev == null)
                        {
                            throw new AlfaSolutionException(
                                string.Format(
                                    Tr.Translate("Assistant {0} with the view {1} has not been found."),
                                    assistant.Name,
                                    assistant.ViewType.ToString() + ":" + assistant.View
                                )
                            );
                        }

                        AlfaClass evClass = App.ModelSource.FindClassByName(ev.ClassName);
                        if (evClass == null)
                            throw new AlfaException(
                                string.Format(Tr.Translate("Class {0} has not been found."), ev.ClassName)
                            );

                        // Rewrites the incoming event in place into an Edit action that
                        // runs in a transaction on a temporary instance and closes afterwards.
                        e.Type = PresentationEventType.Action;
                        e.SubType = ButtonOperation.Edit;
                        // The edit runs in a transaction, opens for editing right after creation,
                        // and closes afterwards.
                        AlfaButton button = new AlfaButton(ButtonOperation.Edit);
                        button.Transaction = true;
                        button.Name = ButtonName;
                        button.EditAfterCreate = true;
                        button.Operation = ButtonOperation.Edit;
                        e.ActionInfo = new AlfaActionInfo(button);
                        AlfaInstance tmpInstance1 = App.ModelSource.CreateTmpInstance(evClass);
                        e.ActionInfo.Instance = tmpInstance1;
                        e.ActionInfo.View = assistant.View;
                        e.ActionInfo.NextOperation = ButtonOperation.Close;
                        App.Globals["ASSISTANT_OWNER"] = owner;
                        break;
                    }
                case AlfaAssistant.ViewTypes.Wizard:
                    {
                        AlfaWizardDef wizard = App.ModelSource.ViewManager.GetWizardDef(assistant.View);
                        if (wizard == null)
                        {
                            throw new AlfaSolutionException(
                                string.Format(
                                    Tr.Translate("Assistant {0} with the view {1} has not been found."),
                                    assistant.Name,
                                    assistant.ViewType.ToString() + ":" + assistant.View
                                )
                            );
                        }

                        AlfaClass wizClass = App.ModelSource.FindClassByName(wizard.ClassName);
                        if (wizClass == null)
                        {
                            throw new AlfaException(
                                string.Format(Tr.Translate("Class {0} has not been found."), wizard.ClassName)
                            );
                        }

                        var button = new AlfaButton
                        {
                            Name = ButtonName,
                            Operation = ButtonOperation.WizardEdit,
                            Transaction = true
                        };

                        // The wizard ActionInfo is built through a separate event constructed with
                        // the button. Only that ActionInfo, with a "Wizard:" prefix on the view,
                        // is handed to the incoming event.
                        PresentationEvent wizEvent = new PresentationEvent(App, button)
                        {
                            Type = PresentationEventType.Action,
                            SubType = ButtonOperation.WizardEdit
                        };

                        AlfaInstance tmpInstance2 = App.ModelSource.CreateTmpInstance(wizClass);
                        wizEvent.ActionInfo.Instance = tmpInstance2;
                        wizEvent.ActionInfo.View = "Wizard:" + assistant.View;
                        wizEvent.ActionInfo.NextOperation = ButtonOperation.Close;
                        e.ActionInfo = wizEvent.ActionInfo;
                        App.Globals["ASSISTANT_OWNER"] = owner;
                        break;
                    }

                default:
                    // Any view type other than Editor or Wizard throws, so a new type needs its
                    // own case here.
                    throw new AlfaSolutionException(
                        string.Format(
                            Tr.Translate("Cannot create Assistant {0} View {1}."),
                            assistant.Name,
                            assistant.ViewType.ToString() + ":" + assistant.View
                        )
                    );
            }
        }

        public static void StartObjectDesign(PresentationEvent e, AlfaPresentationApp App)
        {
            // Uses the same "type|view" target format as StartAssistant, and also returns silently
            // when the part count is not two.
            AlfaStrArray designObject = new AlfaStrArray(e.HtmlOperation.Target, "|");

            if (designObject.Count != 2)
                return;

            string type = designObject[0];
            string view = designObject[1];

            if (type == "Wizard")
            {
                AlfaWizardDef wizard = App.ModelSource.ViewManager.GetWizardDef(view);
                if (wizard == null)
                {
                    throw new AlfaSolutionException(
                        string.Format(Tr.Translate("{0} {1} has not been found."), type, view)
                    );
                }

                AlfaClass wizClass = App.ModelSource.FindClassByName(wizard.ClassName);
                if (wizClass == null)
                {
                    throw new AlfaException(
                        string.Format(Tr.Translate("Class {0} has not been found."), wizard.ClassName)
                    );
                }

                // Unlike the assistant wizard, the design session runs without a transaction and
                // opens in CustomizeWizard test mode.
                var button = new AlfaButton
                {
                    Name = ButtonName,
                    Operation = ButtonOperation.WizardEdit,
                    Transaction = false
                };

                e.Type = PresentationEventType.Action;
                e.SubType = ButtonOperation.WizardEdit;
                e.ActionInfo = new AlfaActionInfo(button);
                AlfaInstance tmpInstance = App.ModelSource.CreateTmpInstance(wizClass);
                e.ActionInfo.Instance = tmpInstance;
                // The view is built from the definition's Name, not from the requested view
                // string.
                e.ActionInfo.View = "Wizard:" + wizard.Name;
                e.ActionInfo.NextOperation = ButtonOperation.Close;
                e.TestMode = AlfaViewTestMode.CustomizeWizard;
            }
            else
            {
                // Every type except "Wizard" is rejected with an exception.
                throw new AlfaException(
                    string.Format(Tr.Translate("Deign of the {0} {1} is not supported."), type, view)
                );
            }
        }

        public static bool IsDesignPageLoginFlow(string urlQuery, AlfaUrlManager urlManager)
        {
            if (string.IsNullOrWhiteSpace(urlQuery))
                return false;

            Dictionary<string, StringValues> queryDecrypted = urlManager.DecryptAndParseQueryString(urlQuery);

            // Only the presence of the key counts; its value is ignored. A blank query or a failed
            // decrypt gives false.
            if (queryDecrypted == null || queryDecrypted.ContainsKey(evntIsDesignPage) == false)
                return false;

            return true;
        }

        public static string GetDesignPageParameters(string urlQuery, AlfaUrlManager urlManager, string param)
        {
            Dictionary<string, StringValues> queryDecrypted = ParseUrlQuery(urlQuery, urlManager);

            if (!queryDecrypted.ContainsKey(param))
                return string.Empty;

            // StringValues converts to a string by joining several values with commas, e.g. "a"
            // and "b" give "a,b"; a missing key gives an empty string.
            return (string)queryDecrypted[param];
        }

        private static Dictionary<string, StringValues> ParseUrlQuery(string urlQuery, AlfaUrlManager urlManager)
        {
            // A blank query or a null parse result becomes an empty dictionary, so callers never
            // receive null.
            if (string.IsNullOrWhiteSpace(urlQuery))
                return new();

            return urlManager.DecryptAndParseQueryString(urlQuery) ?? new();
        }

        public static bool CheckDesignFlowContextArgsValidity(AlfaModelSource ms, string designGuid)
        {
            bool rValid = false;
            var designTmpSql = new AlfaSql(DesignTMPClass, "CONTEXTARGS");
            // Each single quote in the GUID is doubled before it is embedded in the quoted
            // literal; a null GUID yields an empty literal.
            designTmpSql.Where = "(AND CONTEXTARGS = '" + designGuid?.Replace("'", "''") + "')";
            // The value counts as valid only when no row already holds it.
            if( ms.GetDataSet(designTmpSql).GetRowsCount() == 0 )
            {
                rValid = true;
            }

            return rValid;
        }

        public static void DeleteDesignFlowContextArgs(AlfaModelSource ms, string designGuid)
        {
            var designTmpSql = new AlfaDeleteSql(DesignTMPClass);
            designTmpSql.Where = "(AND CONTEXTARGS = '" + designGuid?.Replace("'", "''") + "')";
            ms.ExecuteCommandSqlDirect(designTmpSql, true);
        }

        public static void CreateDesignFlowContextArgs(AlfaModelSource ms, string designGuid)
        {
            AlfaClass designTmpClass = ms.FindClassByName(DesignTMPClass);
            if (designTmpClass == null)
            {
                throw new AlfaCoreException(Tr.Translate("The class has not been found: ") + DesignTMPClass);
            }
            // The instance is created, or fetched for update when the class has a reference,
            // inside an in-memory transaction.
            ms.StartInMemoryTransaction(true);
            bool btrDone = false;

            try
            {
                AlfaInstance instance = null;
                if (designTmpClass.Reference.IsEmpty)
                {
                    instance = ms.CreateInstance(designTmpClass);
                }
                else
                {
                    instance = ms.GetInstanceForUpdate(designTmpClass.Reference);
                }

                if (instance == null)
                {
                    throw new AlfaCoreException(Tr.Translate("Cannot save details."));
                }

                instance.PutValue("CONTEXTARGS", designGuid);

                btrDone = true;
            }
            finally
            {
                // btrDone is true only if the value was written, so any exception above reaches
                // EndInMemoryTransaction with false.
                ms.EndInMemoryTransaction(btrDone, false);
            }
        }
    }
}
