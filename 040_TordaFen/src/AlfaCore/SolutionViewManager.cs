/*
 * Loads per-view tab rules and the names of optional external methods from an XML definition
 * stored under the name "SolutionViewManager", then answers lookups against them. Init stores the
 * model source and calls ReadManagerDef, which parses the XML into the method list and an entry
 * table and then sets up the inherited code executor. GetTabDataSet runs the configured
 * "GetViewTabDataSet" method through that executor, and HasEntry checks whether a class/view pair,
 * and optionally a user profile, has a custom tab entry. ViewTabEntry holds one such entry and
 * reads its own element.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;

namespace AlfaCore
{
    public class SolutionViewManager : AlfaCodeHandler
    {
        #region Private fields
        /// <summary>
        /// Model source set by Init; ReadManagerDef and GetTabDataSet dereference it, so Init must
        /// run before either.
        /// </summary>
        private AlfaModelSource ms = null;
        private AlfaMethodArray methods = new AlfaMethodArray();
        /// <summary>
        /// Maps a "Class|View" key to its ViewTabEntry, e.g. Class="Application", View="Overview"
        /// gives "Application|Overview".
        /// </summary>
        private Hashtable entries= new Hashtable();
        #endregion

        #region Constructor
        public   SolutionViewManager()
        {
        }
        #endregion

        #region Public methods

        public void Init(AlfaModelSource aMS)
        {
            ms = aMS;
            ReadManagerDef();
        }

        /// <summary>
        /// Returns the live list that ReadXml clears and refills, not a copy.
        /// </summary>
        public override AlfaMethodArray GetExecutableMethods()
        {
            return methods;
        }

        public void ReadManagerDef()
        {
            try
            {
                // When there is no stored definition or its text is empty, the early returns leave
                // the method before InitCodeExecutor, so no executor is set up; only an exception
                // thrown while parsing still falls through to it.
                AlfaXmlObject locDef = this.ms.ViewManager.GetXmlObjectDef("SolutionViewManager");
                if (locDef == null)
                    return;
                string xmlDef = locDef.XmlDef;
                if (xmlDef.IsEmptyOrNull())
                    return;

                // This local MemoryStream shadows the model-source field, which is why the code
                // below reaches the field through this.ms.
                MemoryStream ms = null;
                StreamWriter sw = null;
                XmlTextReader reader = null;
                ms = new MemoryStream();
                sw = new StreamWriter(ms);
                sw.Write(xmlDef);
                sw.Flush();

                ms.Position = 0;
                reader = new XmlTextReader(ms);
                reader.XmlResolver = null;
                // Only the first level is handled here; the SolutionViewManager element hands the
                // reader to ReadXml, which consumes its children.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            if (reader.Name == "SolutionViewManager")
                                ReadXml(reader);
                            break;

                        case System.Xml.XmlNodeType.EndElement:
                            break;

                    }
                }
                ms.Close();
                sw.Close();
                reader.Close();
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex, false);
            }
            // The executor is set up from the assembly name and class that ReadXml may have just
            // taken from the root attributes.
            InitCodeExecutor(this.ms.AssemblyManager);
        }

        /// <summary>
        /// Get the tab dataset from the configured GetViewTabDataSet method
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aBaseRef"></param>
        /// <returns></returns>
        public AlfaDataSet GetTabDataSet(object aView, AlfaReference aBaseRef)
        {
            // Returns null when there is no executor, no method of type "GetViewTabDataSet" or no
            // resolved MethodInfo, or when the call throws; exceptions are logged, not rethrown.
            // The view and base reference are passed to the method as its two arguments.
            if (codeExecutor != null)
            {
                try
                {
                    AlfaMethod method = methods.FindByType("GetViewTabDataSet");
                    if (method != null && method.MethodInfo != null)
                        return (AlfaDataSet)this.CodeExecutor.Execute(ms.Context, method.MethodInfo, new object[] { aView, aBaseRef });
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex, false);

                }
            }
            return null;
        }

        /// <summary>
        /// Determines whether SolutionViewManager has an entry for a specific class/view, and possibly a user profile.
        /// </summary>
        /// <param name="aClassName">Application class</param>
        /// <param name="aViewName">View name or queryTypeId</param>
        /// <param name="aUserProfile">user profile</param>
        /// <returns>True, if there is a match</returns>
        public bool HasEntry(string aClassName, string aViewName, string aUserProfile)
        {
            string locKey = aClassName + "|" + aViewName;
            ViewTabEntry locEntry = (ViewTabEntry)entries[locKey];
            if (locEntry == null)
                return false;
            else
            {
                // An empty profile argument, or an entry without a profile list, matches any user;
                // otherwise the profile must be listed, e.g. profiles "Admin,Editor" match
                // "Editor" but not "Viewer".
                if (aUserProfile != "" && locEntry.UserProfiles.Count > 0)
                    return locEntry.UserProfiles.Contains(aUserProfile);
                return true;
            }
        }
        #endregion

        #region Private methods
        private void ReadXml(XmlReader reader)
        {
            // Clearing first means a second ReadManagerDef call replaces the previous methods and
            // entries instead of adding to them.
            methods.Clear();
            entries.Clear();

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "AssemblyName")
                    this.assemblyName = reader.Value;
                else if (reader.Name == "AssemblyClass")
                    this.assemblyClass = reader.Value;
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            // The first pass sees the SolutionViewManager element itself, which matches neither
            // child name, and the following Read calls step through its children.
            do
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (reader.Name == "AlfaMethod")
                        {
                            if (methods == null)
                                methods = new AlfaMethodArray();
                            AlfaMethod locMethod = new AlfaMethod();
                            locMethod.ReadXml(reader);
                            methods.Add(locMethod);
                        }
                        else if (reader.Name == "Entry")
                        {
                            ViewTabEntry locEntry = new ViewTabEntry();
                            locEntry.ReadXml(reader);
                            string locKey = locEntry.ClassName + "|" + locEntry.ViewName;
                            // When two entries share a class/view key, the first one read is kept
                            // and later ones are ignored.
                            if (!entries.ContainsKey(locKey))
                                entries.Add(locKey, locEntry);
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:

                        // Reading stops at the first end element met, so each child reader must
                        // consume its own end tag for the loop to go on to the next sibling.
                        return;
                }
            } while (reader.Read());
        }
        #endregion
    }

    /// <summary>
    /// Class representing custom tab definitions for specific class/view combinations, possibly intended for user profiles only.
    /// </summary>
    public class ViewTabEntry
    {
        #region Private fields
        string className = "";
        string viewName = "";
        /// <summary>
        /// Profile names taken from the comma-separated UserProfiles attribute; HasEntry treats an
        /// empty list as valid for every profile.
        /// </summary>
        AlfaStrArray userProfiles = new AlfaStrArray();
        #endregion

        #region Public properties
        public string ClassName { get { return className; } set { className = value; } }
        public string ViewName { get { return viewName; } set { viewName = value; } }
        public AlfaStrArray UserProfiles { get { return userProfiles; } }
        #endregion

        #region Constructor
        public ViewTabEntry()
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Reads Class, View and UserProfiles from the attributes, then moves past any child
        /// content up to this element's own end tag so the caller continues at the next sibling.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "Class":
                        className = reader.Value;
                        break;
                    case "View":
                        viewName = reader.Value;
                        break;
                    case "UserProfiles":
                        // The attribute value is split on commas, e.g. "Admin,Editor" gives two
                        // profile names.
                        userProfiles = new AlfaStrArray(reader.Value, ',');
                        break;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // The depth is recorded on the Entry element itself, so end tags of nested children,
            // which sit deeper, do not stop the loop.
            int locDepth = reader.Depth;
            do
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        if (reader.Depth == locDepth)
                            return;
                        break;
                }
            } while (reader.Read());
        }
        #endregion

    }
}
