// Stand-in for the generated client of SharePoint's SiteData web service (_vti_bin/SiteData.asmx),
// with the two calls AlfaSharePointProxy makes.
using System.Collections.Generic;
using System.Xml;
using SharePointSoap;

namespace SP_SiteData
{
    public class SiteData : SoapClient
    {
        /// <summary>The lists of the site.</summary>
        public uint GetListCollection(out _sList[] vLists)
        {
            XmlElement response = Invoke("GetListCollection", "");
            List<_sList> lists = new List<_sList>();
            XmlElement listsElement = Child(response, "vLists");
            // Only InternalName and Title are read for each list here, while the real service's
            // _sList also carries fields such as Description, BaseType and DefaultViewUrl.
            if (listsElement != null)
                foreach (XmlNode node in listsElement.ChildNodes)
                    if (node is XmlElement e && e.LocalName == "_sList")
                        lists.Add(new _sList { InternalName = ChildText(e, "InternalName"), Title = ChildText(e, "Title") });
            vLists = lists.ToArray();
            return UIntResult(response, "GetListCollection");
        }

        /// <summary>The metadata and the fields of one list; a missing list comes back as a SOAP fault.</summary>
        public uint GetList(string strListName, out _sListMetadata sListMetadata, out _sProperty[] vProperties)
        {
            XmlElement response = Invoke("GetList", Param("strListName", strListName));
            XmlElement metadata = Child(response, "sListMetadata");
            // Likewise only two metadata fields are read, unlike the real _sListMetadata.
            sListMetadata = metadata == null ? null
                : new _sListMetadata { InternalName = ChildText(metadata, "InternalName"), Title = ChildText(metadata, "Title") };
            List<_sProperty> properties = new List<_sProperty>();
            XmlElement propertiesElement = Child(response, "vProperties");
            if (propertiesElement != null)
                foreach (XmlNode node in propertiesElement.ChildNodes)
                    if (node is XmlElement e && e.LocalName == "_sProperty")
                        properties.Add(new _sProperty { Name = ChildText(e, "Name"), Title = ChildText(e, "Title"), Type = ChildText(e, "Type") });
            vProperties = properties.ToArray();
            return UIntResult(response, "GetList");
        }
    }
}
