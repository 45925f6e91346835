/*
 * Sorts the connection descriptions of one node class into plain output and input lists, and those
 * with committed isolation into groups of isolated connections. Both are then used to find the
 * objects a pool of nodes connects to. Plain descriptions become property paths, which are queried
 * for the pool through a data set; each column's references are filtered by the connection's
 * target class. Isolated groups answer through their own GetConnectedObjects. The array class
 * finds the entry for a class and forwards SQL filters to every entry.
 */
using System.Collections;
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// Represents output and input connections of specified node class in one diagram pool
	/// </summary>
	public class AlfaNodeConnections
	{
		AlfaCore.AlfaModelSource ms;
        AlfaClass nodeClass;

        AlfaConnectionDescriptionArray outputs = new AlfaConnectionDescriptionArray();
        AlfaConnectionDescriptionArray inputs = new AlfaConnectionDescriptionArray();

        AlfaIsolatedConnectionsArray isoOutputs = new AlfaIsolatedConnectionsArray();
        AlfaIsolatedConnectionsArray isoInputs = new AlfaIsolatedConnectionsArray();

        public AlfaNodeConnections(AlfaModelSource aMS, AlfaClass aNodeClass)
		{
			ms = aMS;
            nodeClass = aNodeClass;
		}

        public AlfaClass NodeClass
		{
			set
			{
                nodeClass = value;
			}
			get
			{
                return nodeClass;
			}
		}

        /// <summary>
        /// A description with committed isolation goes into the group FindByDescription returns for
        /// it, and a new group is created when none exists. Any other description is appended to
        /// the plain list.
        /// </summary>
        public void AddInput(AlfaConnectionDescription aConDef)
		{
			if(!aConDef.CommitedIsolation)
			{
				inputs.Add(aConDef);
			}
			else
			{
				AlfaIsolatedConnections isolation = isoInputs.FindByDescription(aConDef);
				if(isolation == null)
				{
					isolation = new AlfaIsolatedConnections();
					isoInputs.Add(isolation);
				}
				isolation.Add(aConDef);
			}
		}
        /// <summary>
        /// Same split as AddInput, into the output collections.
        /// </summary>
        public void AddOutput(AlfaConnectionDescription aConDef)
		{
			if(!aConDef.CommitedIsolation)
			{
				outputs.Add(aConDef);
			}
			else
			{
				AlfaIsolatedConnections isolation = isoOutputs.FindByDescription(aConDef);
				if(isolation == null)
				{
					isolation = new AlfaIsolatedConnections();
					isoOutputs.Add(isolation);
				}
				isolation.Add(aConDef);
			}
		}

		/// <summary>
		/// bReverse switches from the output groups to the input groups.
		/// </summary>
		public AlfaRefArray GetIsolatedConnectedObjects(AlfaRefArray pool, bool bReverse)
		{
			AlfaIsolatedConnectionsArray isoCons = isoOutputs;
			if(bReverse)
			{
				isoCons = isoInputs;
			}
			return isoCons.GetConnectedObjects(ms, pool, bReverse);
		}

        /// <summary>
        /// Starts from the isolated results and returns them unchanged when there are no plain
        /// property paths. Otherwise it queries the pool for all paths at once and treats column i
        /// of the data set as the values of showList[i]. The matching references from each column
        /// are unioned into the result.
        /// </summary>
        public AlfaRefArray GetConnectedObjects(AlfaRefArray pool, bool bReverse)
        {
			AlfaRefArray connections = GetIsolatedConnectedObjects(pool, bReverse);
            AlfaStrArray showList = GetShowProperties(bReverse);
            if (showList.Count == 0) return connections;
            AlfaDataSet ds = ms.GetDataSet(pool, showList.ToCommaString(), "");
            for (int i = 0; i < showList.Count; i++)
            {
                AlfaRefArray column = ds.GetColumnRefArray(i);
                AlfaRefArray conns = GetConnectionRefs(column, showList[i], bReverse);
                connections = connections.Union(conns);
            }
            return connections;
        }

        /// <summary>
        /// Builds one path per plain description: the output property, or the input property when
        /// reversed. When a link class is set, .ToProperty or .FromProperty is appended; for
        /// example, output property Links with ToProperty Target gives Links.Target.
        /// </summary>
        public AlfaStrArray GetShowProperties(bool bReverse)
        {
            AlfaConnectionDescriptionArray col = outputs;
            if (bReverse)
            {
                col = inputs;
            }
            AlfaStrArray showList = new AlfaStrArray();
            for (int i = 0; i < col.Count; i++)
            {
                AlfaConnectionDescription con = col[i];
                if (!con.CommitedIsolation)
                {
                    string showProperty = "";
                    if (bReverse)
                    {
                        showProperty = con.InputProperty;
                        if (con.LinkClass != "")
                            showProperty += "." + con.FromProperty;
                    }
                    else
                    {
                        showProperty = con.OutputProperty;
                        if (con.LinkClass != "")
                            showProperty += "." + con.ToProperty;
                    }
                    showList.Adjoin(showProperty);
                }
            }
            return showList;
        }

        /// <summary>
        /// Keeps each reference whose class is known and derives from the target class of a plain
        /// description whose path equals aProp. ToClass is used forward and FromClass in reverse.
        /// Several descriptions can share one path, so a reference passes if it fits any of them.
        /// </summary>
        public AlfaRefArray GetConnectionRefs(AlfaRefArray refs, string aProp, bool bReverse)
        {
            AlfaConnectionDescriptionArray col = outputs;
            if (bReverse)
            {
                col = inputs;
            }

            AlfaRefArray outArr = new AlfaRefArray();

            for (int i = 0; i < col.Count; i++)
            {
                AlfaConnectionDescription con = col[i];
                if (!con.CommitedIsolation)
                {
                    string prop = "";
                    string con_class = "";
                    
                    if (bReverse)
                    {
                        prop = con.InputProperty;
                        if (con.LinkClass != "")
                            prop += "." + con.FromProperty;
                        con_class = con.FromClass;
                    }
                    else
                    {
                        prop = con.OutputProperty;
                        if (con.LinkClass != "")
                            prop += "." + con.ToProperty;
                        con_class = con.ToClass;
                    }
                    
                    if (prop != aProp) continue;

                    for (int j = 0; j < refs.Count; j++)
                    {
                        AlfaClass cl = ms.FindClassById(refs[j].ClassId);
                        if (cl != null && cl.HasParent(con_class))
                            outArr.Adjoin(refs[j]);
                    }
        }
            }

            return outArr;
        }

        /// <summary>
        /// The same description and filter go to both isolated sides.
        /// </summary>
        public void SetSqlFilter(QuanoLix.AlfaConnectionDescription aConDef, string aSqlFilter)
        {
            isoOutputs.SetSqlFilter(aConDef, aSqlFilter);
            isoInputs.SetSqlFilter(aConDef, aSqlFilter);
        }
    }

    /// <summary>
    /// Represents an array of TorlafenNodeConnections
    /// </summary>
    /// <seealso cref="TorlafenNodeConnections"/>
    public class AlfaNodeConnectionsArray : ArrayList
    {
		/// <summary>
		/// Default constructor. Capacity: 0
		/// </summary>
		public AlfaNodeConnectionsArray() {}
		/// <summary>
		/// Constructs TorlafenNodeConnectionsArray object with specified capacity
		/// </summary>
		public AlfaNodeConnectionsArray(int capacity)
			:base(capacity)
		{}
		/// <summary>
		/// Indexer
		/// </summary>
        public new AlfaNodeConnections this[int index]
		{
			set { base[index] = value; }
            get { return (AlfaNodeConnections)base[index]; }
		}
        /// <summary>
        /// Linear search returning the first entry whose NodeClass == aClass, or null when none
        /// matches.
        /// </summary>
        public AlfaNodeConnections Find(AlfaClass aClass)
        {
            for (int i = 0; i < Count; i++)
            {
                AlfaNodeConnections nodeCon = this[i];
                if (nodeCon.NodeClass == aClass)
                {
                    return nodeCon;
                }
            }
            return null;
        }
        public void SetSqlFilter(QuanoLix.AlfaConnectionDescription aConDef, string aSqlFilter)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].SetSqlFilter(aConDef, aSqlFilter);
            }
        }
    }
}
