using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The diagram model as part of a meta model: its definitions in one list, taking over and
    /// merging another manager's content, removing definitions and diagrams (their rows are deleted
    /// with the next save), and emptying the stored diagram model on the next save.
    /// </summary>
    public partial class AlfaDiagramManager
    {
        private readonly AlfaRefArray removedObjects = new AlfaRefArray();

        /// <summary>
        /// When set, the next save deletes every stored row of the diagram model first and writes
        /// the whole content anew; the save clears the flag.
        /// </summary>
        public bool EmptyOnSave { get; set; }

        /// <summary>The definition objects of the diagram model (the diagram definitions).</summary>
        public List<IDefAttributes> GetAllObjectsInSingleArray()
        {
            List<IDefAttributes> result = new List<IDefAttributes>();
            for (int i = 0; i < diagramDefs.Count; i++)
                result.Add(diagramDefs[i]);
            return result;
        }

        /// <summary>Adds a diagram definition; one of the same name is replaced.</summary>
        public void AddObject(IDefAttributes anObj)
        {
            AlfaDiagramDescription def = anObj as AlfaDiagramDescription;
            if (def == null)
                return;
            AlfaDiagramDescription old = diagramDefs.FindByName(def.Name);
            if (old != null)
            {
                RemoveDiagramDef(old);
                def.Reference = old.Reference;
                removedObjects.Remove(old.Reference);
            }
            def.Changed = true;
            diagramDefs.Add(def);
        }

        /// <summary>Takes the groups (with their diagrams) and the definitions of another manager in place of its own.</summary>
        public void CopyFrom(AlfaDiagramManager aManager)
        {
            for (int i = 0; i < groups.Count; i++)
                RemoveGroupRows(groups[i]);
            for (int i = 0; i < diagramDefs.Count; i++)
                RemoveRow(diagramDefs[i].Reference);
            groups.Clear();
            diagramDefs.Clear();
            MergeContent(aManager);
        }

        /// <summary>
        /// Merges another manager's content: its groups and diagrams go into the groups of the same
        /// name (a diagram of the same item name is replaced), its definitions replace those of the
        /// same name. True when it brought anything (a diagram or a definition).
        /// </summary>
        public bool MergeContent(AlfaDiagramManager aManager)
        {
            int merged = 0;
            for (int g = 0; g < aManager.groups.Count; g++)
            {
                AlfaDiagramGroup src = (AlfaDiagramGroup)aManager.groups[g];
                AlfaDiagramGroup trg = groups.FindByName(src.Name);
                if (trg == null)
                {
                    trg = new AlfaDiagramGroup(src.Name, this);
                    trg.Caption = src.Caption;
                    trg.Description = src.Description;
                    trg.Accessibility = src.Accessibility;
                    trg.Visibility = src.Visibility;
                    trg.Toolbox = src.Toolbox;
                    trg.Template = src.Template;
                    trg.Modified = true;
                    groups.Add(trg);
                }
                for (int i = 0; i < src.Diagrams.Count; i++)
                {
                    AlfaDiagram diagram = src.Diagrams[i];
                    for (int j = trg.Diagrams.Count - 1; j >= 0; j--)
                    {
                        if (string.Equals(trg.Diagrams[j].ItemName, diagram.ItemName, StringComparison.OrdinalIgnoreCase))
                        {
                            diagram.Reference = trg.Diagrams[j].Reference;
                            trg.Diagrams.RemoveAt(j);
                        }
                    }
                    diagram.Modified = true;
                    trg.Diagrams.Add(diagram);
                    merged++;
                }
            }
            for (int i = 0; i < aManager.diagramDefs.Count; i++)
            {
                AddObject(aManager.diagramDefs[i]);
                merged++;
            }
            return merged > 0;
        }

        /// <summary>
        /// Removes the configuration's own (private) diagram definitions and diagrams; their rows
        /// are deleted with the next save.
        /// </summary>
        public void RemoveConfiguration()
        {
            for (int i = diagramDefs.Count - 1; i >= 0; i--)
            {
                if (diagramDefs[i].IsPrivate)
                    RemoveDiagramDef(diagramDefs[i]);
            }
            for (int g = 0; g < groups.Count; g++)
            {
                AlfaDiagramGroup group = groups[g];
                for (int i = group.Diagrams.Count - 1; i >= 0; i--)
                {
                    if (group.Diagrams[i].IsPrivate())
                        RemoveDiagram(group.Diagrams[i]);
                }
            }
        }

        /// <summary>Removes a diagram definition; its row is deleted with the next save.</summary>
        public void RemoveDiagramDef(AlfaDiagramDescription aDef)
        {
            diagramDefs.Remove(aDef);
            RemoveRow(aDef.Reference);
        }

        /// <summary>Removes a diagram from its group; its row is deleted with the next save.</summary>
        public void RemoveDiagram(AlfaDiagram aDiagram)
        {
            for (int g = 0; g < groups.Count; g++)
                groups[g].Diagrams.Remove(aDiagram);
            RemoveRow(aDiagram.Reference);
        }

        /// <summary>Reads the diagram model from a file written as ReadXml reads it.</summary>
        public void ReadXml(string aFileName)
        {
            XmlReaderSettings settings = new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit };
            using (XmlReader reader = XmlReader.Create(aFileName, settings))
                ReadXml(reader);
        }

        private void RemoveGroupRows(AlfaDiagramGroup aGroup)
        {
            RemoveRow(aGroup.Reference);
            for (int i = 0; i < aGroup.Diagrams.Count; i++)
                RemoveRow(aGroup.Diagrams[i].Reference);
        }

        private void RemoveRow(AlfaReference aRef)
        {
            if (!AlfaReference.IsNullOrEmpty(aRef) && !removedObjects.Contains(aRef))
                removedObjects.Add(aRef);
        }

        /// <summary>
        /// Deletes the rows of removed objects, or with EmptyOnSave every row of the diagram class
        /// (the content then is written anew); called by SaveIntoDatabase in its transaction.
        /// </summary>
        private void DeleteRemovedRows()
        {
            if (EmptyOnSave)
            {
                AlfaDataSet ds = ms.GetDataSet(new AlfaSql(DIAGRAM_CLASS, PROP_NAME));
                AlfaRefArray refs = new AlfaRefArray();
                if (ds != null)
                {
                    foreach (AlfaDataSetRow row in ds.Rows)
                        refs.Add(row.Reference);
                }
                ms.DeleteInstances(refs);
                for (int g = 0; g < groups.Count; g++)
                {
                    AlfaDiagramGroup group = groups[g];
                    group.Reference = AlfaReference.Empty;
                    for (int i = 0; i < group.Diagrams.Count; i++)
                        group.Diagrams[i].Reference = AlfaReference.Empty;
                }
                for (int i = 0; i < diagramDefs.Count; i++)
                    diagramDefs[i].Reference = AlfaReference.Empty;
            }
            else if (removedObjects.Count > 0)
            {
                ms.DeleteInstances(removedObjects);
            }
            removedObjects.Clear();
            EmptyOnSave = false;
        }
    }
}
