/*
 * Imports diagrams from an XML file into a model source and rebinds them to the model's current
 * references before saving. ImportStaticDiagrams opens the file, and ReadXml gathers every
 * DiagramReferences element and every AlfaDiagram element into two lists. SaveDiagrams then
 * empties the instance table of the ALFA_GRAPHELEMENT class and writes each diagram whose
 * references resolve. AlfaDiagramReferences holds, for one diagram guid, a class name and a list
 * of AlfaDiagramObjReference entries. Each entry pairs an object's reference as stored in the file
 * with the model reference found for its guid. Reading must be finished before saving, since a
 * diagram is matched to its references by guid only once both lists are complete.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using AlfaCore;
using QuanoLix;


namespace AlfaDesign
{
    internal class AlfaImport41
    {
        private AlfaModelSource ms;
        private AlfaDiagramManager dm;
        /// <summary>
        /// ReadXml fills these lists and SaveDiagrams consumes them; a second import on the same
        /// instance adds to them without clearing.
        /// </summary>
        private ArrayList refs = new ArrayList();
        private ArrayList diagrams = new ArrayList();

        public AlfaImport41(AlfaModelSource aMS)
        {
            ms = aMS;
            dm = ms.DiagramManager;
        }

        public void ImportStaticDiagrams(string aFileName)
        {
            XmlTextReader r = null;
            try
            {
                // The file is read as UTF-8, and the finally block closes the reader even when
                // reading or saving throws.
                r = new XmlTextReader(new StreamReader(aFileName, Encoding.UTF8));
                // With no resolver, external resources such as DTDs are not fetched.
                r.XmlResolver = null;
                ReadXml(r);
                SaveDiagrams();

            }
            finally
            {
                if (r != null) r.Close();
            }
        }

        private void ReadXml(XmlReader reader)
        {
            while (reader.Read()) 
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // DiagramReferences.ReadXml reads through to its own end tag, and this loop
                    // carries on from there; elements with other names are stepped over.
                    if (reader.Name == "DiagramReferences")
                    {
                        AlfaDiagramReferences c = new AlfaDiagramReferences();
                        c.ReadXml(reader);
                        refs.Add(c);
                    }
                    else if (reader.Name == "AlfaDiagram")
                    {
                        AlfaDiagram c = new AlfaDiagram(dm, dm.ModelSource);
                        c.ReadXml(reader);
                        diagrams.Add(c);
                    }
                }
            }
        }

        private void SaveDiagrams()
        {
            // The import needs this class; without it the method throws before anything is deleted
            // or saved.
            AlfaClass c = ms.FindClassByName("ALFA_GRAPHELEMENT");
            if (c == null) throw new Exception(Tr.Translate("The class <ALFA_GRAPHELEMENT> has not been found"));
            // Existing instances are emptied before any diagram is written, and the guid map is
            // rebuilt afterwards for the lookups below.
            ms.DB.EmptyInstanceTable(c, true, true);
            ms.RebuildGuidMap();

            for (int i = 0; i < diagrams.Count; i++)
            {
                AlfaDiagram d = (AlfaDiagram)diagrams[i];
                // A diagram is saved only if a references block shares its guid, that block's
                // class exists in the model, and its guid resolves to a reference; otherwise it is
                // skipped without an error.
                AlfaDiagramReferences r = FindRefs(d.Guid);
                if (r != null && ms.FindClassByName(r.ClassName) != null)
                {
                    AlfaReference rf = ms.GetReferenceByGuid(r.Guid);
                    if (rf != null)
                    {
                        // Each object entry is resolved before the objects below are remapped.
                        r.CreateNewReferences(ms);
                        d.Reference = rf;
                        d.Modified = true;
                        for (int j = 0; j < d.Objects.Count; j++)
                        {
                            AlfaDiagramObject dO = d.Objects[j];
                            // Objects with an empty reference keep it. The others get the resolved
                            // reference, or Empty when no entry matches or the matching entry did
                            // not resolve.
                            if (!(dO).ObjRef.IsEmpty)
                            {
                                dO.ObjRef = r.GetNewReference(dO.ObjRef);
                            }
                            // Every object, remapped or not, is flagged modified and new before
                            // the diagram is saved.
                            dO.Modified = true;
                            dO.New = true;
                        }
                        dm.SaveRuntimeDiagram(d, ms);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search; when guids repeat, the block read first wins.
        /// </summary>
        private AlfaDiagramReferences FindRefs(string guid)
        {
            for (int i = 0; i < refs.Count; i++)
            {
                AlfaDiagramReferences d = (AlfaDiagramReferences)refs[i];
                if (d.Guid == guid) return d;
            }
            return null;
        }

    }

    class AlfaDiagramReferences
    {
        private string guid = "";
        private string className = "";
        private ArrayList objRefs = new ArrayList();

        public AlfaDiagramReferences()
        {
        }

        public string Guid
        {
            get { return guid; }
        }

        public string ClassName
        {
            get { return className; }
        }

        /// <summary>
        /// Entries whose class is missing or whose guid does not resolve keep NewRef as Empty.
        /// </summary>
        public void CreateNewReferences(AlfaModelSource ms)
        {
            for (int i = 0; i < objRefs.Count; i++)
            {
                AlfaDiagramObjReference r = (AlfaDiagramObjReference)objRefs[i];
                if (ms.FindClassByName(r.ClassName) != null)
                {
                    AlfaReference rf = ms.GetReferenceByGuid(r.Guid);
                    if (rf != null)
                    {
                        r.NewRef = rf;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the NewRef of the first entry whose stored reference equals oldRef; later
        /// duplicates are never reached.
        /// </summary>
        public AlfaReference GetNewReference(AlfaReference oldRef)
        {
            for (int i = 0; i < objRefs.Count; i++)
            {
                AlfaDiagramObjReference r = (AlfaDiagramObjReference)objRefs[i];
                if (r.OldRef.Equals(oldRef)) return r.NewRef;
            }
            return AlfaReference.Empty;
        }

        public void ReadXml(XmlReader reader)
        {
            // Missing attributes leave the field defaults unchanged.
            string s = reader.GetAttribute("Guid");
            if (s != null) guid = s;
            s = reader.GetAttribute("ClassName");
            if (s != null) className = s;
            // A self-closing element has no children and no end tag, so reading further would
            // consume the following nodes.
            if (reader.IsEmptyElement)
            {
                return;
            }
            // Children other than DiagramObjReference are skipped, and the loop ends at this
            // element's own end tag.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "DiagramObjReference")
                        {
                            AlfaDiagramObjReference r = new AlfaDiagramObjReference();
                            r.ReadXml(reader);
                            objRefs.Add(r);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "DiagramReferences")
                            return;
                        break;
                }
            }
        }


    }

    class AlfaDiagramObjReference
    {
        private string guid = "";
        private string className = "";
        /// <summary>
        /// The reference as written in the file, parsed from the Reference attribute.
        /// </summary>
        private AlfaReference oldRef = AlfaReference.Empty;
        /// <summary>
        /// CreateNewReferences sets this when the entry resolves; otherwise it stays Empty.
        /// </summary>
        private AlfaReference newRef = AlfaReference.Empty;

        public AlfaDiagramObjReference()
        {
        }

        public string Guid
        {
            get { return guid; }
        }

        public string ClassName
        {
            get { return className; }
        }

        public AlfaReference OldRef
        {
            get { return oldRef; }
        }

        public AlfaReference NewRef
        {
            get { return newRef; }
            set { newRef = value; }
        }

        public void ReadXml(XmlReader reader)
        {
            string s = reader.GetAttribute("Guid");
            if (s != null) guid = s;
            s = reader.GetAttribute("ClassName");
            if (s != null) className = s;
            s = reader.GetAttribute("Reference");
            if (s != null) oldRef = new AlfaReference(s);
            
            if (reader.IsEmptyElement)
            {
                return;
            }
            // Any content inside the element is skipped up to its end tag, which leaves the reader
            // there for the calling loop.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == "DiagramObjReference")
                    {
                        return;
                    }
                }
            }
        }
    }
}
