/*
 * Deep-copies a process diagram onto a new diagram instance. DeepCopyDiagram loads the source's
 * runtime diagram and picks the shapes whose semantic objects are process elements (activities,
 * events, gateways, flows). DeepCopySemObjects then creates a fresh instance of each picked object
 * and relinks the copies' relations to one another. Finally the shapes are redirected to the
 * copies and the diagram is saved under the new reference. A dictionary from old to new references
 * ties these steps together. Shapes of any other class keep pointing at the original objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlfaCore;
using ZendeLin;
using QuanoLix;

namespace ITPlanSolution
{
	/// <summary>
	/// DiagramCopyManager class manages DeepCopy for Diagram objects.
	/// </summary>
	public class DiagramCopyManager
	{
        /// <summary>
        /// AlfaContext class.
        /// </summary>
        private AlfaCore.IAlfaContext Cntx { get; set; }

        /// <summary>
        /// Constructor. Takes aCntx as arguement and stores it.
        /// </summary>
        /// <param name="aCntx"></param>
        public DiagramCopyManager(AlfaCore.IAlfaContext aCntx)
        {
            this.Cntx = aCntx;
        }

        /// <summary>
        /// Creates a deep copy of diagram that contains aSrcRef
        /// and creates a new relation between diagram and aNewInst.
        /// </summary>
        /// <param name="aSrcRef"></param>
        /// <param name="aNewInst"></param>
        public void DeepCopyDiagram(AlfaReference aSrcRef, AlfaInstance aNewInst)
        {
            // Loads LoadRuntimeDiagram().
            AlfaDiagram diagram = Cntx.ModelSource.DiagramManager.LoadRuntimeDiagram(aSrcRef, Cntx.ModelSource);
            // Sets references to empty.
            diagram.Reference = AlfaReference.Empty;
            // The copy carries over neither the source's tree node nor its pending deletions.
            diagram.TreeNodeReference = AlfaReference.Empty;
            diagram.DeletedObjects.Clear();

            AlfaReference newDiagramRef = aNewInst.Reference;
            AlfaInstRefArray refArray = new AlfaInstRefArray(diagram.Objects.Count);
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject diagObj = diagram.Objects[i];
                // Only the shape's own record reference is cleared. ObjRef, the semantic object it
                // shows, is kept so the second loop can remap it.
                diagObj.Reference = AlfaReference.Empty;
                AlfaReference objRef = diagObj.ObjRef;
                if (this.NeedToCopy(objRef))
                {
                    refArray.Adjoin(diagObj.ObjRef);
                }
                
                diagObj.Modified = true;
            }

            //Gets instances for all needtocopy refs.
            Cntx.ModelSource.GetInstances(refArray);
            // Copyies object, relations and properties.
            Dictionary<AlfaReference, AlfaReference> hash = this.DeepCopySemObjects(refArray, newDiagramRef);
            // Adding the source diagram makes any shape that refers to the diagram itself point to
            // the new diagram.
            hash.Add(aSrcRef, newDiagramRef);
            // Second pass: a shape whose ObjRef is in the map is moved to the copy. Any other
            // shape, for example one showing a BusinessObject, still refers to the original
            // object.
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject diagObj = diagram.Objects[i];
                diagObj.Reference = AlfaReference.Empty;
                AlfaReference objRef1 = diagObj.ObjRef;
                if (!objRef1.IsEmpty)
                {
                    AlfaReference newRef;
                    if (hash.TryGetValue(objRef1, out newRef))
                    {
                        diagObj.ObjRef = newRef;
                    }
                }

                diagObj.Modified = true;
            }

            diagram.Modified = true;
            // The reference is set to aNewInst's reference before saving, so the save writes the
            // shapes into the new diagram instance.
            diagram.Reference = newDiagramRef;
            // The source description is read before the save. It is written to the new diagram
            // after the save, and only when it is non-empty.
            string olddesc = Cntx.GetStrValue(aSrcRef, "DESCRIPTION");
            // Saves RuntimeDiagram.
            Cntx.ModelSource.DiagramManager.SaveRuntimeDiagram(diagram, Cntx.ModelSource);

            if (olddesc != "")
            {
                Cntx.PutValue(diagram.Reference, "DESCRIPTION", olddesc);
            }

            diagram.Dispose();
        }

        /// <summary>
        /// Checks if aRef have to be copied.
        /// </summary>
        /// <param name="aRef"></param>
        /// <returns></returns>
        protected bool NeedToCopy(AlfaReference aRef)
        {
            // Shapes without a semantic object are never copied.
            if (aRef.IsEmpty)
            {
                return false;
            }

            string className = Cntx.GetClassName(aRef);
            bool flag = false;
            // Example: "BFSequenceFlow" gives true. "BusinessObject", an empty class name or any
            // unlisted class gives false, and such a shape keeps its original object.
            switch (className)
            {
                case "":
                case "BusinessFunction":
                case "BusinessObject":
                    {
                        flag = false;
                        break;
                    }
                case "BFActivity":
                case "BFServiceActivity":
                case "BFEvent":
                case "BFGateway":
                    {
                        flag = true;
                        break;
                    }
                case "BFSequenceFlow":
                case "BFMessageFlow":
                case "BFAssociation":
                    {
                        flag = true;
                        break;
                    }
                default:
                    {
                        flag = false;
                        break;
                    }
            }
            return flag;
        }

        /// <summary>
        /// Copies semobjects.
        /// </summary>
        /// <param name="iRefs"></param>
        /// <param name="aNewDiagramRef"></param>
        /// <returns></returns>
        protected Dictionary<AlfaReference, AlfaReference> DeepCopySemObjects(AlfaInstRefArray iRefs, AlfaReference aNewDiagramRef)
        {
            // The key is the source object's reference and the value is its new copy. This map is
            // returned to DeepCopyDiagram for remapping shapes.
            Dictionary<AlfaReference, AlfaReference> strs = new Dictionary<AlfaReference, AlfaReference>();
            for (int i = 0; i < iRefs.Count; i++)
            {
                AlfaReference alfaReference = iRefs[i];
                AlfaInstance instance = iRefs[i].Instance;
                if (instance != null)
                {
                    string name = instance.Class.Name;
                    // The new instance has the same class as the source. If creation returns null,
                    // the object stays out of the map, and its shapes and relations keep or lose
                    // their link as described elsewhere.
                    AlfaInstance alfaInstance = Cntx.CreateInstance(name);
                    if (alfaInstance != null)
                    {
                        AlfaReference reference1 = alfaInstance.Reference;
                        if (this.GetCopyProperties(name) != "")
                        {
                            // The property list always starts with four names, so this check
                            // always passes.
                            Cntx.CopyInstance(alfaReference, reference1, this.GetCopyProperties(name));
                        }
                        // The public properties are copied on top of the class-specific list
                        // above.
                        Cntx.CopyInstancePublicProperties(alfaReference, reference1);
                        strs.Add(instance.Reference, reference1);
                    }
                }
            }
            // Relations are built only after every copy exists, so a link can be resolved through
            // the map whatever order the objects were copied in.
            IDictionaryEnumerator enumerator = (IDictionaryEnumerator)strs.GetEnumerator();
            while (enumerator.MoveNext())
            {
                AlfaReference key = (AlfaReference)enumerator.Key;
                AlfaReference value = (AlfaReference)enumerator.Value;
                string className = Cntx.GetClassName(value);
                // Every copy is owned by the new diagram, not by the source diagram.
                Cntx.AddRelation(value, "OwnerDiagram", aNewDiagramRef);
                switch (className)
                {
                    case "BFActivity":
                        {
                            // Multi-valued relations go through AddRelations and single-valued
                            // ones through AddRelation. In both, only targets that were also
                            // copied are linked.
                            this.AddRelations(key, "ConsistsOf", value, strs);
                            this.AddRelations(key, "ConsistsOfIntegrity", value, strs);
                            this.AddRelation(key, "OwnerActivity", value, strs);
                            break;
                        }
                    case "BFServiceActivity":
                        {
                            this.AddRelation(key, "OwnerActivity", value, strs);
                            break;
                        }
                    case "BFEvent":
                        {
                            this.AddRelation(key, "OwnerActivity", value, strs);
                            break;
                        }
                    case "BFGateway":
                        {
                            this.AddRelation(key, "OwnerActivity", value, strs);
                            break;
                        }
                    case "BFSequenceFlow":
                    case "BFMessageFlow":
                    case "BFAssociation":
                        {
                            // Each end of a flow is relinked on its own. An end whose object was
                            // not copied is left unset on the new flow.
                            this.AddRelation(key, "From", value, strs);
                            this.AddRelation(key, "To", value, strs);
                            break;
                        }
                    case "BFTextannotation":
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            return strs;
        }

        /// <summary>
        /// Adds relations to Cntx.
        /// </summary>
        /// <param name="aRef"></param>
        /// <param name="aPropName"></param>
        /// <param name="aNewRef"></param>
        /// <param name="objRefHash"></param>
        protected void AddRelations(AlfaReference aRef, string aPropName, AlfaReference aNewRef, Dictionary<AlfaReference, AlfaReference> objRefHash)
        {
            // Only targets found in the map are linked on the copy. Example: if a source activity
            // consists of three children and two of them were copied, the copy gets two relations,
            // to those two copies.
            AlfaRefArray refArrayValue = Cntx.GetRefArrayValue(aRef, aPropName);
            for (int i = 0; i < refArrayValue.Count; i++)
            {
                AlfaReference item;
                if (objRefHash.TryGetValue(refArrayValue[i], out item))
                {
                    Cntx.AddRelation(aNewRef, aPropName, item);
                }
            }
        }
        
        /// <summary>
        /// Adds relation to Cntx.
        /// </summary>
        /// <param name="aRef"></param>
        /// <param name="aPropName"></param>
        /// <param name="aNewRef"></param>
        /// <param name="objRefHash"></param>
        protected void AddRelation(AlfaReference aRef, string aPropName, AlfaReference aNewRef, Dictionary<AlfaReference, AlfaReference> objRefHash)
        {
            // An empty value, or a target that was not copied, adds no relation.
            AlfaReference refValue = Cntx.GetRefValue(aRef, aPropName);
            AlfaReference item;
            if (!refValue.IsEmpty && objRefHash.TryGetValue(refValue, out item))
            {
                Cntx.AddRelation(aNewRef, aPropName, item);
            }
        }

		#region Instance sets
		/// <summary>
        /// строка с перечислением атрибутов для каждого класса, которые надо копировать. 
        /// </summary>
        /// <param name="aClassName"></param>
        /// <returns></returns>
        protected string GetCopyProperties(string aClassName)
        {
            // Every class gets these four names. The switch appends extras, so "BFEvent" yields
            // "Name,Description,Owner,NavigationDiagram,Type,Trigger", and any unlisted class gets
            // only the base four.
            string copyProps = "Name,Description,Owner,NavigationDiagram";

            switch (aClassName)
            {
                case "BFActivity":
                    {
                        copyProps += ",LoopType";
                        break;
                    }
                case "BFServiceActivity":
                    {
                        copyProps += ",BusinessService,Operations";
                        break;
                    }
                case "BFEvent":
                    {
                        copyProps += ",Type,Trigger";
                        break;
                    }
                case "BFGateway":
                    {
                        copyProps += ",Type";
                        break;
                    }

                case "BFTextAnnotaion":
                    {
                        break;
                    }
            }
            return copyProps;
        }
		#endregion
	}
}
