/*
 * Imports a capability map document into the model and renumbers existing capability hierarchies.
 * ImportCapabilityMap downloads the document and reads it into one map object. It then runs
 * ImportInstancesFromMap inside a transaction whose outcome depends on whether the import finished
 * without an exception. That import works in ordered passes: flag parents, create capabilities,
 * link the hierarchy, create evaluation and indicator types, link them, then create indicators.
 * Later passes find the references set by earlier passes through name-keyed hashtables.
 * NumerateCapabilities walks down from top-level domains recursively, writing dotted LevelID and
 * zero-padded LevelIDNum values.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
    {
    /// <summary>
    /// Auxiliary class to handle capability management
    /// </summary>

    public class CapabilityManager : ArtifactManager
        {
        public CapabilityManager(IAlfaContext aCntx) : base(aCntx) { }

        /// <summary>
        /// Numbers 1 to 3 map to the matching maturity, and any other value, including 0 or a
        /// negative number, falls back to Maturity2.
        /// </summary>
        public static CapMaturity ParseMaturity(int aNum)
            {
            switch (aNum)
                {
                case 1: return CapMaturity.Maturity1;
                case 2: return CapMaturity.Maturity2;
                case 3: return CapMaturity.Maturity3;
                default: return CapMaturity.Maturity2;
                }
            }

        public void ImportCapabilityMap(AlfaReference aDocRef)
            {
            MSCapabilityMap map = new MSCapabilityMap();
            MemoryStream mem = new MemoryStream();
            DocNodeInfo docInfo = Cntx.ModelSource.DocManager.GetNodeInfoFromRef(aDocRef);
            Cntx.ModelSource.DocManager.DownloadDocument(docInfo, mem);
            // Downloading leaves the stream positioned at its end, so it must be rewound or the
            // reader would find no content.
            mem.Position = 0;
            try
                {
                XmlTextReader rdr = new XmlTextReader(mem);
                // With no resolver set, external entities and DTD references in the document are
                // not fetched.
                rdr.XmlResolver = null;
                for(; rdr.Read();)
                    {
                    switch (rdr.NodeType)
                        {
                        case XmlNodeType.Element:
                            // Every CapabilityMap element found is handed to the same map object,
                            // and all other nodes are skipped.
                            if (rdr.Name == "CapabilityMap")
                                map.ReadXml(rdr);
                            break;

                        case XmlNodeType.EndElement:
                            break;
                        }
                    }
                }
            finally
                {
                mem.Close();
                }

            // The done flag is set only after the import returns, so if it throws, EndTransaction
            // receives false for everything created so far.
            Cntx.StartTransaction();
            bool done = false;
            try
                {
                this.ImportInstancesFromMap(map);
                done = true;
                }
            finally
                {
                Cntx.EndTransaction(done);
                }
            }

        public void ImportInstancesFromMap(MSCapabilityMap aMap)
            {
            Hashtable capHash = new Hashtable();
            Hashtable evalHash = new Hashtable();
            Hashtable indTypeHash = new Hashtable();

            // The first pass flags every capability that some other capability names as its
            // parent. An empty ParentName marks a root. Skipping i == j means a self-named parent
            // does not flag itself.
            for (int i = 0; i < aMap.Capabilities.Count; i++)
                {
                MSCapability cap = aMap.Capabilities[i];

                if (cap.ParentName == "")
                    continue;

                for (int j = 0; j < aMap.Capabilities.Count; j++)
                    {
                    if (i == j)
                        continue;

                    MSCapability cap2 = aMap.Capabilities[j];
                    if (cap2.Name == cap.ParentName)
                        {
                        cap2.HasChildren = true;
                        break;
                        }
                    }
                }

            for (int i = 0; i < aMap.Capabilities.Count; i++)
                {
                MSCapability cap = aMap.Capabilities[i];
                AlfaInstance capInst = null;

                // Capabilities with children become Domain instances, and leaves become
                // BusinessFunction instances. That choice also decides which relation links them
                // to their parent later.
                if(cap.HasChildren)
                    capInst = Cntx.CreateInstance("Domain");
                else
                    capInst = Cntx.CreateInstance("BusinessFunction");

                // The leading token up to the first space is dropped, so "1.2 Sales Planning"
                // becomes "Sales Planning". A name with no space, or starting with a space, is
                // kept whole. The hashtable below still keys on the full cap.Name.
                string newName = cap.Name;
                int pos = newName.IndexOf(" ");
                if (pos > 0)
                    newName = newName.Substring(pos + 1);

                capInst.PutValue("Name", newName);
                capInst.PutValue("Description", cap.Comments);
                capInst.PutValue("LevelID", cap.Number);
                CommonUtil.UpdateLevelIDNum(capInst);

                // The new reference is stored on the map entry so that later passes can link to it
                // without querying the model.
                cap.Reference = capInst.Reference;
                try
                    {
                    // Hashtable.Add throws on a duplicate name, which becomes a solution
                    // exception. The instance for the duplicate has already been created at that
                    // point.
                    capHash.Add(cap.Name, cap);
                    }
                catch
                    {
                    throw new AlfaSolutionException(string.Format(Tr.Translate("Business capability {0} {1} already exists"), cap.Number, cap.Name));
                    }
                }

            // Assign capability hierarchy

            for (int i = 0; i < aMap.Capabilities.Count; i++)
                {
                MSCapability cap = aMap.Capabilities[i];

                if (cap.ParentName == "")
                    continue;

                // Parents are looked up by their full name, so a ParentName that matches no
                // capability aborts the whole import.
                MSCapability parentCap = (MSCapability)capHash[cap.ParentName];
                if (parentCap == null)
                    {
                    throw new AlfaSolutionException(string.Format(Tr.Translate("Parent business capability {0} does not exist."), cap.ParentName));
                    }
                else
                    {
                    // A child that has its own children is linked to its parent through BelongsTo,
                    // while a leaf is linked through Domain. These are the two relations that
                    // UpdateChildrenLevelID queries.
                    if (cap.HasChildren)
                        this.Cntx.AddRelation(cap.Reference, "BelongsTo", parentCap.Reference);
                    else
                        this.Cntx.AddRelation(cap.Reference, "Domain", parentCap.Reference);
                    }
                }

            // Create evaluation types and indicator types

            for (int i = 0; i < aMap.Evaluations.Count; i++)
                {
                MSCapEvaluation eval = aMap.Evaluations[i];
                AlfaInstance inst = Cntx.CreateInstance("EvaluationType");
                inst.PutValue("Name", eval.Name);
                inst.PutValue("Description", eval.Comments);
                eval.Reference = inst.Reference;

                try
                    {
                    evalHash.Add(eval.Name, eval);
                    }
                catch
                    {
                    throw new AlfaSolutionException(string.Format(Tr.Translate("Evaluation type {0} already exists"), eval.Name));
                    }

                for (int j = 0; j < eval.IndTypes.Count; j++)
                    {
                    MSCapIndType indType = eval.IndTypes[j];

                    inst = Cntx.CreateInstance("IndicatorType");
                    inst.PutValue("Name", indType.Name);
                    inst.PutValue("Description", indType.Comments);
                    indType.Reference = inst.Reference;
                    if (indType.Range != "")
                        {
                        // The range text is split on semicolons and stored in AlfaStrArray's text
                        // form. An empty range leaves the attribute unset.
                        AlfaStrArray arr = new AlfaStrArray(indType.Range, ';');
                        inst.PutValue("Range", arr.ToText());
                        }

                    try
                        {
                        // Because one hashtable spans all evaluations, indicator type names must
                        // be unique across the whole map, not only within one evaluation.
                        indTypeHash.Add(indType.Name, indType);
                        }
                    catch
                        {
                        throw new AlfaSolutionException(string.Format(Tr.Translate("The indicator type {0} already exists."), indType.Name));
                        }
                    }
                }

            // Create relations between evaluation types and indicator types

            for (int i = 0; i < aMap.Evaluations.Count; i++)
                {
                MSCapEvaluation eval = aMap.Evaluations[i];

                for (int k = 0; k < eval.IndTypes.Count; k++)
                    {
                    MSCapIndType indType = eval.IndTypes[k];
                    // This runs after all types exist, so each evaluation type's reference is
                    // linked to the references of its own indicator types.
                    this.Cntx.AddRelation(eval.Reference, "Indicators", indType.Reference);
                    }
                }

            // Create indicator instances

            for (int i = 0; i < aMap.Capabilities.Count; i++)
                {
                MSCapability cap = aMap.Capabilities[i];

                // Create indicators
                for (int k = 0; k < cap.Indicators.Count; k++)
                    {
                    MSCapIndicator ind = cap.Indicators[k];
                    // Indicators are matched to an indicator type by the indicator's own name.
                    // Indicators with no matching type are skipped without an error.
                    MSCapIndType indType = (MSCapIndType)indTypeHash[ind.Name];
                    if (indType != null)
                        {
                        MSCapEvaluation eval = indType.EvaluationType;
                        AlfaInstance inst = Cntx.CreateInstance("Indicator");

                        inst.PutValue("Name", ind.Name);
                        inst.PutValue("Description", ind.Comments);
                        inst.PutValue("Object", cap.Reference);
                        inst.PutValue("EvaluationType", eval.Reference);
                        inst.PutValue("IndicatorType", indType.Reference);

                        // Create indicator scan instance
                        EvaluationManager.CreateIndicatorScanInstance(Cntx, inst.Reference);

                        // double.MinValue acts as the "no value" marker. If parsing fails for any
                        // reason, the marker stays and Value and SemanticValue are left unset. A
                        // parsed value exactly equal to double.MinValue is also treated as
                        // missing.
                        double val = double.MinValue;
                        try
                            {
                            val = double.Parse(ind.Value);
                            }
                        catch
                            {
                            }

                        if (val != double.MinValue)
                            {
                            inst.PutValue("Value", val);
                            inst.PutValue("SemanticValue", indType.GetSemanticValue(val));
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Assign level-ids to existing capabilities
        /// </summary>

        public void NumerateCapabilities()
            {
            // Get all non-child capabilities
            AlfaSql query = new AlfaSql("Domain", "LevelIDNum,LevelID", "LevelIDNum");
            // Top-level domains are those with no BelongsTo relation. They keep their own LevelID,
            // and only their descendants are renumbered, all within one transaction.
            query.Where = "BelongsTo IS NULL";
            AlfaDataSet ds = Cntx.GetDataSet(query);

            Cntx.StartTransaction();
            bool done = false;
            try
                {
                for (int i = 0; i < ds.Count; i++)
                    {
                    AlfaReference cRef = ds[i].Reference;
                    string cLevelID = ds.GetString(i, "LevelID");
                    // Each root's stored LevelID becomes the prefix for its children, for example
                    // "3" yields "3.1", "3.2", and so on.
                    this.UpdateChildrenLevelID(cRef, cLevelID);
                    }
                done = true;
                }
            finally
                {
                Cntx.EndTransaction(done);
                }
            }

        /// <summary>
        /// Assign the level-ids of all children of the specified capability
        /// </summary>
        /// <param name="aParentRef">Reference to parent capability</param>
        /// <param name="aParentLevelID">Level id of the parent capability</param>

        private void UpdateChildrenLevelID(AlfaReference aParentRef, string aParentLevelID)
            {
            // Get business domain children
            AlfaSql query = new AlfaSql("Domain", "LevelIDNum,LevelID", "LevelIDNum");
            // The reference text is concatenated directly into the filter string.
            query.Where = @"BelongsTo Contains '" + aParentRef + "'";
            AlfaDataSet ds = Cntx.GetDataSet(query);

            // Get business function children
            query = new AlfaSql("BusinessFunction", "LevelIDNum,LevelID", "LevelIDNum");
            query.Where = @"Domain Contains '" + aParentRef + "'";
            AlfaDataSet bfChildren = Cntx.GetDataSet(query);

            // Domain and business function children are merged into one set, so both kinds share a
            // single run of numbers under the parent.
            AlfaDataSet allChildren = null;
            if (ds.Count > 0)
                allChildren = ds;
            if (bfChildren.Count > 0)
                {
                if (allChildren != null)
                    allChildren.AddDataSet(bfChildren, false);
                else
                    allChildren = bfChildren;
                }

            // A parent with no children of either kind ends the recursion.
            if (allChildren == null)
                return;

            // The merged set is sorted before numbering, so the sorted order decides which child
            // gets which number.
            allChildren.Sort();

            // num advances only for children that could be fetched for update. A null instance is
            // skipped without using up a number.
            int num = 1;
            for (int i = 0; i < allChildren.Count; i++)
                {
                AlfaReference ref1 = allChildren[i].Reference;
                AlfaInstance inst = Cntx.GetInstanceForUpdate(ref1);
                if (inst == null)
                    continue;

                string newLevelID = aParentLevelID + "." + num.ToString();
                // Descendants are numbered before this child's own values are written. They take
                // their prefix from the newLevelID string, not from the stored attribute.
                UpdateChildrenLevelID(ref1, newLevelID);

                // Each dotted segment is left-padded with zeros to four characters and
                // concatenated, for example "2.10.3" becomes "000200100003". This makes string
                // order follow numeric order. Segments longer than four characters are kept
                // unchanged.
                AlfaStrArray levelArr = new AlfaStrArray(newLevelID, '.');
                string newLevelIDNum = "";
                for (int i1 = 0; i1 < levelArr.Count; i1++)
                    {
                    string s = levelArr[i1];
                    for (; s.Length < 4; s = "0" + s) { }
                    newLevelIDNum += s;
                    }

                inst.PutValue("LevelID", newLevelID);
                inst.PutValue("LevelIDNum", newLevelIDNum);

                num++;
                }
            }
        }
    }
