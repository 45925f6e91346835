using System;
using System.Collections;
using System.Text;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The diagram model as the diagram tool tree exports and imports it: the whole model into a
    /// file (read back by ReadXml), the objects changed after a date, and what merging another
    /// manager's content would overwrite.
    /// </summary>
    public partial class AlfaDiagramManager
    {
        /// <summary>
        /// Writes the groups, each followed by its diagrams, and the definitions into aFileName,
        /// as ReadXml(aFileName) reads them back.
        /// </summary>
        public void WriteXml(string aFileName)
        {
            using (AlfaXmlWriter writer = new AlfaXmlWriter(aFileName, Encoding.UTF8))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("AlfaDiagramModel");
                for (int g = 0; g < groups.Count; g++)
                {
                    groups[g].WriteXml(writer);
                    groups[g].WriteXmlDiagrams(writer);
                }
                for (int i = 0; i < diagramDefs.Count; i++)
                    diagramDefs[i].WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// The definitions and diagrams whose technical information (and name) the filter accepts,
        /// e.g. those updated after a date.
        /// </summary>
        public ArrayList GetChangedObjectsByFilter(IxviDexInfoFilter aFilter)
        {
            ArrayList result = new ArrayList();
            for (int i = 0; i < diagramDefs.Count; i++)
            {
                if (aFilter.Check(diagramDefs[i].TechInfo, diagramDefs[i].Name))
                    result.Add(diagramDefs[i]);
            }
            for (int g = 0; g < groups.Count; g++)
            {
                AlfaDiagramArray diagrams = groups[g].Diagrams;
                for (int i = 0; i < diagrams.Count; i++)
                {
                    if (aFilter.Check(diagrams[i].TechInfo, diagrams[i].GetQualifiedName()))
                        result.Add(diagrams[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Whether merging aManager's content (MergeContent) would replace items of this manager:
        /// diagrams of the same item name in a group of the same name, definitions of the same
        /// name. aText lists them, one a line.
        /// </summary>
        public bool CompareContent(AlfaDiagramManager aManager, ref string aText)
        {
            StringBuilder text = new StringBuilder();
            for (int g = 0; g < aManager.groups.Count; g++)
            {
                AlfaDiagramGroup src = aManager.groups[g];
                AlfaDiagramGroup trg = groups.FindByName(src.Name);
                if (trg == null)
                    continue;
                for (int i = 0; i < src.Diagrams.Count; i++)
                {
                    for (int j = 0; j < trg.Diagrams.Count; j++)
                    {
                        if (string.Equals(trg.Diagrams[j].ItemName, src.Diagrams[i].ItemName, StringComparison.OrdinalIgnoreCase))
                        {
                            text.AppendLine(src.Name + "." + src.Diagrams[i].ItemName);
                            break;
                        }
                    }
                }
            }
            for (int i = 0; i < aManager.diagramDefs.Count; i++)
            {
                if (diagramDefs.FindByName(aManager.diagramDefs[i].Name) != null)
                    text.AppendLine(aManager.diagramDefs[i].Name);
            }
            aText = text.ToString();
            return aText.Length > 0;
        }
    }
}
