/*
 * Dictionary types mapping IDs to references and back; ID keys use ReferenceDataID's value-based
 * Equals and GetHashCode.
 */
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore.ReferenceData {
   class RefByID : Dictionary<ReferenceDataID, AlfaReference> {
      public RefByID(){}
   }
   class IDByRef : Dictionary<AlfaReference, ReferenceDataID> {
      public IDByRef(){}
   }
}
