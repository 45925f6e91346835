/*
 * Holds platform UI switches: which menus are shown, which selection modes are on and which
 * designer modules may be expanded. Each flag starts at a hard-coded default. Init then looks up
 * the "PlatformConfiguration" XML definition through the model source's view manager and hands
 * each AlfaPlatformConfiguration element to ReadXml, which overwrites flags from attributes of the
 * same name. Callers read the result through the properties or through HasExpandModule, which maps
 * a designer type to its flag. Load errors are logged and swallowed, so a missing or bad
 * definition leaves the defaults, or any values already read, in place.
 */
using System;
using System.Xml;
using System.IO;

using AlfaCore.Design;
using QuanoLix;
using QuanoLix.Utilities;

namespace AlfaCore
{
	public class AlfaPlatformConfiguration
    {
        /// <summary>
        /// Off by default, unlike the menu and mode flags. It is set from the
        /// ShowViewDescriptionInHeader attribute.
        /// </summary>
        private bool bShowViewDescriptionInHeader = false;

        /// <summary>
        /// Both selection modes default to on. ReadXml sets them from SelectBusinessGraphicMode and
        /// SelectDiagramMode.
        /// </summary>
        private bool bSelectBGMode = true;
		private bool bSelectDgrmMode = true;

        /// <summary>
        /// Menu flags default to shown. Each is overwritten only when its matching attribute is
        /// present and parses as a boolean.
        /// </summary>
        private bool bShowPersonalInfoMenu = true;
        private bool bShowUserSettingsMenu = true;
        private bool bShowProfileMenu = true;
        private bool bShowProfileSelfAdminMenu = true;

        /// <summary>
        /// Module expansion flags all default to true except import/export, which starts false.
        /// </summary>
        private bool bExpand_ADIF = true;
        private bool bExpand_Reports = true;
        private bool bExpand_ClassModel = true;
        private bool bExpand_Questionary = true;
        private bool bExpand_Workflows = true;
        private bool bExpand_Functions = true;
        private bool bExpand_Admin = true;
        private bool bExpand_Diagram = true;
        private bool bExpand_ImpExp = false;

        /// <summary>
        /// Leaves every flag at its field default; Init must be called to apply the stored
        /// configuration.
        /// </summary>
        public AlfaPlatformConfiguration()
		{
        }

        /// <summary>
        /// Types without a case return true. bExpand_ImpExp has no case here, so it is reachable
        /// only through Expand_ImpExp.
        /// </summary>
        public bool HasExpandModule(ExpandModule.Types aModule)
        {
            switch (aModule)
            {
               case ExpandModule.Types.ADIFDesigner: return bExpand_ADIF;
               case ExpandModule.Types.AdminDesigner: return bExpand_Admin;
               case ExpandModule.Types.ClassDesigner: return bExpand_ClassModel;
               case ExpandModule.Types.DiagramDesigner: return bExpand_Diagram;
               case ExpandModule.Types.FunctionDesinger: return bExpand_Functions;
               case ExpandModule.Types.ReportDesigner: return bExpand_Reports;
               case ExpandModule.Types.WFDesigner: return bExpand_Workflows;
               case ExpandModule.Types.SRVDesigner: return bExpand_Questionary;
               default: return true;
            }
        }

        /// <summary>
        /// Plain accessor. A later Init or ReadXml replaces a value set here whenever the attribute
        /// is present.
        /// </summary>
        public bool SelectBusinessGraphicMode
        {
            get
            {
                return bSelectBGMode;
            }
            set
            {
                bSelectBGMode = value;
            }
        }

        /// <summary>
        /// Default true; set from the SelectDiagramMode attribute.
        /// </summary>
        public bool SelectDiagramMode
        {
            get
            {
                return bSelectDgrmMode;
            }
            set
            {
                bSelectDgrmMode = value;
            }
        }

        /// <summary>
        /// The setter changes only this instance; nothing in this class writes values back to the
        /// stored XML.
        /// </summary>
        public bool ShowProfileMenu
        {
            get
            {
                return bShowProfileMenu;
            }
            set
            {
                bShowProfileMenu = value;
            }
        }

        /// <summary>
        /// Default true; set from the ShowProfileSelfAdminMenu attribute.
        /// </summary>
        public bool ShowProfileSelfAdminMenu
        {
            get
            {
                return bShowProfileSelfAdminMenu;
            }
            set
            {
                bShowProfileSelfAdminMenu = value;
            }
        }

        /// <summary>
        /// Default true; set from the ShowUserSettingsMenu attribute.
        /// </summary>
        public bool ShowUserSettingsMenu
        {
            get
            {
                return bShowUserSettingsMenu;
            }
            set
            {
                bShowUserSettingsMenu = value;
            }
        }

        /// <summary>
        /// Default true; set from the ShowPersonalInfoMenu attribute.
        /// </summary>
        public bool ShowPersonalInfoMenu
        {
            get
            {
                return bShowPersonalInfoMenu;
            }
            set
            {
                bShowPersonalInfoMenu = value;
            }
        }
        /// <summary>
        /// Default false; set from the ShowViewDescriptionInHeader attribute.
        /// </summary>
        public bool ShowViewDescriptionInHeader
        {
            get
            {
                return bShowViewDescriptionInHeader;
            }
            set
            {
                bShowViewDescriptionInHeader = value;
            }
        }
        /// <summary>
        /// HasExpandModule returns this for ADIFDesigner.
        /// </summary>
        public bool Expand_ADIF
        {
            get
            {
                return bExpand_ADIF;
            }
            set
            {
                bExpand_ADIF = value;
            }
        }

        /// <summary>
        /// HasExpandModule returns this for ReportDesigner.
        /// </summary>
        public bool Expand_Reports
        {
            get
            {
                return bExpand_Reports;
            }
            set
            {
                bExpand_Reports = value;
            }
        }

        /// <summary>
        /// HasExpandModule returns this for ClassDesigner.
        /// </summary>
        public bool Expand_ClassModel
        {
            get
            {
                return bExpand_ClassModel;
            }
            set
            {
                bExpand_ClassModel = value;
            }
        }

        /// <summary>
        /// HasExpandModule returns this for SRVDesigner.
        /// </summary>
        public bool Expand_Questionary
        {
            get
            {
                return bExpand_Questionary;
            }
            set
            {
                bExpand_Questionary = value;
            }
        }

        /// <summary>
        /// HasExpandModule returns this for WFDesigner.
        /// </summary>
        public bool Expand_Workflows
        {
            get
            {
                return bExpand_Workflows;
            }
            set
            {
                bExpand_Workflows = value;
            }
        }

        /// <summary>
        /// HasExpandModule returns this for DiagramDesigner.
        /// </summary>
        public bool Expand_Diagram
        {
            get
            {
                return bExpand_Diagram;
            }
            set
            {
                bExpand_Diagram = value;
            }
        }

        /// <summary>
        /// HasExpandModule returns this for FunctionDesinger.
        /// </summary>
        public bool Expand_Functions
        {
            get
            {
                return bExpand_Functions;
            }
            set
            {
                bExpand_Functions = value;
            }
        }

        /// <summary>
        /// HasExpandModule returns this for AdminDesigner.
        /// </summary>
        public bool Expand_Admin
        {
            get
            {
                return bExpand_Admin;
            }
            set
            {
                bExpand_Admin = value;
            }
        }

        /// <summary>
        /// Defaults to false, and HasExpandModule does not consult it.
        /// </summary>
        public bool Expand_ImpExp
        {
            get
            {
                return bExpand_ImpExp;
            }
            set
            {
                bExpand_ImpExp = value;
            }
        }

        /// <summary>
        /// If the definition is missing or its XML is empty, the method returns early and every
        /// flag stays as it was.
        /// </summary>
        public void Init(AlfaModelSource aMS)
        {
            MemoryStream mstream = null;
            try
            {
                AlfaXmlObject xobj = aMS.ViewManager.GetXmlObjectDef("PlatformConfiguration");
                if (xobj == null)
                {
                    return;
                }
                string xml = xobj.XmlDef;
                if (xml.IsEmptyOrNull())
                {
                    return;
                }
                // The XML string is copied into a MemoryStream so that an XmlTextReader can read
                // it. Rewinding to position 0 is required; otherwise the reader starts at the end
                // and sees nothing.
                mstream = new MemoryStream();
                StreamWriter mwriter = new StreamWriter(mstream);
                mwriter.Write(xml);
                mwriter.Flush();
                mstream.Position = 0;

                XmlTextReader reader = new XmlTextReader(mstream);
                // With no resolver, external DTDs or entities referenced by the XML are not
                // fetched.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                // Every element with this name is read, so if there are several,
                                // attributes on later ones override earlier values.
                                if (reader.Name == "AlfaPlatformConfiguration")
                                {
                                    ReadXml(reader);
                                }
                                break;
                            }
                        case XmlNodeType.EndElement:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including malformed XML, is logged at debug level and not rethrown.
                // Flags set before the failure keep their new values.
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
            }
            finally
            {
                // mstream is still null when the method returned before creating it, so it is
                // checked here.
                if (mstream != null)
                {
                    mstream.Close();
                }
            }
        }

        /// <summary>
        /// Reads the flag attributes of the element under the reader and then moves past that
        /// element. Names are compared case-sensitively, and unknown attributes are ignored. Values
        /// are lower-cased before XmlConvert.ToBoolean, so "True", "TRUE", "1" and "0" are all
        /// accepted. A value such as "yes" throws FormatException, which is logged; only that flag
        /// stays unchanged and the remaining attributes are still processed.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // The count is taken while the reader is still on the element, before it moves to any
            // attribute.
            int count = reader.AttributeCount;
            for (int i = 0; i < count; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name.Equals("SelectBusinessGraphicMode"))
                {
                    try
                    {
                        // Each attribute has its own try block, so one unparsable value does not
                        // stop the others.
                        bSelectBGMode = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("SelectDiagramMode"))
                {
                    try
                    {
                        bSelectDgrmMode = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("ShowProfileMenu"))
                {
                    try
                    {
                        bShowProfileMenu = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("ShowProfileSelfAdminMenu"))
                {
                    try
                    {
                        bShowProfileSelfAdminMenu = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("ShowPersonalInfoMenu"))
                {
                    try
                    {
                        bShowPersonalInfoMenu = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("ShowUserSettingsMenu"))
                {
                    try
                    {
                        bShowUserSettingsMenu = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("ShowViewDescriptionInHeader"))
                {
                    try
                    {
                        bShowViewDescriptionInHeader = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("Expand_ADIF"))
                {
                    try
                    {
                        bExpand_ADIF = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("Expand_Reports"))
                {
                    try
                    {
                        bExpand_Reports = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("Expand_ClassModel"))
                {
                    try
                    {
                        bExpand_ClassModel = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("Expand_Questionary"))
                {
                    try
                    {
                        bExpand_Questionary = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("Expand_Workflows"))
                {
                    try
                    {
                        bExpand_Workflows = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("Expand_ImpExp"))
                {
                    try
                    {
                        bExpand_ImpExp = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("Expand_Admin"))
                {
                    try
                    {
                        bExpand_Admin = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("Expand_Functions"))
                {
                    try
                    {
                        bExpand_Functions = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
                else if (reader.Name.Equals("Expand_Diagram"))
                {
                    try
                    {
                        bExpand_Diagram = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                    }
                    catch (Exception E)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, E.Message, E);
                    }
                }
            }
            // Moves the reader back from the last attribute to the element, so IsEmptyElement
            // describes the element itself.
            reader.MoveToElement();

            // A self-closing element has nothing more to read. Otherwise the reader advances to
            // the first end-element node, which for an element without children is its own closing
            // tag. Init's loop then resumes after it.
            if (!reader.IsEmptyElement)
            {

                while (reader.Read())
                {

                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                }
            }
        }
    }
}
