using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The web views of the model sources: read from the XML object "WebViewManager" of the view
    /// manager (WebView elements with their WebLink elements) on first use, and kept per model
    /// source until that definition is saved again (CleanViews) or the model sources are
    /// cleared (Clear).
    /// </summary>
    public static class WebViewManager
    {
        /// <summary>The name of the XML object that holds the web views.</summary>
        public const string XMLOBJECT_NAME = "WebViewManager";

        private static readonly object lockObject = new object();
        private static readonly Dictionary<AlfaModelSource, List<WebViewDef>> views = new Dictionary<AlfaModelSource, List<WebViewDef>>();

        /// <summary>Forgets the web views of every model source.</summary>
        public static void Clear()
        {
            lock (lockObject)
            {
                views.Clear();
            }
        }

        /// <summary>
        /// Called when a view definition of the given name was saved: when it is the web view
        /// definition, the web views are read again on next use.
        /// </summary>
        public static void CleanViews(string aName)
        {
            if (string.Equals(aName, XMLOBJECT_NAME, StringComparison.InvariantCultureIgnoreCase))
                Clear();
        }

        /// <summary>
        /// The web views (WebViewDef) offered on objects of the class: those whose class is the
        /// class name or the class and stereotype name (ignoring case).
        /// </summary>
        public static ArrayList GetViewsByClass(IAlfaContext aContext, string aClassName, string aClassAndStereotypeName = "")
        {
            ArrayList result = new ArrayList();
            foreach (WebViewDef view in GetViews(aContext))
            {
                if ((!string.IsNullOrEmpty(aClassName) && string.Equals(view.ClassName, aClassName, StringComparison.InvariantCultureIgnoreCase))
                    || (!string.IsNullOrEmpty(aClassAndStereotypeName) && string.Equals(view.ClassName, aClassAndStereotypeName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    result.Add(view);
                }
            }
            return result;
        }

        /// <summary>
        /// The link of the given caption in the web view of the given name (or caption) offered
        /// on the class; null when there is none.
        /// </summary>
        public static WebLinkDef GetWebLinkDef(IAlfaContext aContext, string aClassName, string aClassAndStereotypeName, string aWebViewName, string aWebLinkName)
        {
            foreach (WebViewDef view in GetViewsByClass(aContext, aClassName, aClassAndStereotypeName))
            {
                if (string.Equals(view.Name, aWebViewName, StringComparison.InvariantCultureIgnoreCase)
                    || string.Equals(view.Caption, aWebViewName, StringComparison.InvariantCultureIgnoreCase))
                {
                    WebLinkDef link = view.FindLink(aWebLinkName);
                    if (link != null)
                        return link;
                }
            }
            return null;
        }

        /// <summary>The captions of all web views and their links, each once.</summary>
        public static AlfaStrArray GetTranslatableStrings(IAlfaContext aContext)
        {
            AlfaStrArray result = new AlfaStrArray();
            foreach (WebViewDef view in GetViews(aContext))
            {
                if (view.Caption != "" && !result.Contains(view.Caption))
                    result.Add(view.Caption);
                foreach (WebLinkDef link in view.Links)
                {
                    if (link.Caption != "" && !result.Contains(link.Caption))
                        result.Add(link.Caption);
                }
            }
            return result;
        }

        private static List<WebViewDef> GetViews(IAlfaContext aContext)
        {
            AlfaModelSource ms = aContext != null ? aContext.ModelSource : null;
            if (ms == null)
                return new List<WebViewDef>();
            lock (lockObject)
            {
                List<WebViewDef> list;
                if (!views.TryGetValue(ms, out list))
                {
                    list = ReadViews(ms);
                    views[ms] = list;
                }
                return list;
            }
        }

        private static List<WebViewDef> ReadViews(AlfaModelSource ms)
        {
            List<WebViewDef> list = new List<WebViewDef>();
            AlfaXmlObject xmlObj = ms.ViewManager != null ? ms.ViewManager.GetXmlObjectDef(XMLOBJECT_NAME) : null;
            if (xmlObj == null || string.IsNullOrWhiteSpace(xmlObj.XmlDef))
                return list;
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xmlObj.XmlDef)))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == WebViewDef.XMLTAG)
                        {
                            WebViewDef view = new WebViewDef();
                            view.ReadXml(reader);
                            list.Add(view);
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }
            return list;
        }
    }
}
