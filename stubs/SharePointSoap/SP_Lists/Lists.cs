// Stand-in for the generated client of SharePoint's Lists web service (_vti_bin/Lists.asmx),
// with the calls AlfaSharePointProxy makes.
using System.Globalization;
using System.Xml;
using SharePointSoap;

namespace SP_Lists
{
    public class Lists : SoapClient
    {
        public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields,
            string rowLimit, XmlNode queryOptions, string webID)
        {
            XmlElement response = Invoke("GetListItems",
                Param("listName", listName) + Param("viewName", viewName) + Param("query", query) +
                Param("viewFields", viewFields) + Param("rowLimit", rowLimit) +
                Param("queryOptions", queryOptions) + Param("webID", webID));
            return XmlResult(response, "GetListItems");
        }

        public XmlNode GetListCollection()
        {
            return XmlResult(Invoke("GetListCollection", ""), "GetListCollection");
        }

        public XmlNode UpdateListItems(string listName, XmlNode updates)
        {
            XmlElement response = Invoke("UpdateListItems", Param("listName", listName) + Param("updates", updates));
            return XmlResult(response, "UpdateListItems");
        }

        public XmlNode UpdateList(string listName, XmlNode listProperties, XmlNode newFields, XmlNode updateFields,
            XmlNode deleteFields, string listVersion)
        {
            XmlElement response = Invoke("UpdateList",
                Param("listName", listName) + Param("listProperties", listProperties) + Param("newFields", newFields) +
                Param("updateFields", updateFields) + Param("deleteFields", deleteFields) + Param("listVersion", listVersion));
            return XmlResult(response, "UpdateList");
        }

        public XmlNode AddList(string listName, string description, int templateID)
        {
            XmlElement response = Invoke("AddList",
                Param("listName", listName) + Param("description", description) +
                Param("templateID", templateID.ToString(CultureInfo.InvariantCulture)));
            return XmlResult(response, "AddList");
        }

        public void DeleteList(string listName)
        {
            Invoke("DeleteList", Param("listName", listName));
        }
    }
}
