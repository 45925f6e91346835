/*
 * Loads query definitions from an XML file into the Items list. The public ReadXml opens the file
 * and looks for a QueryExecutorDef element. It passes the reader to the private overload, which
 * creates a QueryDef for each Query child element and appends it. Items is never cleared, so
 * loading twice appends to the earlier entries.
 */
using System.Xml;
using System.Collections;

namespace QueryExecutor
{
    public class QueryExecutorDef
    {
        public QueryExecutorDef()
        {
        }

        private ArrayList items = new ArrayList();

        public ArrayList Items
        {
            get
            {
                return items;
            }
        }

        public void ReadXml(string aFileName)
        {
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(aFileName);
                // With no resolver, external resources such as DTDs or entities referenced by the
                // file are not fetched.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "QueryExecutorDef")
                                ReadXml(reader);
                            break;
                        case XmlNodeType.EndElement:
                            // Stops at the first end tag reached at this level, so parsing ends
                            // once the root element closes.
                            return;
                    }
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        private void ReadXml(XmlTextReader reader)
        {
            // A self-closing root has no children and no end tag, so there is nothing to read
            // here.
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Query")
                        {
                            QueryDef qd = new QueryDef();
                            qd.ReadXml(reader);
                            items.Add(qd);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Returns at the first end tag met while reading the children.
                        return;
                }
            }
        }
    }
}
