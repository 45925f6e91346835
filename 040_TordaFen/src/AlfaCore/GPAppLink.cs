using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A link into the application: it opens a business function, a report, a graphic, object or
    /// workbench view (on a base object), chosen by AppLinkType.
    /// </summary>
    public partial class GPAppLink : GPTopicLink
    {
        private GPAppLinkType appLinkType = GPAppLinkType.BusinessFunction;
        private string businessFunction = "";
        private string report = "";
        private string reportRef = "";
        private string graphicView = "";
        private string objectView = "";
        private string dataWorkbench = "";
        private string baseRef = "0-0-0";
        private string arguments = "";

        public GPAppLink(GPProject aProject) : base(aProject)
        {
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.AppLink; }
        }

        /// <summary>
        /// The text of the link, or the name of its target when no text is set.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(text))
                    return text;
                return TargetName;
            }
        }

        /// <summary>
        /// The name of the object the link opens, depending on its type.
        /// </summary>
        public string TargetName
        {
            get
            {
                switch (appLinkType)
                {
                    case GPAppLinkType.Report:
                        return report;
                    case GPAppLinkType.GraphicView:
                        return graphicView;
                    case GPAppLinkType.ObjectView:
                        return objectView;
                    case GPAppLinkType.DataWorkbench:
                        return !string.IsNullOrEmpty(dataWorkbench) ? dataWorkbench : businessFunction;
                    default:
                        return businessFunction;
                }
            }
        }

        public GPAppLinkType AppLinkType
        {
            get { return appLinkType; }
            set { appLinkType = value; }
        }

        public string BusinessFunction
        {
            get { return businessFunction; }
            set { businessFunction = value ?? ""; }
        }

        public string Report
        {
            get { return report; }
            set { report = value ?? ""; }
        }

        public string ReportRef
        {
            get { return reportRef; }
            set { reportRef = value ?? ""; }
        }

        public string GraphicView
        {
            get { return graphicView; }
            set { graphicView = value ?? ""; }
        }

        public string ObjectView
        {
            get { return objectView; }
            set { objectView = value ?? ""; }
        }

        public string DataWorkbench
        {
            get { return dataWorkbench; }
            set { dataWorkbench = value ?? ""; }
        }

        /// <summary>
        /// The base object of a view link as reference string; "0-0-0" stands for none.
        /// </summary>
        public string BaseRef
        {
            get { return baseRef; }
            set { baseRef = value ?? ""; }
        }

        /// <summary>
        /// The arguments handed to the target, as "name=value" pairs separated by '&amp;'.
        /// </summary>
        public string Arguments
        {
            get { return arguments; }
            set { arguments = value ?? ""; }
        }

        /// <summary>
        /// Turns the arguments ("name=value" pairs separated by '&amp;' or line breaks) into an
        /// escaped url parameter string. Empty pairs are skipped; a pair without '=' is passed as
        /// a name with an empty value.
        /// </summary>
        public static string GetParametersString(string anArguments)
        {
            if (string.IsNullOrEmpty(anArguments))
                return "";

            List<string> parts = new List<string>();
            string[] pairs = anArguments.Split(new char[] { '&', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pair in pairs)
            {
                string trimmed = pair.Trim();
                if (trimmed == "")
                    continue;
                int pos = trimmed.IndexOf('=');
                string name = pos < 0 ? trimmed : trimmed.Substring(0, pos).Trim();
                string value = pos < 0 ? "" : trimmed.Substring(pos + 1).Trim();
                if (name == "")
                    continue;
                parts.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value));
            }
            return string.Join("&", parts.ToArray());
        }

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("linkType", appLinkType.ToString());
            xmlWriter.WriteAttributeString("bizFuncName", businessFunction);
            xmlWriter.WriteAttributeString("reportName", report);
            xmlWriter.WriteAttributeString("reportRef", reportRef);
            xmlWriter.WriteAttributeString("graphicView", graphicView);
            xmlWriter.WriteAttributeString("objectView", objectView);
            xmlWriter.WriteAttributeString("dataWorkbench", dataWorkbench);
            xmlWriter.WriteAttributeString("baseRef", baseRef);
            xmlWriter.WriteAttributeString("arguments", arguments);
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            base.ReadXmlAttributes(xmlReader);

            string typeString = GetXmlAttributeString(xmlReader, "linkType");
            GPAppLinkType type = GPAppLinkType.BusinessFunction;
            if (typeString != "")
                Enum.TryParse<GPAppLinkType>(typeString, true, out type);
            appLinkType = type;

            businessFunction = GetXmlAttributeString(xmlReader, "bizFuncName");
            report = GetXmlAttributeString(xmlReader, "reportName");
            reportRef = GetXmlAttributeString(xmlReader, "reportRef");
            graphicView = GetXmlAttributeString(xmlReader, "graphicView");
            objectView = GetXmlAttributeString(xmlReader, "objectView");
            dataWorkbench = GetXmlAttributeString(xmlReader, "dataWorkbench");
            baseRef = GetXmlAttributeString(xmlReader, "baseRef");
            if (baseRef == "")
                baseRef = "0-0-0";
            arguments = GetXmlAttributeString(xmlReader, "arguments");
        }

        public override void ReadXmlContents(XmlTextReader xmlReader)
        {
            // An application link has no child elements: skip to its end tag.
            SkipXmlElement(xmlReader);
        }
    }
}
