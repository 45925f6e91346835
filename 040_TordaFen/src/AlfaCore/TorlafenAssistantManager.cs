/*
 * Holds the assistants defined for a model source and prepares the start of one of them.
 * ReadFromDatabase loads the list from the stored XML object named "AssistantManager", which
 * ReadXml parses, and WriteXml writes it back in the same shape. PreprocessStartAssistant resolves
 * an owner's assistant to its editor view or wizard, copies that definition's assembly name and
 * class into this code handler, and, when both are set, runs the PreprocessStartAssistant method
 * descriptor through the code executor and returns its ErrorState. ManualParametersEnabled and
 * GetDisplayName answer name lookups against the loaded list.
 */
using QuanoLix;
using System;
using System.Xml;

namespace AlfaCore
{
    public class AlfaAssistantManager : AlfaCodeHandler, IAlfaXmlSerializable
    {
        public const string XMLTAG = "AssistantManager";

        /// <summary>
        /// Filled by ReadXml and cleared at the start of ReadFromDatabase, so reloading does not
        /// duplicate entries.
        /// </summary>
        public AlfaAssistantArray Assistans = new AlfaAssistantArray();
        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }
        public AlfaModelSource MS;
        /// <summary>
        /// Created lazily by GetExecutableMethods; PreprocessStartAssistant passes its MethodInfo
        /// to the code executor.
        /// </summary>
        protected AlfaMethod _methodPreprocessStartAssistant;

        public const string XMLOBJECT = "AssistantManager";

        public AlfaAssistantManager(AlfaModelSource aMS)
        {
            MS = aMS;
        }

        public void ReadFromDatabase()
        {
            Assistans.Clear();

            // With no such XML object, the list stays empty after the Clear above.
            AlfaXmlObject assistmanDef = MS.ViewManager.GetXmlObjectDef(XMLOBJECT);
            if (assistmanDef != null)
            {
                XmlSerializableUtils.ReadXml(this, XMLOBJECT, assistmanDef.XmlDef);
            }
        }

        public override AlfaMethodArray GetExecutableMethods()
        {
            AlfaMethodArray executableMethods = new AlfaMethodArray();
            // The method descriptor is created once and reused, so each call returns the same
            // TorlafenMethod instance.
            if (_methodPreprocessStartAssistant == null)
            {
                _methodPreprocessStartAssistant = new AlfaMethod();
                _methodPreprocessStartAssistant.Name = "PreprocessStartAssistant";
                _methodPreprocessStartAssistant.Type = "";
            }
            executableMethods.Add(_methodPreprocessStartAssistant);
            return executableMethods;
        }
        public ErrorState PreprocessStartAssistant(IAssistantOwner owner)
        {
            ErrorState result;
            // A missing assistant name is a core error, while a name not in the list or an
            // unusable view is a solution error.
            if (String.IsNullOrEmpty(owner.Assistant))
            {
                throw new AlfaCoreException(Tr.Translate("Assistant not defined."));
            }
            AlfaAssistant assist = this.Assistans.FindByName(owner.Assistant);
            if (assist == null)
            {
                throw new AlfaSolutionException(String.Format(Tr.Translate("The {0} assistant has not been found."), owner.Assistant));
            }
            // Only Editor and Wizard assistants can start, and each overwrites the assembly name
            // and class that a previous call left on this handler.
            switch (assist.ViewType)
            {
                case AlfaAssistant.ViewTypes.Editor:
                    AlfaViewDef viewDef = this.MS.ViewManager.GetEditViewDef(assist.View);
                    if (viewDef == null)
                    {
                        // Puts the assistant name first and then the view as type and name, e.g.
                        // "Editor:Contacts".
                        throw new AlfaSolutionException(String.Format(Tr.Translate("The view {1} in the assistant {0} has not been found."), assist.Name, assist.ViewType.ToString() + ":" + assist.View));
                    }
                    this.AssemblyName = viewDef.AssemblyName;
                    this.AssemblyClass = viewDef.AssemblyClass;
                    break;
                case AlfaAssistant.ViewTypes.Wizard:
                    AlfaWizardDef wizardDef = this.MS.ViewManager.GetWizardDef(assist.View);
                    if (wizardDef == null)
                    {
                        throw new AlfaSolutionException(String.Format(Tr.Translate("The view {1} in the assistant {0} has not been found."), assist.Name, assist.ViewType.ToString() + ":" + assist.View));
                    }
                    this.AssemblyName = wizardDef.AssemblyName;
                    this.AssemblyClass = wizardDef.AssemblyClass;
                    break;
                default:
                    throw new AlfaSolutionException(String.Format(Tr.Translate("The view in the assistant {0} has not been defined."), assist.Name));
            }
            result = new ErrorState();
            // Without both an assembly name and a class there is no code to run, so an empty
            // ErrorState is returned.
            if (String.IsNullOrWhiteSpace(AssemblyName) || String.IsNullOrWhiteSpace(AssemblyClass))
            {
                return result;
            }
            // The executor is set up from the model's assembly manager, then GetExecutableMethods
            // makes sure the descriptor exists before Execute uses it.
            InitCodeExecutor(MS.AssemblyManager);
            GetExecutableMethods();
            if (this._methodPreprocessStartAssistant != null)
            {
                //method = "PreprocessStartAssistant"
                object[] parameters = new object[1];
                parameters[0] = owner;
                // The owner is the only argument; a return value that is not an ErrorState becomes
                // null through the as cast and is replaced by an empty ErrorState below.
                result = CodeExecutor.Execute(MS.Context, _methodPreprocessStartAssistant.MethodInfo, parameters, typeof(ErrorState)) as ErrorState;
                // An error returned without a message gets a default confirmation question about
                // changing an ADIF scheme.
                if (result != null && result.Error != AppError.None && String.IsNullOrWhiteSpace(result.Message))
                {
                    result.Message = Tr.Translate("Modifying an existing ADIF scheme using an assistant may make the ADIF scheme unusable. Are you sure that you want to modify the ADIF scheme via the assistant?");
                }
            }
            if (result == null)
            {
                result = new ErrorState();
            }
            return result;
        }

        public void ReadXml(XmlReader xmlReader)
        {
            // Expects the reader on the manager's start element; a self-closing one holds no
            // assistants.
            if (xmlReader.IsEmptyElement)
                return;
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Elements with other names are skipped, and each Assistant element is
                        // read from its attributes alone.
                        if (xmlReader.Name == AlfaAssistant.XMLTAG)
                        {
                            AlfaAssistant assist = new AlfaAssistant();
                            assist.ReadXml(xmlReader);
                            Assistans.Add(assist);
                        }
                        break;
                    // The first end tag stops reading, which is the manager's own as long as
                    // Assistant elements have no end tag of their own.
                    case XmlNodeType.EndElement:
                        // End of element reached
                        return;
                    default:
                        break;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(AlfaAssistantManager.XMLTAG);
            for (int i = 0; i < Assistans.Count; i++)
            {
                Assistans[i].WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Return if Allow manual define parameters
        /// Used advanced editor
        /// </summary>
        /// <param name="anAssistantName"></param>
        /// <returns></returns>
        public bool ManualParametersEnabled(string anAssistantName)
        {
            // No name, or a name not in the list, allows manual parameters; only a found assistant
            // can turn them off through its flag.
            if (string.IsNullOrEmpty(anAssistantName))
            {
                return true;
            }

            AlfaAssistant assist = Assistans.FindByName(anAssistantName);
            return assist == null || assist.EnableManualParameter;
        }

        public string GetDisplayName(string anAssistantName)
        {
            // Prefers the caption, then the name; an empty string comes back for no name, an
            // unknown name, or an assistant whose caption and name are both blank.
            string result = string.Empty;
            if (string.IsNullOrEmpty(anAssistantName))
            {
                return result;
            }

            AlfaAssistant assist = Assistans.FindByName(anAssistantName);
            if (assist == null)
            {
                return result;
            }

            if (!string.IsNullOrWhiteSpace(assist.Caption))
            {
                result = assist.Caption;
            }
            else if (!string.IsNullOrWhiteSpace(assist.Name))
            {
                result = assist.Name;
            }
            return result;
        }
    }
}
