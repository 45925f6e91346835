/*
 * List of records that can be searched by ID or by reference; each search returns the first record
 * whose ID or Reference equals the argument, or null.
 */
using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore.ReferenceData {
   public class ReferenceDataObjectArray : List<ReferenceDataObject> {
      public ReferenceDataObjectArray() { }
      public ReferenceDataObjectArray(int iCapacity) : base(iCapacity) { }

      public ReferenceDataObject FindByID(ReferenceDataID anID) {
         return Find(delegate(ReferenceDataObject refDat) { return refDat.ID.Equals(anID); });
      }

      public ReferenceDataObject FindByReference(AlfaReference aRef) {
         return Find(delegate(ReferenceDataObject refDat) { return refDat.Reference.Equals(aRef); });
      }
   }
}
