/*
 * Untyped ArrayList of evaluation types with a typed indexer and three linear searches, by display
 * name, technical name or reference, each returning the first match or null. The parameterless
 * constructor starts with a capacity of 2.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AlfaCore
{
    public class EvaluationTypeArray : ArrayList
    {
        public EvaluationTypeArray() : base(2) 
        {
        }

        public EvaluationTypeArray(int aSize) : base(aSize) 
        {
        }

        public EvaluationTypeArray(ICollection coll) : base(coll) 
        {
        }

        /// <summary>
        /// Hides the base indexer; reading casts each element, so an item added through the untyped
        /// Add that is not an EvaluationType throws InvalidCastException here.
        /// </summary>
        new public EvaluationType this[int index]
        {
           get
           {
                return (EvaluationType)base[index];
           }
           set
           {
               base[index] = value;
           }
        }

        /// <summary>
        /// Compares with string ==, which is case-sensitive and ordinal; the first matching entry
        /// wins when names repeat.
        /// </summary>
        public EvaluationType FindByName(string aName)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Name == aName) return this[i];

            return null;
        }

        public EvaluationType FindByTechName(string aTechName)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].TechName == aTechName) return this[i];

            return null;
        }

        /// <summary>
        /// Matches by Reference.Equals, so the result depends on how AlfaReference defines
        /// equality.
        /// </summary>
        public EvaluationType Find(QuanoLix.AlfaReference aRef)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Reference.Equals(aRef)) return this[i];

            return null;
        }
    }
}
