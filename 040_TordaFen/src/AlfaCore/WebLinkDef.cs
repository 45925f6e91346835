using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// One link of a web view: its caption, the address (HRef, with the placeholders {0}, {1} ...
    /// for the values of the properties named in PropNames) and the target window.
    /// </summary>
    public class WebLinkDef
    {
        public const string XMLTAG = "WebLink";

        private string caption = "";
        private string hRef = "";
        private string propNames = "";
        private string target = "";

        public WebLinkDef()
        {
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value ?? ""; }
        }

        /// <summary>The address; {0}, {1} ... stand for the values of the properties of PropNames.</summary>
        public string HRef
        {
            get { return hRef; }
            set { hRef = value ?? ""; }
        }

        /// <summary>The comma-separated names of the properties whose values fill the address.</summary>
        public string PropNames
        {
            get { return propNames; }
            set { propNames = value ?? ""; }
        }

        /// <summary>The window the link opens in; "" for a new window.</summary>
        public string Target
        {
            get { return target; }
            set { target = value ?? ""; }
        }

        /// <summary>
        /// The address for an object: HRef with each placeholder {i} replaced by the value of the
        /// i-th property of PropNames on the object (escaped for a web address, left as it is for a
        /// mailto link, which the caller encodes). "" when HRef is empty.
        /// </summary>
        public string ToUri(IAlfaContext aContext, AlfaReference aRef)
        {
            if (string.IsNullOrEmpty(hRef))
                return "";
            bool bMail = hRef.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase);
            string uri = hRef;
            AlfaStrArray props = new AlfaStrArray(propNames, ',');
            for (int i = 0; i < props.Count; i++)
            {
                string prop = props[i].Trim();
                string value = "";
                if (prop != "" && aContext != null && aRef != null && !aRef.IsEmpty)
                    value = aContext.GetStrValue(aRef, prop) ?? "";
                if (!bMail)
                    value = Uri.EscapeDataString(value);
                uri = uri.Replace("{" + i + "}", value);
            }
            return uri;
        }

        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.Put(caption);
            aBuffer.Put(hRef);
            aBuffer.Put(propNames);
            aBuffer.Put(target);
        }

        /// <summary>Reads the fields in the order PutIntoBuffer writes them.</summary>
        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            caption = aBuffer.GetString() ?? "";
            hRef = aBuffer.GetString() ?? "";
            propNames = aBuffer.GetString() ?? "";
            target = aBuffer.GetString() ?? "";
        }

        public void ReadXml(XmlReader reader)
        {
            caption = reader.GetAttribute("Caption") ?? "";
            hRef = reader.GetAttribute("HRef") ?? "";
            propNames = reader.GetAttribute("PropNames") ?? "";
            target = reader.GetAttribute("Target") ?? "";
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    return;
            }
        }

        public override string ToString()
        {
            return caption;
        }
    }
}
