/*
 * Holds one information flow between a From and a To reference, and the ordered list of
 * interface-system instances that sit between them. The same order is kept in the model as
 * Predecessor and Successor values. SetISSequence loads the list from a data set.
 * AddNewObjectToISSequence appends a new instance and links it to the current last element.
 * DeleteInterfaceSystem relinks an instance's neighbours before deleting it. Only the in-memory
 * list tells these methods the order, so load it before adding or deleting.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class InformationFlowObject
	{
        public AlfaReference Reference = AlfaReference.Empty;
        public AlfaDataSet Systems;
        public AlfaReference FromOwner = AlfaReference.Empty;
        public AlfaReference ToOwner = AlfaReference.Empty;
        public AlfaReference From = AlfaReference.Empty;
        public AlfaReference To = AlfaReference.Empty;
        public InformationFlowManager.InterfaceObject Source = new InformationFlowManager.InterfaceObject("Source");
        public InformationFlowManager.InterfaceObject Target = new InformationFlowManager.InterfaceObject("Target");

        /// <summary>
        /// The endpoints are not stored here: the first element comes right after From and the last
        /// right before To.
        /// </summary>
        public List<AlfaReference> ISSequence = new List<AlfaReference>();
        
        public InformationFlowObject(AlfaReference aReference)
        {
            Reference = aReference;
        }
        
        public void SetISSequence(AlfaDataSet dsSystems)
        {
            // The list is cleared first, so a null or empty data set leaves an empty sequence
            // rather than the previous one.
            ISSequence.Clear();
            if (AlfaDataSet.IsNullOrEmpty(dsSystems))
            {
                return;
            }

            foreach (var row in dsSystems.Rows)
            {
                ISSequence.Add(row.Reference);
            }
        }
        
        public void AddNewObjectToISSequence(IAlfaContext aCntx, AlfaInstance anInst)
		{
            // With no To endpoint nothing happens: the instance gets no links and is not added to
            // the sequence.
            if (To.IsEmpty)
            {
                return;
            }

            anInst.PutValue("Successor", To);
            AlfaReference aPredecessor = From;
            if (ISSequence.Count > 0)
            {
                // For example, with sequence [A, B], new X gets Predecessor B, B gets a Successor
                // relation to X, and X gets Successor To. The list becomes [A, B, X]. With an
                // empty list, X's Predecessor is From.
                aPredecessor = ISSequence[ISSequence.Count - 1];
                aCntx.AddRelation(aPredecessor, "Successor", anInst.Reference);
            }
            anInst.PutValue("Predecessor", aPredecessor);
            ISSequence.Add(anInst.Reference);
		}
        
        public void DeleteInterfaceSystem(IAlfaContext aCntx, AlfaReference aReference)
        {
            int iIndex = ISSequence.IndexOf(aReference);
            if (iIndex >= 0)
            {
                AlfaReference aPredecessor = From;
                AlfaReference aSuccessor = To;
                if (iIndex > 0)
                {
                    aPredecessor = ISSequence[iIndex - 1];
                }
                if (iIndex < ISSequence.Count - 1)
                {
                    aSuccessor = ISSequence[iIndex + 1];
                }
                // Only interior instances are relinked; From and To get no relation back. Deleting
                // B from [A, B, C] gives A Successor C and C Predecessor A. Deleting the only
                // element adds no relations.
                if (!aPredecessor.Equals(From))
                {
                    aCntx.AddRelation(aPredecessor, "Successor", aSuccessor);
                }
                if (!aSuccessor.Equals(To))
                {
                    aCntx.AddRelation(aSuccessor, "Predecessor", aPredecessor);
                }
                ISSequence.RemoveAt(iIndex);
            }

            // The instance is deleted even when the reference was not in the sequence.
            aCntx.DeleteInstance(aReference);
        }
	}
}
