using System.Collections;
using AlfaCore;
using ZendeLin;
using QuanoLix;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for DiagramManager.
	/// </summary>
	public class DiagramManager
	{
        #region Diagram copy functions

        /// <summary>
        /// Creates copy of diagram and all items which is belong to diagram.
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aDiagramRef">reference of diagram</param>
        /// <returns>new diagram ref</returns>
        public static AlfaReference CreateDiagramCopy(IAlfaContext aCntx, AlfaReference aDiagramRef)
        {
            return CreateDiagramCopy(aCntx, aDiagramRef, false, "");
        }

        /// <summary>
        /// Creates copy of diagram and all items which is belong to diagram.
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aDiagramRef">reference of diagram</param>
        /// <param name="bPrimary">make the primary mark for diagram</param>
        /// <param name="aNewName">new name of diagram ( if empty name will be same as primary diagram)</param>
        /// <returns>new diagram ref</returns>
        public static AlfaReference CreateDiagramCopy(IAlfaContext aCntx, AlfaReference aDiagramRef, bool bPrimary, string aNewName)
        {
            // Loads an in-memory copy of the diagram. The edits below change only this copy until
            // it is saved.
            AlfaDiagram refDiag = aCntx.ModelSource.DiagramManager.LoadRuntimeDiagram(aDiagramRef, aCntx.ModelSource);
            // With the diagram and tree node references cleared, the save below stores it as a new
            // diagram rather than over the source.
            refDiag.Reference = AlfaReference.Empty;
            refDiag.TreeNodeReference = AlfaReference.Empty;
            refDiag.DeletedObjects.Clear();

            string strOldDesc;
            
            for(int i = 0; i < refDiag.Objects.Count; i++)
            {
                AlfaDiagramObject diagObj = refDiag.Objects[i];
                // Emptied object references make each diagram object be stored as a new row.
                // Modified forces it to be written.
                diagObj.ObjRef = AlfaReference.Empty;
                diagObj.Modified = true;
                
                // A change legend item must not stay bound to the source diagram's legend object,
                // so its object reference is dropped.
                if(diagObj is AlfaDiagramUserItem && (diagObj as AlfaDiagramUserItem).ItemSource == "SystemItems:ChangeLegend")
                {
                    diagObj.ObjRef = AlfaReference.Empty;
                }
            }

            // The description is read from the source reference before the save, because it is
            // applied separately afterwards.
            strOldDesc = aCntx.GetStrValue(aDiagramRef, "DESCRIPTION");
            
            // An empty name keeps the source diagram's name.
            if(aNewName != "") 
            {
                refDiag.Name = aNewName;
            }
            
            // After this save, refDiag.Reference holds the new diagram's reference, which the
            // steps below use.
            aCntx.ModelSource.DiagramManager.SaveRuntimeDiagram(refDiag, aCntx.ModelSource);

            // An empty description is not written.
            if(strOldDesc != "")
            {
                aCntx.PutValue(refDiag.Reference, "DESCRIPTION", strOldDesc);
            }
            
            if(bPrimary)
            {
                aCntx.PutValue(refDiag.Reference, "PRIMARY", true);
            }
            
            aDiagramRef = refDiag.Reference;
            // The reference is read before Dispose, because it is the return value.
            refDiag.Dispose();
            return aDiagramRef;
        }
        /// <summary>
        /// Create a diagram copy by creating a new instance of DiagramCopyManager.
        /// </summary>
        /// <param name="aCntx"></param>
        public static void CreateDiagramCopy(IAlfaContext aCntx, AlfaReference aDiagramRef, AlfaInstance aNewInst)
        {
            DiagramCopyManager copyManager = new DiagramCopyManager(aCntx);
            copyManager.DeepCopyDiagram(aDiagramRef, aNewInst);
        }
        /// <summary>
        /// Get diagram copy of diagram
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aDiagramRef">And AlfaReference to AlfaAdminDiagram</param>
        /// <returns></returns>
        public static AlfaDiagram GetDiagramCopy(IAlfaContext aCntx, AlfaReference aDiagramRef)
        {
            // Same reset as in CreateDiagramCopy, but nothing is saved here. The caller must set
            // Reference and save the diagram.
            AlfaDiagram refDiag = aCntx.ModelSource.DiagramManager.LoadRuntimeDiagram(aDiagramRef, aCntx.ModelSource);
            refDiag.Reference = AlfaReference.Empty;
            refDiag.TreeNodeReference = AlfaReference.Empty;
            refDiag.DeletedObjects.Clear();
            
            for(int i = 0; i < refDiag.Objects.Count; i++)
            {
                AlfaDiagramObject diagObj = refDiag.Objects[i];
                diagObj.ObjRef = AlfaReference.Empty;
                diagObj.Modified = true;
                
                if(diagObj is AlfaDiagramUserItem && (diagObj as AlfaDiagramUserItem).ItemSource == "SystemItems:ChangeLegend")
                {
                    diagObj.ObjRef = AlfaReference.Empty;
                }
            }

            refDiag.Modified = true;
            return refDiag;
        }

        /// <summary>
        /// Copies diagrams.
        /// </summary>
        /// <param name="aCntx">Context.</param>
        /// <param name="fromInst">Source instance.</param>
        /// <param name="toInst">Target instance.</param>
        /// <param name="aHash">Relates new instances with old.</param>
        public static void CopyDiagrams(AlfaCore.IAlfaContext aCntx, AlfaCore.AlfaInstance fromInst, AlfaCore.AlfaInstance toInst, Hashtable aHash)
        {
            CopyDiagrams(aCntx, fromInst, toInst, "Diagrams", aHash);
        }

        /// <summary>
        /// Copies diagrams.
        /// </summary>
        /// <param name="aCntx">Context.</param>
        /// <param name="fromInst">Source instance.</param>
        /// <param name="toInst">Target instance.</param>
        /// <param name="aPropName">Source instance's property with list of diagrams.</param>
        /// <param name="aHash">Relates new instances with old.</param>
        public static void CopyDiagrams(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst, string aPropName, Hashtable aHash)
        {
            AlfaModelSource source = aCntx.ModelSource;

            // For each listed diagram, a new diagram instance is created and the unsaved copy is
            // saved under that instance's reference.
            foreach(AlfaReference diagRef in (ArrayList)aCntx.GetRefArrayValue((IAlfaInstance)fromInst, aPropName))
            {
                AlfaDiagram diag = GetDiagramCopy(aCntx, diagRef);
                AlfaInstance srcDiagInst = aCntx.GetInstance(diagRef);
                AlfaInstance newDiagInst = aCntx.CreateInstance(aCntx.GetClassName(diagRef.ClassId));
                diag.Reference = newDiagInst.Reference;
                // Only DESCRIPTION and PRIMARY are carried over from the source diagram instance.
                source.CopyInstance(srcDiagInst, newDiagInst, "DESCRIPTION,PRIMARY");

                foreach(AlfaDiagramObject diagObj in (ArrayList)diag.Objects)
                {
                    // Hashtable returns null for a missing key. Objects with no entry in aHash
                    // keep pointing to their original instances.
                    AlfaReference newRef = (AlfaReference)aHash[diagObj.ObjRef];
                    if(newRef != null)
                    {
                        diagObj.ObjRef = newRef;
                    }
                }
                
                source.DiagramManager.SaveRuntimeDiagram(diag, source);
                // The relation is added only after the diagram is saved, so toInst never lists a
                // diagram that has no content.
                aCntx.AddRelation(toInst, aPropName, newDiagInst);
                diag.Dispose();
            }
        }

        #endregion
	}
}
