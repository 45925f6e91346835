/*
 * Reads and edits deployment data through the inherited Cntx context. The data is
 * DeploymentElement instances, which tie a deployment's object, components, stack elements and
 * devices together, plus the information flows between them. Read methods such as
 * GetDeploymentDataSet and GetInformationFlowDataSet load related rows in batches and join them by
 * reference lookups into display data sets. Write methods create, update or delete element
 * instances and relations. GetInformationFlowDataSet reads dictElements, so
 * CreateDeploymentDictionary or the DictElements setter must fill it before that call. The static
 * methods take a context argument, or none, and do not use the instance.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Text;

namespace ITPlanSolution
{
    /// <summary>
    /// A class that provides methods to handle deployments.
    /// </summary>
    public class DeploymentManager : SolutionManager
    {
        /// <summary>
        /// A class that provides specific methods to manage deployment data.
        /// </summary>
        /// <param name="aCntx">Creation context</param>
        public DeploymentManager(IAlfaContext aCntx) : base(aCntx)
        {
        }

        /// <summary>
        /// Maps a component reference to one DeploymentElement of the current base deployment.
        /// CreateDeploymentDictionary fills it, and GetInformationFlowDataSet reads it to choose
        /// row categories. It is null until filled.
        /// </summary>
        private Dictionary<AlfaReference, AlfaReference> dictElements;
        /// <summary>
        /// Contains the dictionary of deployment objects.
        /// </summary>
        public Dictionary<AlfaReference, AlfaReference> DictElements
        {
            get { return dictElements; }
            set { dictElements = value; }
        }

        /// <summary>
        /// Gets the deployment elements contained in a deployment.
        /// </summary>
        /// <param name="aDeplRef">DeploymentRef</param>
        /// <returns>Array of references to the DeploymentElement class.</returns>
        public AlfaRefArray GetDeploymentElements(AlfaReference aDeplRef)
        {
            // Filters DeploymentElement instances by their Deployment property and returns only
            // the row references of the matches. Several methods below call it to find all
            // elements of a deployment.
            AlfaSql sql = new AlfaSql("DeploymentElement", "");
            sql.Where = "Deployment = '" + aDeplRef + "'";
            return Cntx.GetDataSet(sql).GetRowsReferences();
        }

        /// <summary>
        /// Gets the deployment information containing the deployment elements and devices.
        /// </summary>
        /// <param name="aDeplRef">Deployment reference</param>
        /// <returns>Data set with the deployment information.</returns>
        public AlfaDataSet GetDeploymentDataSet(AlfaReference aDeplRef)
        {
            AlfaClass deviceClass = Cntx.FindClassByName("Device");
            // Only the Object column is used afterwards. An empty result throws before any other
            // query runs.
            AlfaDataSet deplDs = Cntx.GetDataSet(aDeplRef, "Name,Object", "");
            if (deplDs.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("The deployment has not been found."));
            // aRef is the deployment's Object. Element rows whose Component equals it are typed
            // APP (or COM) below and shown in blue.
            AlfaReference aRef = deplDs.GetReference(0, "Object");
            //--------------------------------------------------------------------------------------
            //Retrieve all deployment elements.
            AlfaRefArray refs = GetDeploymentElements(aDeplRef);
            // Loads every element in one batch. Row i of elementsDs becomes row i of docDs in the
            // loop below, and the parent-name pass relies on that alignment.
            AlfaDataSet elementsDs = Cntx.GetDataSet(refs, "Name,StackElement,Component,ComponentStack,Device,UsedDeployment,IsExcluded,ParentElement,ObjectState", "");
            string q = null;
            // Tier and layer come from different tables depending on the base object. A
            // StandardPlatform deployment joins its elements to PLATFORMELEMENT, any other joins
            // them to LOCALCOMPONENT. The INNER JOIN drops elements whose component is not in that
            // table, and the LEFT JOINs leave TIERNAME or LAYERNAME null when unset.
            if (Cntx.GetClassName(aRef).Equals("StandardPlatform"))
                q = "SELECT DEPLOYMENTELEMENT.REFSTR ELEMENT, PLATFORMTIER.NAME TIERNAME, PLATFORMLAYER.NAME LAYERNAME FROM DEPLOYMENTELEMENT\r\n" +
                       "INNER JOIN PLATFORMELEMENT ON PLATFORMELEMENT.REFSTR = DEPLOYMENTELEMENT.COMPONENT\r\n" +
                       "LEFT JOIN PLATFORMTIER ON PLATFORMELEMENT.TIER = PLATFORMTIER.REFSTR\r\n" +
                       "LEFT JOIN PLATFORMLAYER ON PLATFORMELEMENT.LAYER = PLATFORMLAYER.REFSTR\r\nWHERE DEPLOYMENTELEMENT.DEPLOYMENT = '" + aDeplRef + "'";
            else
                q = "SELECT DEPLOYMENTELEMENT.REFSTR ELEMENT, PLATFORMTIER.NAME TIERNAME, PLATFORMLAYER.NAME LAYERNAME FROM DEPLOYMENTELEMENT\r\n" +
                       "INNER JOIN LOCALCOMPONENT ON LOCALCOMPONENT.REFSTR = DEPLOYMENTELEMENT.COMPONENT\r\n" +
                       "LEFT JOIN PLATFORMTIER ON LOCALCOMPONENT.TIER = PLATFORMTIER.REFSTR\r\n" +
                       "LEFT JOIN PLATFORMLAYER ON LOCALCOMPONENT.LAYER = PLATFORMLAYER.REFSTR\r\nWHERE DEPLOYMENTELEMENT.DEPLOYMENT = '" + aDeplRef + "'";

            // The raw SQL goes through ModelSource.GetDataSetSql, and its columns are read back by
            // the aliases ELEMENT, TIERNAME and LAYERNAME.
            AlfaDataSet sqlDs = Cntx.ModelSource.GetDataSetSql(q);

            // Maps an element reference to a two-item array: tier name at index 0, layer name at
            // index 1. Elements missing from the query get no entry, so their Tier and Layer cells
            // stay empty.
            Hashtable hashTiers = new Hashtable();
            for (int i = 0; i < sqlDs.Count; i++)
            {
                AlfaReference elRef = sqlDs.GetReference(i, "ELEMENT");
                AlfaStrArray tiers = new AlfaStrArray();
                tiers.Add(sqlDs.GetString(i, "TIERNAME"));
                tiers.Add(sqlDs.GetString(i, "LAYERNAME"));
                // Indexer assignment overwrites, so if the join yields two rows for one element,
                // the last one read is kept.
                hashTiers[elRef] = tiers;
            }

            // Prepare data sets to display name and version
            refs = elementsDs.GetColumnRefArray("Component");
            // Component and stack names are found by row index in these data sets, so each kind of
            // object is queried once instead of once per element.
            AlfaDataSet compDs = Cntx.GetDataSet(refs, "Name,Version", "");
            refs = elementsDs.GetColumnRefArray("ComponentStack");
            AlfaDataSet stackDs = Cntx.GetDataSet(refs, "Name,Version", "");
            refs = elementsDs.GetColumnRefArray("Device");
            // Many elements can share a device, so duplicates are removed before the batch query.
            // The lookups below use Rows.IndexOf and need one row per device.
            refs.RemoveDuplications();
            AlfaStrArray devAttrs = new AlfaStrArray("Name,SerialNumber,Location", ',');
            // The Device class may lack a SerialNumber property, in which case it is dropped from
            // the requested columns. The same property check chooses the Device display format
            // inside the loop.
            if (deviceClass.GetProperty("SerialNumber") == null)
                devAttrs.Remove("SerialNumber");
            AlfaDataSet devsDs = Cntx.GetDataSet(refs, devAttrs.ToCommaString(), "");
            refs = elementsDs.GetColumnRefArray("UsedDeployment");
            refs.RemoveDuplications();
            AlfaDataSet usedDs = Cntx.GetDataSet(refs, "Name", "");

            // Locations are resolved in a second hop from the loaded devices. A location name
            // therefore appears only for elements whose device row was found.
            refs = devsDs.GetColumnRefArray("Location");
            refs.RemoveDuplications();
            AlfaDataSet locDs = Cntx.GetDataSet(refs, "Name", "");

            // docDs is the display result. Every column is a string, and a cell stays empty when
            // its lookup fails.
            AlfaDataSet docDs = Cntx.CreateDataSet("", "");
            docDs.AddColumn("Type", AlfaValueType.String, false);
            docDs.AddColumn("Component", AlfaValueType.String, false);
            docDs.AddColumn("Stack", AlfaValueType.String, false);
            docDs.AddColumn("ParentElement", AlfaValueType.String, false);
            docDs.AddColumn("Device", AlfaValueType.String, false);
            docDs.AddColumn("Location", AlfaValueType.String, false);
            docDs.AddColumn("UsedDeployment", AlfaValueType.String, false);
            docDs.AddColumn("Tier", AlfaValueType.String, false);
            docDs.AddColumn("Layer", AlfaValueType.String, false);
            docDs.AddColumn("ObjectState", AlfaValueType.String, false);

            AlfaDataSetRow row = null;

            // Class ids are fetched once so the loop can compare each reference's ClassId without
            // name lookups.
            int stackItemClassId = Cntx.GetClassId("StackItem");
            int classComponentId = Cntx.GetClassId("LocalComponent");
            int classPlatformElement = Cntx.GetClassId("PlatformElement");
            int classStandardPlatform = Cntx.GetClassId("StandardPlatform");

            for (int i = 0; i < elementsDs.Count; i++)
            {
                // Each row is keyed by the element reference, which lets the parent pass find rows
                // with Rows.IndexOf. Component first gets the element's own Name and is replaced
                // by the component's name and version when that lookup succeeds.
                row = docDs.AddEmptyRow(elementsDs[i].Reference);
                docDs.SetValue(row, "Component", elementsDs.GetString(i, "Name"));
                docDs.SetValue(row, "ObjectState", elementsDs.GetString(i, "ObjectState", false));
                AlfaReference stackElemRef = elementsDs.GetReference(i, "StackElement");
                AlfaReference parentElement = elementsDs.GetReference(i, "ParentElement");
                AlfaReference componRef = elementsDs.GetReference(i, "Component");
                // The element reference is the key, matching the ELEMENT references stored in
                // hashTiers.
                AlfaStrArray tiers = (AlfaStrArray)hashTiers[elementsDs[i].Reference];
                if (tiers!=null)
                {
                    // docDs.Count - 1 is the row just added, the same row that row refers to.
                    docDs.PutValue(docDs.Count -1, "Tier", tiers[0]);
                    docDs.PutValue(docDs.Count -1, "Layer", tiers[1]);
                }
                // Colour rules apply in order and later ones win. The base object gets blue text,
                // and IsExcluded gets dark gray text. An empty or unfound component gets white on
                // red. A row with a parent element gets a LemonChiffon background, which replaces
                // a red one.
                row.RowInfo = new AlfaDataSetRowInfo();
                if (componRef.Equals(aRef))
                    row.RowInfo.FgColor = Color.Blue;
                if (elementsDs.GetBool(i, "IsExcluded"))
                    row.RowInfo.FgColor = Color.DarkGray;
                // Type code trace: start at COM; a StackItem stack element gives CFI; a component
                // equal to the base object gives APP, or COM if the base is a Component. A
                // component found in compDs then overrides this: COM for LocalComponent or
                // PlatformElement, SP for StandardPlatform. For example, the element of a
                // StandardPlatform base becomes APP and then SP.
                string trType = "COM";
                if (stackElemRef.ClassId == stackItemClassId)
                    trType = "CFI";
                if (componRef.Equals(aRef))
                {
                    trType = "APP";
                    if (Cntx.GetClassName(aRef).Equals("Component"))
                        trType = "COM";
                }
                string compName = "";
                if (!componRef.IsEmpty)
                {
                    // Rows.IndexOf finds the component by reference; -1 means no row was loaded
                    // for it.
                    int ind = compDs.Rows.IndexOf(componRef);
                    if (ind != -1)
                    {
                        //Platform element or local component type
                        if (componRef.ClassId == classComponentId || componRef.ClassId == classPlatformElement)
                            trType = "COM";
                        if (componRef.ClassId == classStandardPlatform)
                            trType = "SP";
                        // Name and Version are joined with the separator " v.". The same pattern
                        // builds component names throughout this class.
                        compName = compDs.GetCombinedString(ind, "Name,Version", " v.", true);
                        // The Stack column is filled only for top-level elements. Children created
                        // by ExpandComponentStack carry a ParentElement and leave Stack empty.
                        if (parentElement.IsEmpty)
                        {
                            AlfaReference stackRef = elementsDs.GetReference(i, "ComponentStack");
                            if (!stackRef.IsEmpty)
                            {
                                ind = stackDs.Rows.IndexOf(stackRef);
                                // Stack names join Name and Version with the separator " #".
                                if (ind != -1)
                                    docDs.SetValue(row, "Stack", stackDs.GetCombinedString(ind, "Name,Version", " #", true));
                            }
                        }
                    }
                    if (ind == -1)
                    {
                        row.RowInfo.FgColor = System.Drawing.Color.White;
                        row.RowInfo.BgColor = Color.Red;
                    }
                }
                else
                {
                    row.RowInfo.FgColor = System.Drawing.Color.White;
                    row.RowInfo.BgColor = Color.Red;
                }
                docDs.SetValue(row, "Type", trType);
                if (compName != "")
                    docDs.SetValue(row, "Component", compName);

                // Device text is Name plus SerialNumber joined by " #" when the class has that
                // property, otherwise the name alone. An empty or unloaded device reference leaves
                // both Device and Location blank.
                AlfaReference devRef = elementsDs.GetReference(i, "Device");
                int ind1 = devsDs.Rows.IndexOf(devRef);
                if (ind1 != -1)
                {
                    if (deviceClass.GetProperty("SerialNumber") != null)
                        docDs.SetValue(row, "Device", devsDs.GetCombinedString(ind1, "Name,SerialNumber", " #", true));
                    else
                        docDs.SetValue(row, "Device", devsDs.GetCombinedString(ind1, "Name", "", true));
                    AlfaReference locRef = devsDs.GetReference(ind1, "Location");
                    int ind2 = locDs.Rows.IndexOf(locRef);
                    if (ind2 != -1)
                        docDs.SetValue(row, "Location", locDs.GetString(ind2, "Name"));
                }
                // UsedDeployment shows the name of another deployment this element reuses, as set
                // by ReuseDeployment.
                AlfaReference usedRef = elementsDs.GetReference(i, "UsedDeployment");
                int ind3 = usedDs.Rows.IndexOf(usedRef);
                if (ind3 != -1)
                    docDs.SetValue(row, "UsedDeployment", usedDs.GetCombinedString(ind3, "Name", " ", true));

                //Highlight all the included stack items.
                if (!parentElement.IsEmpty)
                    row.RowInfo.BgColor = Color.LemonChiffon;
            }

            //Replace parent reference with name!
            for (int i = 0; i < elementsDs.Count; i++)
            {
                // This pass runs before sorting because it writes to docDs row i, which still
                // matches elementsDs row i; after Sort, that index would point to another element.
                // By now the parent's Component cell holds its combined name and version from the
                // first loop.
                AlfaReference parentRef = elementsDs.GetReference(i, "ParentElement");
                if (!parentRef.IsEmpty)
                {
                    int ind = docDs.Rows.IndexOf(parentRef);
                    if (ind != -1)
                    {
                        string name = docDs.GetString(ind, "Component");
                        docDs.SetValue(i, "ParentElement", name);
                    }
                }
            }
            // TranslateMMStrings is applied to the ObjectState column only.
            docDs.TranslateMMStrings("ObjectState");

            // Sort keys run from Component to Layer in this order; Type and ObjectState are not
            // sort keys.
            docDs.SortColumns.Add("Component");
            docDs.SortColumns.Add("Stack");
            docDs.SortColumns.Add("ParentElement");
            docDs.SortColumns.Add("Device");
            docDs.SortColumns.Add("Location");
            docDs.SortColumns.Add("UsedDeployment");
            docDs.SortColumns.Add("Tier");
            docDs.SortColumns.Add("Layer");
            docDs.Sort();

            // Column infos set translated captions and widths without row numbers. The
            // ParentElement column is captioned "Element of".
            docDs.Info = new AlfaDataSetInfo();
            docDs.Info.ShowRowNumbers = false;
            docDs.Info.CreateColInfo(SolTr.Translate("Type"), docDs.Columns.IndexOf("Type"), 5);
            docDs.Info.CreateColInfo(SolTr.Translate("Component"), docDs.Columns.IndexOf("Component"), 20);
            docDs.Info.CreateColInfo(SolTr.Translate("Stack"), docDs.Columns.IndexOf("Stack"), 16);
            docDs.Info.CreateColInfo(SolTr.Translate("Element of"), docDs.Columns.IndexOf("ParentElement"), 15);
            docDs.Info.CreateColInfo(SolTr.Translate("Device"), docDs.Columns.IndexOf("Device"), 16);
            docDs.Info.CreateColInfo(SolTr.Translate("Location"), docDs.Columns.IndexOf("Location"), 16);
            docDs.Info.CreateColInfo(SolTr.Translate("Used Deployment"), docDs.Columns.IndexOf("UsedDeployment"), 16);
            docDs.Info.CreateColInfo(SolTr.Translate("Platform Tier"), docDs.Columns.IndexOf("Tier"), 16);
            docDs.Info.CreateColInfo(SolTr.Translate("Platform Layer"), docDs.Columns.IndexOf("Layer"), 16);
            docDs.Info.CreateColInfo(SolTr.Translate("Object State"), docDs.Columns.IndexOf("ObjectState"), 10);
            return docDs;
        }

        /// <summary>
        /// Deploys elements in a deployment to the given device.
        /// If no elements are given (an empty AlfaRefArray) all the elements are updated.
        /// </summary>
        /// <param name="aDeplRef">Deployment</param>
        /// <param name="elements">Deployment elements</param>
        /// <param name="aDevice">Device where the deployment will take take place</param>
        public void DeployElementsOnDevice(AlfaReference aDeplRef, AlfaRefArray elements, AlfaReference aDevice)
        {
            // Retrieve the deployment information
            AlfaDataSet deplDs = Cntx.GetTransactionalDataSet(aDeplRef, "Object,Stack,ObjectState", "");
            // The deployment row is read with GetTransactionalDataSet. A missing deployment throws
            // before any change is made.
            if (deplDs.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("The deployment has not been found."));

            AlfaReference aRef = deplDs.GetReference(0, "Object");
            // The deployment's ObjectState is copied into every element this method creates.
            string objState = deplDs.GetString(0, "ObjectState", false);
            // refs holds every element of the deployment. When the caller passes an empty elements
            // array, it is filled in place with these references, so the caller's array changes
            // too.
            AlfaRefArray refs = GetDeploymentElements(aDeplRef);
            //--------------------------------------------------------------------------------------
            //If the elements array is empty copy all the elements from the deployment.
            if (elements.Count == 0)
                elements.Set(refs);
            //--------------------------------------------------------------------------------------

            AlfaDataSet elementsDs = Cntx.GetTransactionalDataSet(refs, "Name,Component,ComponentStack,StackElement,Device,UsedDeployment,IsExcluded", "");
            //Create a hash table to keep track of the devices on which each component is deployed.
            Hashtable hashTable = new Hashtable();
            //--------------------------------------------------------------------------
            for (int i = 0; i < elementsDs.Count; i++)
            {
                // First pass builds a map from a deployment key to the devices that already host
                // it. The key is the StackElement reference when set, otherwise the Component
                // reference. Only rows that are not IsExcluded, reuse no other deployment and have
                // a device are counted.
                if (!elementsDs.GetBool(i, "IsExcluded") && elementsDs.GetReference(i, "UsedDeployment").IsEmpty)
                {
                    AlfaReference devRef = elementsDs.GetReference(i, "Device");
                    if (!devRef.IsEmpty)
                    {
                        AlfaReference comRef = elementsDs.GetReference(i, "Component");
                        AlfaReference stackElemRef = elementsDs.GetReference(i, "StackElement");
                        if (!stackElemRef.IsEmpty)
                            comRef = stackElemRef;
                        if (!comRef.IsEmpty)
                        {
                            AlfaRefArray rs = (AlfaRefArray)hashTable[comRef];
                            if (rs == null)
                            {
                                rs = new AlfaRefArray();
                                hashTable[comRef] = rs;
                            }
                            // Adjoin adds the device to that key's list. For example, component C
                            // placed on D1 and D2 gives C mapped to D1 and D2.
                            rs.Adjoin(devRef);
                        }
                    }
                }
            }
            //--------------------------------------------------------------------------
            for (int i = 0; i < elementsDs.Count; i++)
            {
                // Second pass acts only on the selected elements and applies the same IsExcluded
                // and UsedDeployment filter as the first pass.
                AlfaReference elemRef = elementsDs[i].Reference;
                //Create the deployment elements for the elements set as parameters.
                if (elements.Contains(elemRef))
                {
                    if (!elementsDs.GetBool(i, "IsExcluded") &&
                        elementsDs.GetReference(i, "UsedDeployment").IsEmpty)
                    {
                        AlfaReference comRef = elementsDs.GetReference(i, "Component");
                        AlfaReference stackElemRef = elementsDs.GetReference(i, "StackElement");
                        if (!stackElemRef.IsEmpty || !comRef.IsEmpty)
                        {
                            // An element with no device gets aDevice written in place; no new
                            // instance is created.
                            if (elementsDs.GetReference(i, "Device").IsEmpty)
                            {
                                Cntx.GetInstanceForUpdate(elementsDs[i].Reference).PutValue("Device", aDevice);
                            }
                            else
                            {
                                // An element already on a device is copied: a new
                                // DeploymentElement is created for aDevice unless its key already
                                // runs there. Example: component C is on D1 and aDevice is D2, so
                                // a copy on D2 is created and D2 is added to C's list. Deploying
                                // to D2 again finds D2 in the list and does nothing.
                                string name = elementsDs.GetString(i, "Name");
                                AlfaRefArray devRefs = null;
                                if (!stackElemRef.IsEmpty)
                                    devRefs = (AlfaRefArray)hashTable[stackElemRef];
                                else
                                    devRefs = (AlfaRefArray)hashTable[comRef];
                                if (devRefs == null || !devRefs.Contains(aDevice))
                                {
                                    if (devRefs == null)
                                    {
                                        devRefs = new AlfaRefArray();
                                        if (!stackElemRef.IsEmpty)
                                            hashTable[stackElemRef] = devRefs;
                                        else
                                            hashTable[comRef] = devRefs;
                                    }
                                    // aDevice is recorded before the instance is created. A second
                                    // selected element with the same key in this call then finds
                                    // it and makes no further copy on that device.
                                    devRefs.Adjoin(aDevice);
                                    AlfaInstance deplElemIns = Cntx.CreateInstance("DeploymentElement");
                                    deplElemIns.PutValue("Name", name);
                                    deplElemIns.PutValue("Deployment", aDeplRef);
                                    deplElemIns.PutValue("Object", aRef);
                                    // The copy keeps the original's Component and, when present,
                                    // its StackElement, so later calls map it to the same key.
                                    deplElemIns.PutValue("Component", comRef);
                                    deplElemIns.PutValue("Device", aDevice);
                                    if (!stackElemRef.IsEmpty)
                                        deplElemIns.PutValue("StackElement", stackElemRef);
                                    deplElemIns.PutValue("ObjectState", objState);
                                }
                            }
                        }
                    }
                }
            }// for
        }// Method

        /// <summary>
        /// Deletes the devices assigned to the deployment elements.
        /// </summary>
        /// <param name="aDeplRef">Deployment reference</param>
        /// <param name="elements">Elements to clear. If empty all the elements.</param>
        public void ClearDevices(AlfaReference aDeplRef, AlfaRefArray elements)
        {
            // Retrieve the deployment information
            AlfaDataSet deplDs = Cntx.GetDataSet(aDeplRef, "Object,Stack", "");
            // deplDs serves only this existence check; its Object and Stack columns are not used
            // afterwards.
            if (deplDs.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("The deployment has not been found."));
            //--------------------------------------------------------------------------------------
            AlfaRefArray refs = GetDeploymentElements(aDeplRef);
            //If the elements array is empty copy all the elements from the deployment.
            if (elements.Count == 0)
                elements.Set(refs);
            //--------------------------------------------------------------------------------------
            AlfaDataSet elementsDs = Cntx.GetDataSet(refs, "Component,StackElement,Device", "");
            //Create a hash table to keep track of the number of deployment elements per component.
            Hashtable hashTable = new Hashtable();
            //--------------------------------------------------------------------------
            for (int i = 0; i < elementsDs.Count; i++)
            {
                // The key is the StackElement reference when set, else the Component. The map
                // counts elements per key across the whole deployment, including those not
                // selected.
                AlfaReference comRef = elementsDs.GetReference(i, "Component");
                AlfaReference stackElemRef = elementsDs.GetReference(i, "StackElement");
                if (!stackElemRef.IsEmpty)
                    comRef = stackElemRef;
                object count = hashTable[comRef];
                if (count == null)
                    hashTable[comRef] = 1;
                else
                    hashTable[comRef] = (int)count + 1;
            }
            //--------------------------------------------------------------------------
            for (int i = 0; i < elementsDs.Count; i++)
            {
                // For each selected element: if it is the last element for its key, its Device is
                // cleared and the element stays; otherwise the element is deleted and the count
                // drops. Example: component C has elements on D1, D2 and D3, all selected. The
                // first two are deleted (count 3 to 2, then 2 to 1), and the third remains with no
                // device.
                AlfaReference elemRef = elementsDs[i].Reference;
                //Clear the devices of the elements set as parameters.
                if (elements.Contains(elemRef))
                {
                    AlfaReference comRef = elementsDs.GetReference(i, "Component");
                    AlfaReference stackElemRef = elementsDs.GetReference(i, "StackElement");
                    if (!stackElemRef.IsEmpty)
                        comRef = stackElemRef;
                    object count = hashTable[comRef];
                    if (count != null)
                    {
                        int refCount = (int)count;
                        if (refCount == 1)
                        {
                            // A null instance from GetInstanceForUpdate is skipped and the element
                            // is left unchanged.
                            AlfaInstance instance = Cntx.GetInstanceForUpdate(elemRef);
                            if (instance != null)
                                instance.ClearValue("Device", false);
                        }
                        else
                        {
                            // A duplicate element is deleted whether or not it has a device, and
                            // its key's count is lowered so the last one is kept.
                            Cntx.DeleteInstance(elemRef);
                            hashTable[comRef] = refCount - 1;
                        }
                    }
                }
            }
        }//Method

        /// <summary>
        /// Replaces the contained devices of a deployment in the deployment elements.
        /// </summary>
        /// <param name="aDepl">Deployment</param>
        /// <param name="oldDev">Device to replace</param>
        /// <param name="newDevice">New device</param>
        public void SubstituteDevice(AlfaReference aDepl, AlfaReference oldDev, AlfaReference newDevice)
        {
            // Selects the deployment's elements whose Device equals oldDev, with both conditions
            // in one AND group.
            AlfaSql sql = new AlfaSql("DeploymentElement", "Device,IsExcluded,UsedDeployment");
            sql.Where = "(AND Deployment = '" + aDepl + "' Device = '" + oldDev + "')";
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                //Only if the element is not expanded.
                if (!ds.GetBool(i, "IsExcluded") && ds.GetReference(i, "UsedDeployment").IsEmpty)
                {
                    // Elements flagged IsExcluded or reusing another deployment keep oldDev; the
                    // others get newDevice.
                    AlfaInstance ins = Cntx.GetInstanceForUpdate(ds[i].Reference);
                    if (ins != null)
                        ins.PutValue("Device", newDevice);
                }
            }
        }//Method

        /// <summary>
        /// Gets the deployments associated with an object and with a location.
        /// </summary>
        /// <param name="anObjRef">Object.</param>
        /// <param name="aLocRef">Location. If empty, the location is not considered.</param>
        /// <returns>References to the Deployment class.</returns>
        public AlfaRefArray GetObjectDeployments(AlfaReference anObjRef, AlfaReference aLocRef)
        {
            // The Where clause is built in parts. The Object condition is always present, the
            // Locations condition is added only when aLocRef is set, and then the group is closed.
            AlfaSql sql = new AlfaSql("Deployment", "Object");
            sql.Where = "(AND Object Contains '" + anObjRef + "' ";
            if (!aLocRef.IsEmpty)
                sql.Where += "Locations ContainsOR '" + aLocRef + "' ";

            sql.Where += ")";
            return Cntx.GetDataSet(sql).GetRowsReferences();
        }

        /// <summary>
        /// Gets the deployments associated with an object, organisation and process.
        /// </summary>
        /// <param name="anObjRef">Object reference. It can be a component, an applicaion or an ICTObject. If it is an ICTObject all the components and application deployments are considered.</param>
        /// <param name="anOrgaRef">Organisation reference. If empty, the organisation is not considered.</param>
        /// <param name="aPrcsRef">Process reference. If empty, the process is not considered.</param>
        /// <returns>References to the Deployment class.</returns>
        public AlfaRefArray GetObjectDeployments(AlfaReference anObjRef, AlfaReference anOrgaRef, AlfaReference aPrcsRef)
        {
            // For an ICTObject, the search covers its applications and components as returned by
            // ICTObjectManager. For any other class it covers the object itself.
            string name = Cntx.GetClassName(anObjRef.ClassId);
            AlfaRefArray objRefs = new AlfaRefArray();
            //--------------------------------------------------------------------------
            // If it is an ICT object add the referenced applications and components.
            if (name == "ICTObject")
            {
                AlfaDataSet ds = ICTObjectManager.GetObjectsDataSet(Cntx, anObjRef, "Application", "", "");
                objRefs.Add(ds.GetRowsReferences());
                ds = ICTObjectManager.GetObjectsDataSet(Cntx, anObjRef, "Component", "", "");
                objRefs.Add(ds.GetRowsReferences());
            }
            else
                objRefs.Add(anObjRef);
            //--------------------------------------------------------------------------
            AlfaRefArray refs = new AlfaRefArray();
            for (int i = 0; i < objRefs.Count; i++)
            {
                // Runs one BusinessSupport query per object. The process and organisation filters
                // go on XObject and YObject only when those references are set. The Deployment
                // column of the matches is merged into refs with Adjoin.
                AlfaSql sql = new AlfaSql("BusinessSupport", "Deployment");
                sql.Where = "(AND Object Contains '" + objRefs[i] + "' ";
                if (!aPrcsRef.IsEmpty)
                    sql.Where += "XObject Contains '" + aPrcsRef + "' ";
                if (!anOrgaRef.IsEmpty)
                    sql.Where += "YObject Contains '" + anOrgaRef + "' ";
                sql.Where += ")";
                AlfaRefArray rs = Cntx.GetDataSet(sql).GetColumnRefArray("Deployment");
                refs.Adjoin(rs);
            }
            return refs;
        }//Method

        /// <summary>
        /// Updates the deployment elements to reflect any changes to the stack in the platform.
        /// It also deletes deployment elements that are no longer required and adds new ones for new components.
        /// </summary>
        /// <param name="aDepl">Deployment that will be rescaned</param>
        /// <returns>String with a result message.</returns>
        public string RescanDeployment(AlfaReference aDepl)
        {
            // A missing deployment returns this message instead of throwing.
            AlfaDataSet ds = Cntx.GetDataSet(aDepl, "Stack,Object,ObjectState", "");
            if (ds.Count == 0)
                return SolTr.Translate("The deployment has not been found.");
            AlfaReference stackRef = ds.GetReference(0, "Stack");
            // A Stack value of another class is treated as no stack, which sends the method down
            // the plain component path below.
            if (stackRef.ClassId != Cntx.GetClassId("Stack"))
                stackRef = AlfaReference.Empty;
            AlfaReference objRef = ds.GetReference(0, "Object");
            string objState = ds.GetString(0, "ObjectState", false);
            //--------------------------------------------------------------------------
            //If the object has a stack also classify the components in the component stack.
            int platformId = Cntx.GetClassId("StandardPlatform");
            // Stack path: builds one data set of all stack rows, reconciles the deployment
            // elements against it, and returns. The code after this block runs only when there is
            // no usable stack.
            if (!stackRef.IsEmpty && stackRef.InstanceId > 0)
            {
                // mainDs starts as a copy of the stack elements. For each stack row whose
                // component is a StandardPlatform with its own component stack, that stack's
                // component elements are appended.
                AlfaDataSet stackItemDs = StackManager.GetStackElements(Cntx, stackRef, false);
                AlfaDataSet mainDs = Cntx.CreateDataSet("", "");
                mainDs.CopyFrom(stackItemDs);
                for (int i = 0; i < stackItemDs.Count; i++)
                {
                    AlfaReference comRef = stackItemDs.GetReference(i, "Component");
                    AlfaReference compStackRef = stackItemDs.GetReference(i, "ComponentStack");
                    if (comRef.ClassId == platformId && !compStackRef.IsEmpty)
                    {
                        AlfaDataSet compElemDs = StackManager.GetStackComponentElements(Cntx, compStackRef, false);
                        if (compElemDs.Count > 0)
                            mainDs.AddDataSet(compElemDs, false);
                    }
                }
                stackItemDs = mainDs;
                // The stack items of the deployment's stack are appended last, so the lookups
                // below see stack elements, component stack elements and stack items together.
                AlfaDataSet stackElemDs = StackManager.GetStackItems(Cntx, stackRef, false);
                stackItemDs.AddDataSet(stackElemDs, false);
                //--------------------------------------------------------------------------
                // Retrieve the component apps & versions.
                AlfaRefArray refs = stackItemDs.GetColumnRefArray("Component");
                AlfaDataSet compDs = Cntx.GetDataSet(refs, "Name,Version", "");
                refs = stackItemDs.GetColumnRefArray("ComponentStack");
                AlfaDataSet stacksDs = Cntx.GetDataSet(refs, "Name,Version", "");
                //--------------------------------------------------------------------------
                // Retrieve the deployment elements.
                refs = GetDeploymentElements(aDepl);
                // deplElemDs covers every element of the deployment, including those that have a
                // device or reuse another deployment.
                AlfaDataSet deplElemDs = Cntx.GetDataSet(refs, "StackElement,Component,ComponentStack,Device,UsedDeployment,IsExcluded", "");
                // Create a RefArray to keep the ids of the components included in the deployment elements.
                AlfaRefArray existingStackElements = new AlfaRefArray();
                // Update or remove the deployment elements that have no device and use no other deployment.
                for (int i = 0; i < deplElemDs.Count; i++)
                {
                    // The element standing for the base object itself (Component equal to Object,
                    // no StackElement) is skipped, so it is never deleted or renamed here.
                    AlfaReference comRef = deplElemDs.GetReference(i, "Component");
                    AlfaReference stackElemRef = deplElemDs.GetReference(i, "StackElement");
                    if (comRef.Equals(objRef) && stackElemRef.IsEmpty)
                        continue;
                    AlfaReference devRef = deplElemDs.GetReference(i, "Device");
                    AlfaReference usedDeplRef = deplElemDs.GetReference(i, "UsedDeployment");
                    // Every other element's StackElement is recorded, deployed ones included. The
                    // creation loop below therefore adds no second element for a stack row that is
                    // already represented.
                    existingStackElements.Add(stackElemRef);
                    // Only free elements, with no device and no used deployment, are deleted or
                    // updated. Deployed ones stay as they are even if their stack row is gone.
                    if (devRef.IsEmpty && usedDeplRef.IsEmpty)
                    {
                        int ind = stackItemDs.Rows.IndexOf(stackElemRef);
                        // A StackElement missing from stackItemDs has no stack row any more, so
                        // its element is deleted.
                        if (ind == -1)
                            Cntx.DeleteInstance(deplElemDs[i].Reference);
                        else
                        {
                            AlfaInstance ins = Cntx.GetInstanceForUpdate(deplElemDs[i].Reference);
                            if (ins != null)
                            {
                                AlfaReference stackRef1 = deplElemDs.GetReference(i, "ComponentStack");
                                AlfaReference comRef1 = stackItemDs.GetReference(ind, "Component");
                                AlfaReference compStackRef = stackItemDs.GetReference(ind, "ComponentStack");
                                // Name is first set to the stack row's Name and may be replaced
                                // below by a composed name.
                                ins.PutValue("Name", stackItemDs.GetString(ind, "Name"));
                                // Component and ComponentStack take the stack row's value when it
                                // is set and differs from the element's. An empty value in the
                                // stack row keeps the element's current value.
                                if (comRef1.IsEmpty)
                                {
                                    if (!comRef.IsEmpty)
                                        ins.PutValue("Component", comRef);
                                }
                                else if (!comRef.Equals(comRef1))
                                    ins.PutValue("Component", comRef1);
                                if (compStackRef.IsEmpty)
                                {
                                    if (!stackRef1.IsEmpty)
                                        ins.PutValue("ComponentStack", stackRef1);
                                }
                                else if (!stackRef1.Equals(compStackRef))
                                    ins.PutValue("ComponentStack", compStackRef);
                                // Composed name example: component Server with version 2 and stack
                                // Web with version 3 gives "Component: Server v.2 Stack: Web #3".
                                // If the component is not found, the text starts with the stack
                                // part and its leading space.
                                string appVers = "";
                                ind = compDs.Rows.IndexOf(comRef1);
                                if (ind != -1)
                                    appVers = "Component: " + compDs.GetCombinedString(ind, "Name,Version", " v.", true);
                                ind = stacksDs.Rows.IndexOf(compStackRef);
                                if (ind != -1)
                                    appVers += " Stack: " + stacksDs.GetCombinedString(ind, "Name,Version", " #", true);
                                if (appVers != "")
                                    ins.PutValue("Name", appVers);
                            }
                        }
                    }
                }
                //--------------------------------------------------------------------------
                for (int i = 0; i < stackItemDs.Count; i++)
                {
                    // New elements are created for stack rows that no element represents yet, and
                    // only for rows whose Stack column equals the deployment's stack.
                    if (!existingStackElements.Contains(stackItemDs[i].Reference) &&
                        stackItemDs.GetReference(i, "Stack").Equals(stackRef))
                    {
                        // StackManager builds the element from the stack row, using compDs and
                        // stacksDs for names; only ObjectState is set here.
                        AlfaInstance ins = StackManager.CreateDeploymentElementFromStackElements(Cntx, aDepl, objRef,
                            stackItemDs[i].Reference, compDs, stacksDs);
                        ins.PutValue("ObjectState", objState);
                    }
                }
                return SolTr.Translate("The deployment has been rescanned.");
            }
            // End of rescan a deployment with a component stack. Continue with a simple component with no stack.
            //Retrieve all the required components
            AlfaRefArray refs1 = new AlfaRefArray();
            // Without a stack, the required references depend on the base object's class. For
            // Application or Component: its local components, itself, and its Platform's
            // ConsistsOf list when a Platform is set. For StandardPlatform: its platform elements,
            // itself and its own ConsistsOf list. Any other class leaves refs1 empty, so the loops
            // below delete every element and create none.
            string name = Cntx.GetClassName(objRef);
            switch (name)
            {
                case "Application":
                case "Component":
                    refs1 = ApplicationManager.GetLocalComponents(Cntx, objRef);
                    refs1.Add(objRef);
                    AlfaReference platformRef = Cntx.GetRefValue(objRef, "Platform");
                    if (platformRef.IsEmpty)
                        break;
                    AlfaRefArray refs2 = Cntx.GetRefArrayValue(platformRef, "ConsistsOf");
                    refs1.Add(refs2);
                    break;
                case "StandardPlatform":
                    refs1 = StandardPlatformManager.GetPlatformElements(Cntx, objRef);
                    refs1.Add(objRef);
                    refs2 = Cntx.GetRefArrayValue(objRef, "ConsistsOf");
                    refs1.Add(refs2);
                    break;
            }

            // Loads each element's Component; elements whose Component is outside refs1 are
            // deleted in the loop.
            AlfaSql sqlDeplElement = new AlfaSql("DeploymentElement", "Component");
            sqlDeplElement.Where = "Deployment = '" + aDepl + "'";
            AlfaDataSet deplElemsDs = Cntx.GetDataSet(sqlDeplElement);
            for (int i = 0; i < deplElemsDs.Count; i++)
            {
                AlfaReference compRef = deplElemsDs.GetReference(i, "Component");
                if (!refs1.Contains(compRef))
                    Cntx.DeleteInstance(deplElemsDs[i].Reference);
            }
            // deplElements comes from the data set loaded before the deletions. The deleted
            // components lie outside refs1, so they never match a component being added.
            AlfaRefArray deplElements = deplElemsDs.GetColumnRefArray("Component");
            AlfaDataSet componentDs = Cntx.GetDataSet(refs1, "Name,Version", "");
            // componentDs is loaded from refs1, so each required reference that resolves gets an
            // element unless one already exists. Its name joins Name and Version with " v.".
            for (int i = 0; i < componentDs.Count; i++)
            {
                if (!deplElements.Contains(componentDs[i].Reference))
                {
                    AlfaInstance ins = Cntx.CreateInstance("DeploymentElement");
                    ins.PutValue("Deployment", aDepl);
                    ins.PutValue("Component", componentDs[i].Reference);
                    ins.PutValue("Object", objRef);
                    ins.PutValue("Name", componentDs.GetCombinedString(i, "Name,Version", " v.", true));
                    ins.PutValue("ObjectState", objState);
                }
            }
            return SolTr.Translate("The deployment has been rescanned.");
        }//Method.

        /// <summary>
        /// Gets the device references uniquely contained in the DeployementElement instances
        /// owned by the given deployment.
        /// </summary>
        /// <param name="aDepl">Deployment whose elements to check.</param>
        /// <returns>Reference array where each element is a AlfaReference to the 
        /// Device class that is on the given deployment</returns>
        public AlfaRefArray GetAllDeploymentDevices(AlfaReference aDepl)
        {
            AlfaSql sql = new AlfaSql("DeploymentElement", "Device");
            // Elements without a device are excluded by the query. RemoveDuplications leaves one
            // entry per device even when several elements share it.
            sql.Where = "(AND Deployment Contains '" + aDepl + "'" + " Device IS NOT NULL)";
            AlfaRefArray refs = Cntx.GetDataSet(sql).GetColumnRefArray("Device");
            refs.RemoveDuplications();
            return refs;
        }

        /// <summary>
        /// Expand a deployment element with a logical stack.
        /// </summary>
        /// <param name="aDepl">Deployment reference.</param>
        /// <param name="anElement">Deployment element</param>
        public void ExpandComponentStack(AlfaReference aDepl, AlfaReference anElement)
        {
            // The checks run in order, and the first failure throws before anything is written. It
            // throws when the element is already on a device, already IsExcluded, reusing another
            // deployment, a child of an expanded stack, or has no ComponentStack.
            AlfaInstance ins = Cntx.GetInstanceForUpdate(anElement);
            if (ins == null)
                throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
            // Check if the component is deployed.
            if (!Cntx.GetRefValue(ins, "Device").IsEmpty)
                throw new AlfaSolutionException(SolTr.Translate("Component is already deployed and cannot be expanded"));
            // Check if the component is already expanded.
            if (Cntx.GetBoolValue(ins, "IsExcluded"))
                throw new AlfaSolutionException(SolTr.Translate("The component is already expanded."));
            // Check if the component is already using another deployment.
            if (!Cntx.GetRefValue(ins, "UsedDeployment").IsEmpty)
                throw new AlfaSolutionException(SolTr.Translate("The selected component uses an existing deployment and cannot be expanded."));
            // Check if the component is an element of an expanded stack.
            if (!Cntx.GetRefValue(ins, "ParentElement").IsEmpty)
                throw new AlfaSolutionException(SolTr.Translate("The selected component does not belong to the current stack and therefore cannot be expanded."));
            // Check if the component already has a stack.
            AlfaReference compStackRef = Cntx.GetRefValue(ins, "ComponentStack");
            if (compStackRef.IsEmpty)
                throw new AlfaSolutionException(SolTr.Translate("The selected component does not have a stack."));

            // Both the stack's elements and its items become children. An empty combined set
            // throws before IsExcluded is set.
            AlfaDataSet stackElemsDs = StackManager.GetStackElements(Cntx, compStackRef, false);
            AlfaDataSet stackItemDs = StackManager.GetStackItems(Cntx, compStackRef, false);
            stackElemsDs.AddDataSet(stackItemDs, false);
            if (stackElemsDs.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("The component stack does not contain elements."));

            // Mark the component as expanded and link the stack elements to anElement.
            ins.PutValue("IsExcluded", true);

            // objRef is the deployment's Object and is stored on every child, as on the
            // deployment's other elements.
            AlfaReference objRef = Cntx.GetRefValue(aDepl, "Object");
            AlfaRefArray refs = stackElemsDs.GetColumnRefArray("Component");
            AlfaDataSet compDs = Cntx.GetDataSet(refs, "Name,Version", "");
            refs = stackElemsDs.GetColumnRefArray("ComponentStack");
            AlfaDataSet stacksDs = Cntx.GetDataSet(refs, "Name,Version", "");
            // Each child is built from a stack row and linked back to anElement through
            // ParentElement. GetDeploymentDataSet uses that link for the "Element of" column and
            // the LemonChiffon highlight, and CollapseComponentStack queries it to find the
            // children.
            for (int i = 0; i < stackElemsDs.Count; i++)
            {
                AlfaInstance ins1 = StackManager.CreateDeploymentElementFromStackElements(Cntx, aDepl, objRef, stackElemsDs[i].Reference,
                    compDs, stacksDs);
                Cntx.AddRelation(ins1.Reference, "ParentElement", anElement);
            }
        }// Method

        /// <summary>
        /// Collapse a deployment element with a logical stack.
        /// </summary>
        /// <param name="aDepl">Deployment reference.</param>
        /// <param name="anElement">Deployment element</param>
        public void CollapseComponentStack(AlfaReference aDepl, AlfaReference anElement)
        {
            // Reverses ExpandComponentStack. It needs IsExcluded to be set and refuses when any
            // child has a device. Otherwise it deletes the children and clears the flag.
            AlfaInstance ins = Cntx.GetInstanceForUpdate(anElement);
            if (ins == null)
                throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
            // Check if the component is expanded.
            if (!Cntx.GetBoolValue(ins, "IsExcluded"))
                throw new AlfaSolutionException(SolTr.Translate("The component is not expanded."));

            // Check if any of the elements in the component stack are deployed.
            AlfaSql sql = new AlfaSql("DeploymentElement", "Device", "");
            // Children are found by ParentElement within this deployment.
            sql.Where = "(AND Deployment Contains '" + aDepl + "' ParentElement Contains '" + anElement + "')";
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            // The Device column of all children is checked together. If it yields any reference,
            // the method throws and nothing is deleted.
            if (ds.GetColumnRefArray("Device").Count > 0)
                throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed.") + "\r\n" + SolTr.Translate("The stack elements have already been deployed on the devices."));

            // Remove all the elements in the component stack.
            for (int i = 0; i < ds.Count; i++)
                Cntx.DeleteInstance(ds[i].Reference);

            // IsExcluded is reset only after all children have been deleted.
            ins.PutValue("IsExcluded", false);
        }

        /// <summary>
        /// Gets the deployments available for reuse by a given deployment element.
        /// </summary>
        /// <param name="anElement">Deployment element</param>
        /// <returns>Data set with the available deployments.</returns>
        public AlfaDataSet GetComponentDeployments(AlfaReference anElement)
        {
            // This method writes nothing, so it reads the element with GetInstance rather than
            // GetInstanceForUpdate.
            AlfaInstance ins = Cntx.GetInstance(anElement);
            if (ins == null)
                throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
            // Deployed elements cannot use other deployments.
            if (!Cntx.GetRefValue(ins, "Device").IsEmpty)
                throw new AlfaSolutionException(SolTr.Translate("Component is already deployed and cannot use another deployment"));
            // Expanded components cannot use other deployments.
            if (Cntx.GetBoolValue(ins, "IsExcluded"))
                throw new AlfaSolutionException(SolTr.Translate("This component cannot use another deployment."));
            //An element with a stack can only use deployments of stacks.
            AlfaReference stackRef = Cntx.GetRefValue(ins, "ComponentStack");
            // With a ComponentStack, the candidates are all deployments of that same stack,
            // returned as loaded. The element's own deployment is not removed in this branch.
            if (!stackRef.IsEmpty)
            {
                AlfaSql sql = new AlfaSql("Deployment", "ID,Name,StartDate,EndDate", "Name");
                sql.Where = "Stack = '" + stackRef + "'";
                return Cntx.GetDataSet(sql);
            }
            //Components with no stack can use any deployment.
            AlfaReference objRef = Cntx.GetRefValue(ins, "Component");
            if (objRef.IsEmpty)
                throw new AlfaSolutionException(SolTr.Translate("This component cannot use another deployment."));
            // A LocalComponent is replaced by the reference in its Component property. For
            // example, a LocalComponent L whose Component is C lists deployments whose Object is
            // C.
            if (objRef.ClassId == Cntx.GetClassId("LocalComponent"))
                objRef = Cntx.GetRefValue(objRef, "Component");

            AlfaSql sql1 = new AlfaSql("Deployment", "ID,Name,StartDate,EndDate", "Name");
            sql1.Where = "Object = '" + objRef + "'";
            AlfaDataSet ds = Cntx.GetDataSet(sql1);
            // The element's own deployment is removed from the list when present, so it is not
            // offered for reuse by itself.
            AlfaReference deplRef = Cntx.GetRefValue(ins, "Deployment");
            int ind = ds.Rows.IndexOf(deplRef);
            if (ind != -1)
                ds.Rows.RemoveAt(ind);
            return ds;
        }// Method

        /// <summary>
        /// Reuse an existing deployment for a given deployment element.
        /// </summary>
        /// <param name="anElement">Deployment element that wants to reuse.</param>
        /// <param name="aDepl">Reused deployment.</param>
        public void ReuseDeployment(AlfaReference anElement, AlfaReference aDepl)
        {
            // Uses the same Device and IsExcluded guards as GetComponentDeployments. Once
            // UsedDeployment is set, DeployElementsOnDevice and SubstituteDevice skip the element.
            AlfaInstance ins = Cntx.GetInstanceForUpdate(anElement);
            if (ins == null)
                throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
            // Deployed elements cannot use other deployments.
            if (!Cntx.GetRefValue(ins, "Device").IsEmpty)
                throw new AlfaSolutionException(SolTr.Translate("Component is already deployed and cannot reuse another deployment."));
            // Expanded components cannot use other deployments.
            if (Cntx.GetBoolValue(ins, "IsExcluded"))
                throw new AlfaSolutionException(SolTr.Translate("The selected component has been expanded and cannot reuse another deployment."));
            Cntx.AddRelation(anElement, "UsedDeployment", aDepl);
        }// Method

        /// <summary>
        /// Removes the current deployment used by a deployment element.
        /// </summary>
        /// <param name="anElement">Deployment element</param>
        public void RemoveUsedDeployment(AlfaReference anElement)
        {
            // Only the current UsedDeployment relation is removed; an element without one is left
            // unchanged.
            AlfaInstance ins = Cntx.GetInstanceForUpdate(anElement);
            if (ins == null)
                throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
            AlfaReference deplRef = Cntx.GetRefValue(ins, "UsedDeployment");
            if (!deplRef.IsEmpty)
                Cntx.RemoveRelation(anElement, "UsedDeployment", deplRef);
        }// Method

        /// <summary>
        /// Gets a data set with the information flows applicable for a deployment.
        /// </summary>
        /// <param name="aBaseRef">Base object of the deployment.</param>
        /// <param name="aBaseDeployment">Current deployment.</param>
        /// <param name="aShowProps">Properties that will be displayed.</param>
        /// <returns>Data set with the requested information flows.</returns>
        public AlfaDataSet GetInformationFlowDataSet(AlfaReference aBaseRef, AlfaReference aBaseDeployment, AlfaStrArray aShowProps)
        {
            // ifClass supplies the types and captions of the shown properties. baseClass decides
            // whether date and state columns are added and whether the base is itself the
            // platform.
            AlfaClass ifClass = Cntx.FindClassByName("InformationFlow");
            AlfaClass baseClass = Cntx.ModelSource.FindClassById(aBaseRef.ClassId);
            // An empty aShowProps becomes ID alone. A non-empty one is extended in place, so for a
            // non-platform base the caller's array gains any missing StartDate, EndDate and
            // ObjectState.
            if (aShowProps.Count == 0)
                aShowProps = new AlfaStrArray("ID", ',');
            if (baseClass.Name != "StandardPlatform")
            {
                if (aShowProps.IndexOf("StartDate") == -1)
                    aShowProps.Add("StartDate");
                if (aShowProps.IndexOf("EndDate") == -1)
                    aShowProps.Add("EndDate");
                if (aShowProps.IndexOf("ObjectState") == -1)
                    aShowProps.Add("ObjectState");
            }
            // attrs puts From, To, FromOwner and ToOwner first, so both queries load the flow ends
            // along with the shown properties.
            AlfaStrArray attrs = new AlfaStrArray(aShowProps);
            attrs.Insert(0, "From");
            attrs.Insert(1, "To");
            attrs.Insert(2, "FromOwner");
            attrs.Insert(3, "ToOwner");

            AlfaSql sql = new AlfaSql("InformationFlow", attrs.ToCommaString());
            // ifDs holds flows whose To or ToOwner is the base object.
            sql.Where = "(OR To Contains '" + aBaseRef + "' ToOwner Contains '" + aBaseRef + "')";

            AlfaDataSet ifDs = Cntx.GetDataSet(sql);
            // allRefs gathers the base and every flow end so that names and versions can be
            // fetched in one batch.
            RefHashArray allRefs = new RefHashArray();
            allRefs.Adjoin(aBaseRef);

            //---------------------------------------------------------------------------
            // Retrieve the owner objects
            AlfaRefArray refs = ifDs.GetColumnRefArray("FromOwner");
            allRefs.Adjoin(refs);
            allRefs.Adjoin(ifDs.GetColumnRefArray("From"));
            allRefs.Adjoin(ifDs.GetColumnRefArray("To"));
            allRefs.Adjoin(ifDs.GetColumnRefArray("ToOwner"));
            //---------------------------------------------------------------------------
            sql = new AlfaSql("InformationFlow", attrs.ToCommaString());
            // ifDs1 holds flows whose From or FromOwner is the base. A flow with the base at both
            // ends appears in both sets and is added once, through infoFlows.
            sql.Where = "(OR From Contains '" + aBaseRef + "' FromOwner Contains '" + aBaseRef + "')";
            AlfaDataSet ifDs1 = Cntx.GetDataSet(sql);
            //---------------------------------------------------------------------------
            // Retrieve the owner objects
            AlfaRefArray refsTo = ifDs1.GetColumnRefArray("ToOwner");
            allRefs.Adjoin(ifDs1.GetColumnRefArray("From"));
            allRefs.Adjoin(ifDs1.GetColumnRefArray("FromOwner"));
            allRefs.Adjoin(ifDs1.GetColumnRefArray("To"));
            allRefs.Adjoin(refsTo);
            refs.Adjoin(refsTo);
            //---------------------------------------------------------------------------
            AlfaReference platfRef = aBaseRef;
            if (baseClass.Name != "StandardPlatform")
                platfRef = Cntx.GetRefValue(aBaseRef, "Platform");
            AlfaDataSet pifDs = null;
            if (!platfRef.IsEmpty)
            {
                sql = new AlfaSql("PlatformInformationFlow", "From,To,ID");
                sql.Where = "Platform Contains " + platfRef.ToSqlString();
                pifDs = Cntx.GetDataSet(sql);
                allRefs.Adjoin(pifDs.GetColumnRefArray("From"));
                allRefs.Adjoin(pifDs.GetColumnRefArray("To"));
            }
            //---------------------------------------------------------------------------
            Dictionary<AlfaReference, string> compNames = new Dictionary<AlfaReference, string>();
            // compNames maps each reference to its name after JoinColumns merges Name and Version
            // into Name with " v.". A flow whose owners are missing from it is skipped in the
            // loops below.
            AlfaDataSet compsDs = Cntx.GetDataSet(allRefs.RefArray, "Name,Version", "");
            if (!AlfaDataSet.IsNullOrEmpty(compsDs))
                compsDs.JoinColumns("Name,Version", "Name", " v.");
            for (int i = 0; i < compsDs.Count; i++)
            {
                string name = compsDs.GetString(i, "Name");
                compNames.Add(compsDs[i].Reference, name);
            }
            // Fixed display columns come first (Inputs, I, Object, O, Outputs), then one column
            // per shown property, then four reference columns holding the flow ends for later
            // lookups.
            AlfaDataSet newDs = Cntx.CreateDataSet("", "");
            newDs.AddColumn("Inputs", AlfaValueType.String, false);
            newDs.AddColumn("I", AlfaValueType.String, false);
            newDs.AddColumn("Object", AlfaValueType.String, false);
            newDs.AddColumn("O", AlfaValueType.String, false);
            newDs.AddColumn("Outputs", AlfaValueType.String, false);
            for (int i = 0; i < aShowProps.Count; i++)
            {
                AlfaProperty prop = ifClass.GetProperty(aShowProps[i]);
                newDs.AddColumn(prop.Name, prop.Type, false);
            }
            newDs.AddColumn("FromOwner", AlfaValueType.Reference, false);
            newDs.AddColumn("ToOwner", AlfaValueType.Reference, false);
            newDs.AddColumn("From", AlfaValueType.Reference, false);
            newDs.AddColumn("To", AlfaValueType.Reference, false);
            newDs.Info = new AlfaDataSetInfo();
            newDs.Info.ShowRowNumbers = true;

            //Use this dictionary to avoid doubles.
            Dictionary<AlfaReference, int> infoFlows = new Dictionary<AlfaReference, int>();

            //Information flows where this object appears only as a target.
            AlfaDataSetRow row = null;
            // Incoming flows: the source owner goes in Inputs, ">>" in I, and the target owner in
            // Object. An end that differs from its owner is appended in brackets, for example "App
            // v.1 (Service v.2)".
            for (int i = 0; i < ifDs.Count; i++)
            {
                AlfaReference fromOwnRef = ifDs.GetReference(i, "FromOwner");
                AlfaReference fromRef = ifDs.GetReference(i, "From");
                AlfaReference toOwnRef = ifDs.GetReference(i, "ToOwner");
                AlfaReference toRef = ifDs.GetReference(i, "To");
                if (compNames.ContainsKey(fromOwnRef) && compNames.ContainsKey(toOwnRef))
                {
                    compNames.TryGetValue(fromOwnRef, out string inputName);
                    if (!fromRef.Equals(fromOwnRef) && compNames.TryGetValue(fromRef, out string posStr))
                        inputName = inputName + " (" + posStr + ")";
                    compNames.TryGetValue(toOwnRef, out string outputName);
                    if (!toRef.Equals(toOwnRef) && compNames.TryGetValue(toRef, out posStr))
                        outputName = outputName + " (" + posStr + ")";
                    //---------------------------------------------------------------
                    row = newDs.AddEmptyRow(ifDs[i].Reference);
                    newDs.SetValue(newDs.Count - 1, "Inputs", inputName);
                    newDs.SetValue(newDs.Count - 1, "I", ">>");
                    newDs.SetValue(newDs.Count - 1, "Object", outputName);
                    for (int j = 0; j < aShowProps.Count; j++)
                    {
                        newDs.SetValue(newDs.Count - 1, aShowProps[j], ifDs.GetValue(i, aShowProps[j]));
                    }
                    newDs.SetValue(newDs.Count - 1, "FromOwner", fromOwnRef);
                    newDs.SetValue(newDs.Count - 1, "ToOwner", toOwnRef);
                    newDs.SetValue(newDs.Count - 1, "From", fromRef);
                    newDs.SetValue(newDs.Count - 1, "To", toRef);
                    // infoFlows maps the flow reference to its row index. The deployment flow pass
                    // at the end uses it to find and overwrite the matching row.
                    infoFlows.Add(row.Reference, newDs.Count - 1); //To avoid doubles.
                    row.RowInfo = new AlfaDataSetRowInfo(Color.Gray);
                    // Category IF marks a flow whose target end has an element in the base
                    // deployment, provided the flow crosses owners or its source end also has one.
                    // The row is gray either way.
                    if (dictElements.TryGetValue(toRef, out AlfaReference deplElem))
                    {
                        if (!fromOwnRef.Equals(toOwnRef) || dictElements.TryGetValue(fromRef, out deplElem))
                            row.Category = "IF";
                    }
                }
            }//for
            //Information flows where this object appears only as a source.
            for (int i = 0; i < ifDs1.Count; i++)
            {
                // Outgoing flows already added as incoming are skipped. The rest fill Object, O
                // and Outputs, and get IF when the source end has an element in the base
                // deployment.
                if (!infoFlows.ContainsKey(ifDs1[i].Reference))
                {
                    AlfaReference fromOwnRef = ifDs1.GetReference(i, "FromOwner");
                    AlfaReference fromRef = ifDs1.GetReference(i, "From");
                    AlfaReference toOwnRef = ifDs1.GetReference(i, "ToOwner");
                    AlfaReference toRef = ifDs1.GetReference(i, "To");
                    if (compNames.ContainsKey(fromOwnRef) && compNames.ContainsKey(toOwnRef))
                    {
                        compNames.TryGetValue(fromOwnRef, out string inputName);
                        if (!fromRef.Equals(fromOwnRef) && compNames.TryGetValue(fromRef, out string posStr))
                            inputName = inputName + " (" + posStr + ")";
                        //---------------------------------------------------------------
                        compNames.TryGetValue(toOwnRef, out string outputName);
                        if (!toRef.Equals(toOwnRef) && compNames.TryGetValue(toRef, out posStr))
                            outputName = outputName + " (" + posStr + ")";
                        //---------------------------------------------------------------
                        row = newDs.AddEmptyRow(ifDs1[i].Reference);
                        newDs.SetValue(newDs.Count - 1, "Object", inputName);
                        newDs.SetValue(newDs.Count - 1, "O", ">>");
                        newDs.SetValue(newDs.Count - 1, "Outputs", outputName);
                        for (int j = 0; j < aShowProps.Count; j++)
                        {
                            newDs.SetValue(newDs.Count - 1, aShowProps[j], ifDs1.GetValue(i, aShowProps[j]));
                        }
                        newDs.SetValue(newDs.Count - 1, "FromOwner", fromOwnRef);
                        newDs.SetValue(newDs.Count - 1, "ToOwner", toOwnRef);
                        newDs.SetValue(newDs.Count - 1, "From", fromRef);
                        newDs.SetValue(newDs.Count - 1, "To", toRef);
                        infoFlows.Add(row.Reference, newDs.Count - 1);
                        row.RowInfo = new AlfaDataSetRowInfo(Color.Gray);
                        if (dictElements.TryGetValue(fromRef, out AlfaReference deplElem))
                            row.Category = "IF";
                    }
                }
            }
            //---------------------------------------------------------------------------
            // Create dataset with the platform information flows
            if (pifDs != null)
            {
                // name is the base object's display name, used for both ends because platform
                // flows are shown on the base itself.
                compNames.TryGetValue(aBaseRef, out string name);
                // For a non-platform base with platform flows, a gray separator row titled
                // "Platform Information Flows" is added. It has no reference and no entry in
                // infoFlows.
                if (baseClass.Name != "StandardPlatform" && pifDs.Count > 0)
                {
                    row = newDs.AddEmptyRow();
                    newDs.SetValue(newDs.Count - 1, "Inputs", SolTr.Translate("Platform Information Flows"));
                    row.RowInfo = new AlfaDataSetRowInfo(Color.Gray);
                }
                //Show the platform info flows only for the platform
                bool isIdInDataset = newDs.Columns.Contains("ID");
                for (int i = 0; i < pifDs.Count; i++)
                {
                    AlfaReference fromRef = pifDs.GetReference(i, "From");
                    AlfaReference toRef = pifDs.GetReference(i, "To");
                    if (compNames.ContainsKey(fromRef) && compNames.ContainsKey(toRef))
                    {
                        string name1 = name;
                        //Create the name of the elements
                        if (compNames.TryGetValue(fromRef, out string posStr))
                            name1 = name1 + " (" + posStr + ")";
                        string name2 = name;
                        if (compNames.TryGetValue(toRef, out posStr))
                            name2 = name2 + " (" + posStr + ")";
                        //---------------------------------------------------------------
                        row = newDs.AddEmptyRow(pifDs[i].Reference);
                        newDs.SetValue(newDs.Count - 1, "Object", name1);
                        newDs.SetValue(newDs.Count - 1, "O", ">>");
                        newDs.SetValue(newDs.Count - 1, "Outputs", name2);
                        // ID is copied only when it is a shown column; other shown properties stay
                        // empty on platform flow rows.
                        if (isIdInDataset)
                            newDs.SetValue(newDs.Count - 1, "ID", pifDs.GetString(i, "ID", false));
                        // Both owners are set to the base object.
                        newDs.SetValue(newDs.Count - 1, "FromOwner", aBaseRef);
                        newDs.SetValue(newDs.Count - 1, "ToOwner", aBaseRef);
                        newDs.SetValue(newDs.Count - 1, "From", fromRef);
                        newDs.SetValue(newDs.Count - 1, "To", toRef);
                        infoFlows.Add(row.Reference, newDs.Count - 1);
                        row.RowInfo = new AlfaDataSetRowInfo(Color.Gray);
                        // PIF requires both ends to have elements in the base deployment.
                        if (dictElements.TryGetValue(fromRef, out AlfaReference deplElem) && dictElements.TryGetValue(toRef, out deplElem))
                            row.Category = "PIF";
                    }
                }
            }
            //---------------------------------------------------------------------------
            newDs.Info.CreateColInfo(SolTr.Translate("From (Source)"), newDs.Columns.IndexOf("Inputs"), 21).Alignment = HorizontalAlignment.Left;
            newDs.Info.CreateColInfo("", newDs.Columns.IndexOf("I"), 3).Alignment = HorizontalAlignment.Center;
            // The Object column caption combines the base class caption with the translated word
            // Deployment.
            if (baseClass != null)
                newDs.Info.CreateColInfo(CommonUtil.GetClassTrCaption(baseClass) + " / " + SolTr.Translate("Deployment"), newDs.Columns.IndexOf("Object"), 21).Alignment = HorizontalAlignment.Center;
            newDs.Info.CreateColInfo("", newDs.Columns.IndexOf("O"), 3).Alignment = HorizontalAlignment.Center;
            newDs.Info.CreateColInfo(SolTr.Translate("To (Target)"), newDs.Columns.IndexOf("Outputs"), 21);
            // Each shown property gets its model caption and the default width for its type.
            for (int i = 0; i < aShowProps.Count; i++)
            {
                AlfaProperty prop = ifClass.GetProperty(aShowProps[i]);
                string caption = Cntx.GetPropertyCaption(ifClass, prop, true);
                int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                newDs.Info.CreateColInfo(caption, newDs.Columns.IndexOf(aShowProps[i]), width);
            }


            //---------------------------------------------------------------------------
            //Query to really get the exact deployment information flows.
            sql = new AlfaSql("DeploymentInformationFlow", "DeploymentInformationFlow.FromOwner" + ","
                + "DeploymentInformationFlow.Object" + "," + "DFROM.Name" + "," + "DTO.Name", "");
            // Deployment flows are joined to their owning deployments twice, as DFROM and DTO, to
            // get both deployment names. The filter keeps flows with the base deployment at either
            // end.
            sql.Join = "INNERJOIN Deployment AS DFROM ON DeploymentInformationFlow.FromOwner = DFROM.REFSTR"
                        + " INNERJOIN Deployment AS DTO ON DeploymentInformationFlow.ToOwner = DTO.REFSTR";
            sql.Where = "(OR DeploymentInformationFlow.FromOwner Contains" + aBaseDeployment.ToSqlString()
                        + "DeploymentInformationFlow.ToOwner Contains " + aBaseDeployment.ToSqlString() + ")";
            AlfaDataSet deplIfDs = Cntx.GetDataSet(sql);
            for (int i = 0; i < deplIfDs.Count; i++)
            {
                AlfaReference ifInstRef = deplIfDs.GetReference(i, "DeploymentInformationFlow.Object");
                // A deployment flow is matched to a row through its Object, which is the
                // information flow reference; unmatched ones are ignored. The matched row takes
                // the deployment flow's reference, black text and category DPL_IF.
                if (infoFlows.TryGetValue(ifInstRef, out int ind))
                {
                    newDs[ind].Reference = deplIfDs[i].Reference;
                    newDs[ind].RowInfo = new AlfaDataSetRowInfo(Color.Black);
                    newDs[ind].Category = "DPL_IF";
                    string fromDepl = deplIfDs.GetString(i, "DFROM.Name");
                    string toDepl = deplIfDs.GetString(i, "DTO.Name");
                    AlfaReference iFFromOwner = deplIfDs.GetReference(i, "DeploymentInformationFlow.FromOwner");
                    AlfaReference fromRef = newDs.GetReference(ind, "From");
                    AlfaReference toRef = newDs.GetReference(ind, "To");
                    compNames.TryGetValue(fromRef, out string compName);
                    compNames.TryGetValue(toRef, out string compName1);
                    // Names become "Deployment (Component)", for example "Prod (Server v.2)". When
                    // the base deployment is the source, they fill Object and Outputs; otherwise
                    // they fill Inputs and Object, matching the incoming layout.
                    compName = fromDepl + " (" + compName + ")";
                    compName1 = toDepl + " (" + compName1 + ")";
                    if (iFFromOwner.Equals(aBaseDeployment))
                    {
                        newDs.SetValue(ind, "Object", compName);
                        newDs.SetValue(ind, "Outputs", compName1);
                    }
                    else
                    {
                        newDs.SetValue(ind, "Inputs", compName);
                        newDs.SetValue(ind, "Object", compName1);
                    }
                }
            }
            return newDs;
        }// Method

        /// <summary>
        /// Creates a dictionary to keep track of existing deployment elements
        /// </summary>
        /// <param name="aBaseDeployment">Information is retrieved for this deployment</param>
        public void CreateDeploymentDictionary(AlfaReference aBaseDeployment)
        {
            // The dictionary is rebuilt on each call. When several elements share a component, the
            // first row read is kept.
            dictElements = new Dictionary<AlfaReference, AlfaReference>();
            AlfaSql sql = new AlfaSql("DeploymentElement", "Component", "REFSTR");
            sql.Where = "Deployment = " + aBaseDeployment.ToSqlString();
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference deplElem = ds[i].Reference;
                AlfaReference comp = ds.GetReference(i, "Component");
                if (!dictElements.ContainsKey(comp))
                    dictElements.Add(comp, deplElem);
            }
        }

        /// <summary>
        /// Gets the deployment element referencing the given component for the given deployment.
        /// </summary>
        /// <param name="aDeployment">DEployment containing the wanted element.</param>
        /// <param name="aComponent">Component referenced by the wanted element.</param>
        /// <returns>Deployment element.</returns>
        public AlfaReference GetDeploymentElement(AlfaReference aDeployment, AlfaReference aComponent)
        {
            // Returns the first matching element, or AlfaReference.Empty when IsNullOrEmpty
            // reports no rows.
            AlfaSql sql = new AlfaSql("DeploymentElement", "Component", "REFSTR");
            sql.Where = "(AND Deployment = " + aDeployment.ToSqlString() + "Component = " + aComponent.ToSqlString() + ")";
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return AlfaReference.Empty;
            return ds[0].Reference;
        }

        /// <summary>
        /// Delete all the DeploymentInformationFlow where the information flow has been deleted.
        /// </summary>
        /// <param name="aBaseDeployment">Current deployment</param>
        /// <returns>Number of deleted instances</returns>
        public int RescanInformationFlows(AlfaReference aBaseDeployment)
        {
            // A DeploymentInformationFlow is deleted when either element end is missing (the LEFT
            // JOINs yield an empty component), or when the element components no longer equal the
            // information flow's From and To. Example: the flow now runs from A to B, but the
            // deployment flow's From element is for C, so it is deleted and counted.
            int delCount = 0;
            AlfaSql sql = new AlfaSql("DeploymentInformationFlow", "DEFROM.Component"
                + "," + "DETO.Component" + "," + "IFLOW.From" + "," + "IFLOW.To", "");
            sql.Join = " INNERJOIN InformationFlow AS IFLOW ON DeploymentInformationFlow.Object = IFLOW.REFSTR"
                        + " LEFTJOIN DeploymentElement AS DEFROM ON DeploymentInformationFlow.From = DEFROM.REFSTR"
                        + " LEFTJOIN DeploymentElement AS DETO ON DeploymentInformationFlow.To = DETO.REFSTR";
            sql.Where = "(OR DeploymentInformationFlow.FromOwner Contains" + aBaseDeployment.ToSqlString()
                        + "DeploymentInformationFlow.ToOwner Contains " + aBaseDeployment.ToSqlString() + ")";
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference fromRef = ds.GetReference(i, "DEFROM.Component");
                AlfaReference toRef = ds.GetReference(i, "DETO.Component");
                AlfaReference fromIfRef = ds.GetReference(i, "IFLOW.From");
                AlfaReference toIfRef = ds.GetReference(i, "IFLOW.To");
                if (fromRef.IsEmpty || toRef.IsEmpty || !fromRef.Equals(fromIfRef) || !toRef.Equals(toIfRef))
                {
                    Cntx.DeleteInstance(ds[i].Reference);
                    delCount++;
                }
            }
            return delCount;
        }//Method

        /// <summary>
        /// Gets the references to the Deployments of the ICTObject's applications and components.
        /// </summary>
        /// <param name="aCntx">Model context.</param>
        /// <param name="anICTObject">ICTObject reference.</param>
        /// <returns>References to the Deployment class instances.</returns>
        public static AlfaRefArray GetICTObjectDeployments(IAlfaContext aCntx, AlfaReference anICTObject)
        {
            // Application, Component and StandardPlatform are tried in turn. For each, the join
            // goes from Deployment.Object to that class's table and on to ICTObject, and the
            // matching deployments are merged into refs.
            AlfaRefArray refs = new AlfaRefArray();
            AlfaStrArray compClasses = new AlfaStrArray("Application,Component,StandardPlatform", ',');
            for (int i = 0; i < compClasses.Count; i++)
            {
                string compClassName = compClasses[i];
                AlfaSql sql = new AlfaSql("Deployment", "");
                // {0} is replaced by the class name, which serves as the table name in both joins.
                string sqlFrom = "INNERJOIN {0} ON Deployment.Object = {0}.REFSTR\r\nINNERJOIN ICTObject ON {0}.ICTObject = ICTObject.REFSTR";
                sql.Join = string.Format(sqlFrom, compClassName);
                sql.Where = string.Format("ICTObject.REFSTR = '{0}'", anICTObject);
                refs.Adjoin(aCntx.GetDataSet(sql).GetRowsReferences());
            }
            return refs;
        }

        /// <summary>
        /// Updates the object state of all the DeploymentElements contained
        /// in the given Deployment, to be the same as the Deployment.
        /// </summary>
        /// <param name="aCntx">Model context.</param>
        /// <param name="aDPLRef">Deployment reference.</param>
        public static void UpdateObjectState(IAlfaContext aCntx, AlfaReference aDPLRef)
        {
            // The update runs as one native statement with ExecutionType DBMS, so no instance is
            // loaded or changed through the context.
            string sql = GetUpdateObjectStateSQLString("DEPLOYMENTELEMENT", aDPLRef);
            AlfaNativeSql sqlQuery = new AlfaNativeSql(sql);
            sqlQuery.ExecutionType = AQLExecutionType.DBMS;
            aCntx.ModelSource.ExecuteCommandSql(sqlQuery);
        }

        /// <summary>
        /// Gets the SQL string for updating the object state of the DeploymentElement
        /// instances contained in the given Deployment.
        /// </summary>
        /// <param name="aTableName">The name of the table to update. Should always be the DeploymentElement table.</param>
        /// <param name="aDPLRef">Deployment reference.</param>
        /// <returns>The SQL update statement.</returns>
        public static string GetUpdateObjectStateSQLString(string aTableName, AlfaReference aDPLRef)
        {
            // Example: for table DEPLOYMENTELEMENT the text is "UPDATE DEPLOYMENTELEMENT SET
            // OBJECTSTATE = (SELECT OBJECTSTATE FROM DEPLOYMENT WHERE DEPLOYMENT.REFSTR = r) WHERE
            // DEPLOYMENTELEMENT.DEPLOYMENT = r", with r the ToSqlString form of the reference used
            // twice.
            return string.Format(@"UPDATE {0} SET OBJECTSTATE = (SELECT OBJECTSTATE FROM DEPLOYMENT WHERE DEPLOYMENT.REFSTR = {1}) WHERE {0}.DEPLOYMENT = {1}", 
                aTableName, aDPLRef.ToSqlString());
        }
    }//Class
}
