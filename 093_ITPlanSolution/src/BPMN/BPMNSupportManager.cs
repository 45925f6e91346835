/*
 * Turns BPMN diagram-interchange XML text into BPMN_Diagram object trees. ReadDiagramXml scans a
 * string with a forward-only reader and hands each BPMNDiagram element to BPMN_Diagram.ReadXml.
 * That method consumes the element's subtree and returns, and the scan then continues looking for
 * further diagrams. ReadTestDiagram loads test.bpmn and returns the first diagram found, or null.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ITPlanSolution.BPMN
{
    public class BPMNSupportManager
    {
        public IAlfaContext Cntx { get; set; }

        public BPMNSupportManager()
        { }

        public BPMNSupportManager(IAlfaContext aCntx)
        {
            Cntx = aCntx;
        }

        public List<BPMN_Diagram> ReadDiagramXml(String anXmlDef)
        {
            List<BPMN_Diagram> lRoot = new List<BPMN_Diagram>();
            XmlTextReader reader = null;
            StringReader strReader = null;
            try
            {
                strReader = new StringReader(anXmlDef);
                reader = new XmlTextReader(strReader);
                // With no resolver, the reader does not fetch external entities or DTD references
                // named in the text.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    // Matching uses the local name, so bpmndi:BPMNDiagram is found whatever prefix
                    // is used. Each match yields one list entry, and text with none gives an empty
                    // list.
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == BPMN_Diagram.XMLTAG)
                    {
                        BPMN_Diagram root = new BPMN_Diagram();
                        // ReadXml leaves the reader on the diagram's end tag, or on the start tag
                        // when the element is empty, so the loop's next Read moves past it.
                        root.ReadXml(reader);
                        lRoot.Add(root);
                    }
                }
            }

            finally
            {
                // Both readers are closed even when parsing throws. The exception itself still
                // reaches the caller.
                if (strReader != null)
                    strReader.Close();
                if (reader != null)
                    reader.Close();
            }
            return lRoot;
        }

        public BPMN_Diagram ReadTestDiagram()
        {
            string filepath = "test.bpmn";

            List<BPMN_Diagram> diagrams;

            // The relative path is resolved against the process's current directory.
            using (StreamReader sr = new StreamReader(filepath))
            {
                string xmlFile = sr.ReadToEnd();

                diagrams = this.ReadDiagramXml(xmlFile);
            }

            // Only the first diagram is returned; any further diagrams in the file are dropped.
            if (diagrams != null && diagrams.Count > 0)
                return diagrams[0];
            else
                return null;
        }

    }
}
