/*
 * Collects the link objects that join model objects through one link class, and lets callers look
 * up, per object, the links leaving it and the links arriving at it, or find the objects at the
 * other end. AlfaIsolatedConnections groups connection descriptions: the first one added supplies
 * the link class and the from and to property names used in every query, while all of them supply
 * the end classes used for filtering. LoadConnections must run before GetOutputs and GetInputs,
 * which only read the two tables it fills; GetConnectedObjects runs its queries afresh on each
 * call. The array type forwards each call to every entry and unions the results.
 */
using System;
using System.Collections;

using QuanoLix;

using AlfaCore;


namespace PrideRen
{
	/// <summary>
	/// class TorlafenIsolatedConnections
	/// </summary>
	public class AlfaIsolatedConnections
	{
        #region Fields
        
        private AlfaConnectionDescriptionArray conDefs = new AlfaConnectionDescriptionArray();
        /// <summary>
        /// The first description passed to Add; until then it is null, so the link properties read
        /// as empty strings and both query methods return at once.
        /// </summary>
        private AlfaConnectionDescription con = null;
        /// <summary>
        /// Maps an object reference to the link objects whose from property points at it, held as
        /// RefHashArray values; it is filled only by LoadConnections and never cleared, so repeated
        /// loads add to it.
        /// </summary>
        private Hashtable outputs = new Hashtable();
        /// <summary>
        /// Maps an object reference to the link objects whose to property points at it.
        /// </summary>
        private Hashtable inputs = new Hashtable();
        
        /// <summary>
        /// An extra condition joined into every query's where clause when it is not empty.
        /// </summary>
        private string sqlFilter = "";
        
        #endregion Fields

        #region Constructors
        public AlfaIsolatedConnections()
        {
        }
        
        public string LinkClass
        {
            get
            {
                if(con == null)
                {
                    return "";
                }
            
                return con.LinkClass;
            }
        }
        
        public string FromProperty
        {
            get
            {
                if(con == null)
                {
                    return "";
                }
            
                return con.FromProperty;
            }
        }
        
        public string ToProperty
        {
            get
            {
                if(con == null)
                {
                    return "";
                }
            
                return con.ToProperty;
            }
        }
        
        public string SqlFilter
        {
            set
            {
                sqlFilter = value;
            }
            
            get
            {
                return sqlFilter;
            }
        }
        
        #endregion Constructors
        
        #region Methods
        
        /// <summary>
        /// Compares the given description object with ==, against every description added and not
        /// only the first.
        /// </summary>
        public bool HasDescription(AlfaConnectionDescription aConDef)
        {
            for(int i = 0; i < conDefs.Count; i++)
            {
                if((AlfaConnectionDescription)conDefs[i] == aConDef)
                {
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Only the first description becomes con; later ones are kept for HasDescription and for
        /// the end classes that GetNodeClasses collects.
        /// </summary>
        public void Add(AlfaConnectionDescription aConDef)
        {
            if(conDefs.Count == 0)
            {
                con = aConDef;
            }
            
            conDefs.Add(aConDef);
        }
        
        /// <summary>
        /// Returns the link objects recorded as leaving aRef, or null when LoadConnections recorded
        /// none.
        /// </summary>
        public AlfaRefArray GetOutputs(AlfaReference aRef)
        {
            RefHashArray hashRefs = (RefHashArray)outputs[aRef];

            if(hashRefs != null)
            {
                return hashRefs.RefArray;
            }
            
            return null;
        }
        
        public AlfaRefArray GetInputs(AlfaReference aRef)
        {
            RefHashArray hashRefs = (RefHashArray)inputs[aRef];

            if(hashRefs != null)
            {
                return hashRefs.RefArray;
            }
            
            return null;
        }
        
        /// <summary>
        /// Fills outputs and inputs for links that touch any reference in refs, in two passes: the
        /// first queries links whose from property is in refs, the second links whose to property
        /// is in refs. Each link found records itself under its from value in outputs and under its
        /// to value in inputs, so a link with both ends in refs is met in both passes. Returns
        /// without querying when there is no description or no refs, or when the link class or
        /// either property cannot be found.
        /// </summary>
        public void LoadConnections(AlfaModelSource ms, AlfaRefArray refs)
        {
            if(con == null)
            {
                return;
            }
            
            if(refs.Count == 0)
            {
                return;
            }
            
            AlfaClass cls = ms.FindClassByName(con.LinkClass);
            
            if(cls == null)
            {
                return;
            }
            
            AlfaProperty fromProperty = cls.GetProperty(con.FromProperty);
            AlfaProperty toProperty = cls.GetProperty(con.ToProperty);
            
            if(fromProperty == null || toProperty == null)
            {
                return;
            }
            
            RefHashArray hashRefs = new RefHashArray(refs);
            
            // The column order matters: GetReference(0) below reads the from value and
            // GetReference(1) the to value.
            string selectProps = con.FromProperty + "," + con.ToProperty;
            
            AlfaSql sql = null;
            
            AlfaDataSet ds = null;
            
            // Splits refs into queries of at most 500; for example, 1200 refs give chunks starting
            // at 0, 500 and 1000, the last holding 200, so each pass runs three queries.
            int chunkSize = 500;
            
            // need to read in chunks to prevent parse errors caused by too large queries
            for(int iChunk = 0; iChunk < refs.Count; iChunk += chunkSize)
            {
                AlfaRefArray chunkRefs = new AlfaRefArray();
                for(int j = iChunk; j < refs.Count && j < iChunk + chunkSize; j++)
                {
                    chunkRefs.Add(refs[j]);
                }
                sql = new AlfaSql(con.LinkClass, selectProps, "");
                
                sql.Where = con.FromProperty + " IN " + chunkRefs.ToString_AQL();
                
                if(sqlFilter != "")
                {
                    // Wraps both conditions as "(AND where filter)", the query language's prefix
                    // form of a conjunction.
                    sql.Where = " (AND " + sql.Where + " " + sqlFilter + " )"; 
                }
                ds = ms.GetDataSet(sql);
                
                for(int i = 0; i < ds.Count; i++)
                {
                    // aRef is the link object itself, which is what gets stored; the reads that
                    // follow take its from and to ends.
                    AlfaReference aRef = ds[i].Reference;
                    AlfaReference conToValue = ds[i].GetReference(0);

                    // Skips links whose from value is empty or is not among the requested refs.
                    if(!conToValue.IsEmpty)
                    {
                        if(hashRefs.Contains(conToValue))
                        {
                            // get value
                            RefHashArray set = (RefHashArray)outputs[conToValue];
                            
                            if(set == null)
                            {
                                set = new RefHashArray();
                                outputs.Add(conToValue, set);
                            }
                            
                            set.Adjoin(aRef);
                        
                            // The to value is recorded without checking it against refs, so inputs
                            // can gain keys outside the requested set.
                            conToValue = ds[i].GetReference(1);
                            set = (RefHashArray)inputs[conToValue];
                            
                            if(set == null)
                            {
                                set = new RefHashArray();
                                inputs.Add(conToValue, set);
                            }
                            
                            set.Adjoin(aRef);
                        }
                    }
                }
            }
            
            for(int iChunk = 0; iChunk < refs.Count; iChunk += chunkSize)
            {
                AlfaRefArray chunkRefs = new AlfaRefArray();
                for(int j = iChunk; j < refs.Count && j < iChunk + chunkSize; j++)
                {
                    chunkRefs.Add(refs[j]);
                }
                
                sql = new AlfaSql(con.LinkClass, selectProps, "");
                
                sql.Where = con.ToProperty + " IN " + chunkRefs.ToString_AQL();
                
                if(sqlFilter != "")
                {
                    sql.Where = " (AND " + sql.Where + " " + sqlFilter + " )";
                }
                ds = ms.GetDataSet(sql);
                
                for(int i = 0; i < ds.Count; i++)
                {
                    AlfaReference aRef = ds[i].Reference;
                    // In this pass the to value is checked against refs, and the from value is
                    // recorded in outputs without a check.
                    AlfaReference conFromValue = ds[i].GetReference(1);
                    if(!conFromValue.IsEmpty)
                    {
                        if(hashRefs.Contains(conFromValue))
                        {
                            // get value
                            RefHashArray hash = (RefHashArray)inputs[conFromValue];
                            
                            if(hash == null)
                            {
                                hash = new RefHashArray();
                                inputs.Add(conFromValue, hash);
                            }
                            
                            hash.Adjoin(aRef);
                        
                            conFromValue = ds[i].GetReference(0);
                            hash = (RefHashArray)outputs[conFromValue];
                            
                            if(hash == null)
                            {
                                hash = new RefHashArray();
                                outputs.Add(conFromValue, hash);
                            }
                            
                            hash.Adjoin(aRef);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the objects at the far end of links that touch refs. Without bReverse it matches
        /// links whose from property contains a ref and returns their to values; with bReverse it
        /// matches on the to property and returns the from values. Results are limited to objects
        /// whose class has one of the descriptions' end classes as a parent, and are left
        /// unfiltered when that list is empty.
        /// </summary>
        public AlfaRefArray GetConnectedObjects(AlfaModelSource ms, AlfaRefArray refs, bool bReverse)
        {
            RefHashArray hashRefs = new RefHashArray();
            
            if(con == null)
            {
                return hashRefs.RefArray;
            }

            AlfaClass cls = ms.FindClassByName(con.LinkClass);
            
            if(cls == null)
            {
                return hashRefs.RefArray;
            }
            
            // fromProperty is the column that is read and toProperty the column that is matched;
            // by default the code reads ToProperty and matches on FromProperty.
            string fromProperty = con.ToProperty;
            string toProperty = con.FromProperty;
            
            if(bReverse)
            {
                toProperty = con.ToProperty;
                fromProperty = con.FromProperty;
            }
            
            AlfaStrArray nodeClasses = new AlfaStrArray();
            GetNodeClasses(nodeClasses, bReverse);

            int chunkSize = 500;
            
            // need to read in chunks to prevent parse errors caused by too large queries
            for(int iChunk = 0; iChunk < refs.Count; iChunk += chunkSize)
            {
                AlfaRefArray chunkRefs = new AlfaRefArray();
                for(int j = iChunk; j < refs.Count && j < iChunk + chunkSize; j++)
                {
                    chunkRefs.Add(refs[j]);
                }
                AlfaSql sql = new AlfaSql(con.LinkClass, fromProperty);

                // Uses CONTAINSOR with the chunk's SQL string, unlike the IN form that
                // LoadConnections uses.
                sql.Where = toProperty + " CONTAINSOR " + chunkRefs.ToSqlString();

                if(sqlFilter != "")
                {
                    sql.Where = " (AND " + sql.Where + " " + sqlFilter + " )"; 
                }
                AlfaDataSet ds = ms.GetDataSet(sql);
                
                for(int i = 0; i < ds.Count; i++)
                {
                    AlfaReference aRef = ds.GetReference(i, fromProperty);
                    
                    if(!aRef.IsEmpty)
                    {
                        if(nodeClasses.Count > 0)
                        {
                            // When a class filter applies, a reference whose class id resolves to
                            // no class is dropped.
                            AlfaClass refCls = ms.FindClassById(aRef.ClassId);
                            
                            if(refCls != null)
                            {
                                foreach(string className in nodeClasses)
                                {
                                    if(refCls.HasParent(className))
                                    {
                                        hashRefs.Adjoin(aRef);
                                    
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            hashRefs.Adjoin(aRef);
                        }
                    }
                }
            }
            
            return hashRefs.RefArray;
        }
        
        /// <summary>
        /// Gathers the ToClass of every description for forward lookups, or the FromClass for
        /// reverse ones.
        /// </summary>
        private void GetNodeClasses(AlfaStrArray classes, bool bReverse)
        {
            foreach(AlfaConnectionDescription conDef in conDefs)
            {
                if(bReverse)
                {
                    classes.Adjoin(conDef.FromClass);
                }
                else
                {
                    classes.Adjoin(conDef.ToClass);
                }
            }
        }
        #endregion Methods
	}
	
    /// <summary>
    /// class TorlafenIsolatedConnectionsArray
    /// </summary>
    
	public class AlfaIsolatedConnectionsArray : ArrayList
	{
        #region Constructors

        public AlfaIsolatedConnectionsArray()
        {
        }
		
        public AlfaIsolatedConnectionsArray(int capacity)
            : base(capacity)
        {
        }


        #endregion Constructors

        #region Properties
        
        public new AlfaIsolatedConnections this[int index]
        {
            get
            {
                return (AlfaIsolatedConnections)base[index];
            }
            
            set
            {
                base[index] = value;
            }
        }

        #endregion Properties

        #region Methods
        
        /// <summary>
        /// Returns the first entry that holds this exact description object, or null.
        /// </summary>
        public AlfaIsolatedConnections Find(AlfaConnectionDescription aConDef)
        {
            for(int i = 0; i < Count; i++)
            {
                AlfaIsolatedConnections conns = this[i];
                
                if(conns.HasDescription(aConDef))
                {
                    return conns;
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Matches on the link class and both property names of each entry's first description
        /// rather than on the object, so an equal description built separately still finds its
        /// entry; an entry with no description has empty names.
        /// </summary>
        public AlfaIsolatedConnections FindByDescription(AlfaConnectionDescription aConDef)
        {
            for(int i = 0; i < Count; i++)
            {
                AlfaIsolatedConnections conns = this[i];
                
                if(conns.LinkClass == aConDef.LinkClass
                    && conns.FromProperty == aConDef.FromProperty
                    && conns.ToProperty == aConDef.ToProperty)
                {
                    return conns;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Loads every entry with the same refs; each entry fills only its own tables.
        /// </summary>
        public void LoadConnections(AlfaModelSource ms, AlfaRefArray refs)
        {
            for(int i = 0; i < Count; i++)
            {
                this[i].LoadConnections(ms, refs);
            }
        }

        /// <summary>
        /// Returns null when the list is empty. Otherwise it starts from the first entry's result,
        /// which may be null, and unions in later non-null results; while the running result is
        /// still null, the next entry's result takes its place.
        /// </summary>
        public AlfaRefArray GetOutputs(AlfaReference aRef)
        {
            AlfaRefArray refs = null;

            for(int i = 0; i < Count; i++)
            {
                AlfaRefArray tempRefs = this[i].GetOutputs(aRef);
                
                if(refs == null)
                {
                    refs = tempRefs;
                }
                else if(tempRefs != null)
                {
                    refs = refs.Union(tempRefs);
                }
            }
            
            return refs;
        }
        
        /// <summary>
        /// Starts from an empty array and unions in each entry's non-null result, so it returns an
        /// empty array rather than null when nothing is recorded.
        /// </summary>
        public AlfaRefArray GetInputs(AlfaReference aRef)
        {
            AlfaRefArray refs = new AlfaRefArray();

            for(int i = 0; i < Count; i++)
            {
                AlfaRefArray tempRefs = this[i].GetInputs(aRef);
             
                if(refs == null)
                {
                    refs = tempRefs;
                }
                else if(tempRefs != null)
                {
                    refs = refs.Union(tempRefs);
                }
           }
            
            return refs;
        }

        /// <summary>
        /// Unions the results of all entries, and returns an empty array, never null, when the list
        /// is empty.
        /// </summary>
        public AlfaRefArray GetConnectedObjects(AlfaModelSource ms, AlfaRefArray refs, bool bReverse)
        {
            AlfaRefArray conRefs = null;

            for(int i = 0; i < Count; i++)
            {
                AlfaRefArray tempRefs = this[i].GetConnectedObjects(ms, refs, bReverse);
                
                if(conRefs == null)
                {
                    conRefs = tempRefs;
                }
                else if(tempRefs != null)
                {
                    conRefs = conRefs.Union(tempRefs);
                }
            }
            
            if(conRefs == null)
            {
                conRefs = new AlfaRefArray();
            }
            
            return conRefs;
        }
        
        /// <summary>
        /// Sets the filter on every entry that holds this exact description object; it applies to
        /// the next query those entries run.
        /// </summary>
        public void SetSqlFilter(AlfaConnectionDescription aConDef, string aSqlFilter)
        {
            for (int i = 0; i < Count; i++)
            {
                AlfaIsolatedConnections conns = this[i];

                if (conns.HasDescription(aConDef))
                {
                    conns.SqlFilter = aSqlFilter;
                }
            }
        }
        
        #endregion Methods
	}
}
