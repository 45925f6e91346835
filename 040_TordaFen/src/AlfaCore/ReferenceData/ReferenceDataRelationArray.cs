/*
 * Typed view of AlfaObjectArray for relations, with lookups by exact, case-sensitive name.
 */
using QuanoLix;

namespace AlfaCore.ReferenceData {
   public class ReferenceDataRelationArray : AlfaObjectArray {
      public ReferenceDataRelationArray() { }

      public new ReferenceDataRelation this[int index] {
         get { return (ReferenceDataRelation)base[index]; }
         set { base[index] = value; }
      }

      /// <summary>
      /// Returns the first relation with the name, or null.
      /// </summary>
      public ReferenceDataRelation GetRelation(string aRelationName) {
         for(int i = 0; i < this.Count; i++) {
            ReferenceDataRelation rel = this[i];
            if(rel.Name == aRelationName) {
               return rel;
            }
         }
         return null;
      }
      /// <summary>
      /// Collects every match, in order, into a new array that is empty when nothing matches; the
      /// relations themselves are shared, not copied.
      /// </summary>
      public ReferenceDataRelationArray GetRelations(string aRelationName) {
         ReferenceDataRelationArray relations = new ReferenceDataRelationArray();
         for(int i = 0; i < this.Count; i++) {
            ReferenceDataRelation rel = this[i];
            if(rel.Name == aRelationName) {
               relations.Add(rel);
            }
         }
         return relations;
      }
   }
}
