using System;
using System.Collections;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A web view of the web view manager: a named, captioned set of web links offered on the
    /// objects of a class (a class name, or a class and stereotype name).
    /// </summary>
    public class WebViewDef
    {
        public const string XMLTAG = "WebView";

        private string name = "";
        private string caption = "";
        private string className = "";
        private ArrayList links = new ArrayList();

        public WebViewDef()
        {
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value ?? ""; }
        }

        /// <summary>The class, or class and stereotype, whose objects the view is offered on.</summary>
        public string ClassName
        {
            get { return className; }
            set { className = value ?? ""; }
        }

        /// <summary>The links of the view (WebLinkDef), in their order.</summary>
        public ArrayList Links
        {
            get { return links; }
        }

        /// <summary>The link of the given caption (ignoring case); null when there is none.</summary>
        public WebLinkDef FindLink(string aCaption)
        {
            foreach (WebLinkDef link in links)
            {
                if (string.Equals(link.Caption, aCaption, StringComparison.InvariantCultureIgnoreCase))
                    return link;
            }
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            links.Clear();
            name = reader.GetAttribute("Name") ?? "";
            caption = reader.GetAttribute("Caption") ?? "";
            className = reader.GetAttribute("ClassName") ?? "";
            if (name == "")
                name = caption;
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == WebLinkDef.XMLTAG)
                    {
                        WebLinkDef link = new WebLinkDef();
                        link.ReadXml(reader);
                        links.Add(link);
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }

        public override string ToString()
        {
            return caption;
        }
    }
}
