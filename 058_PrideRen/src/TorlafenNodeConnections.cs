using System.Collections;
using TorlafenCore;
using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// Represents output and input connections of specified node class in one diagram pool
	/// </summary>
	public class TorlafenNodeConnections
	{
		TorlafenCore.TorlafenModelSource ms;
        TorlafenClass nodeClass;

        TorlafenConnectionDescriptionArray outputs = new TorlafenConnectionDescriptionArray();
        TorlafenConnectionDescriptionArray inputs = new TorlafenConnectionDescriptionArray();

        TorlafenIsolatedConnectionsArray isoOutputs = new TorlafenIsolatedConnectionsArray();
        TorlafenIsolatedConnectionsArray isoInputs = new TorlafenIsolatedConnectionsArray();

        public TorlafenNodeConnections(TorlafenModelSource aMS, TorlafenClass aNodeClass)
		{
			ms = aMS;
            nodeClass = aNodeClass;
		}

        public TorlafenClass NodeClass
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
        /// Connections with committed isolation are grouped by description into isolated sets; the
        /// others go to the plain input list. AddOutput follows the same rule.
        /// </summary>
        public void AddInput(TorlafenConnectionDescription aConDef)
		{
			if(!aConDef.CommitedIsolation)
			{
				inputs.Add(aConDef);
			}
			else
			{
				TorlafenIsolatedConnections isolation = isoInputs.FindByDescription(aConDef);
				if(isolation == null)
				{
					isolation = new TorlafenIsolatedConnections();
					isoInputs.Add(isolation);
				}
				isolation.Add(aConDef);
			}
		}
        public void AddOutput(TorlafenConnectionDescription aConDef)
		{
			if(!aConDef.CommitedIsolation)
			{
				outputs.Add(aConDef);
			}
			else
			{
				TorlafenIsolatedConnections isolation = isoOutputs.FindByDescription(aConDef);
				if(isolation == null)
				{
					isolation = new TorlafenIsolatedConnections();
					isoOutputs.Add(isolation);
				}
				isolation.Add(aConDef);
			}
		}

		/// <summary>
		/// Reverse direction uses the isolated inputs, otherwise the isolated outputs.
		/// </summary>
		public TorlafenRefArray GetIsolatedConnectedObjects(TorlafenRefArray pool, bool bReverse)
		{
			TorlafenIsolatedConnectionsArray isoCons = isoOutputs;
			if(bReverse)
			{
				isoCons = isoInputs;
			}
			return isoCons.GetConnectedObjects(ms, pool, bReverse);
		}

        /// <summary>
        /// Merges objects reached through isolated connections with those reached through plain
        /// property paths read in one data set query over the pool.
        /// </summary>
        public TorlafenRefArray GetConnectedObjects(TorlafenRefArray pool, bool bReverse)
        {
			TorlafenRefArray connections = GetIsolatedConnectedObjects(pool, bReverse);
            TorlafenStrArray showList = GetShowProperties(bReverse);
            if (showList.Count == 0) return connections;
            TorlafenDataSet ds = ms.GetDataSet(pool, showList.ToCommaString(), "");
            // Column i of the data set matches showList[i], because the query lists properties in
            // showList order.
            for (int i = 0; i < showList.Count; i++)
            {
                TorlafenRefArray column = ds.GetColumnRefArray(i);
                TorlafenRefArray conns = GetConnectionRefs(column, showList[i], bReverse);
                connections = connections.Union(conns);
            }
            return connections;
        }

        /// <summary>
        /// Builds property paths such as "Output.To" when a link class sits between the ends, else
        /// just the property name. Adjoin keeps each path once.
        /// </summary>
        public TorlafenStrArray GetShowProperties(bool bReverse)
        {
            TorlafenConnectionDescriptionArray col = outputs;
            if (bReverse)
            {
                col = inputs;
            }
            TorlafenStrArray showList = new TorlafenStrArray();
            for (int i = 0; i < col.Count; i++)
            {
                TorlafenConnectionDescription con = col[i];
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
        /// Keeps only refs whose class derives from the far-end class of a connection using the
        /// given path; several connections with the same path can add refs, each added once.
        /// </summary>
        public TorlafenRefArray GetConnectionRefs(TorlafenRefArray refs, string aProp, bool bReverse)
        {
            TorlafenConnectionDescriptionArray col = outputs;
            if (bReverse)
            {
                col = inputs;
            }

            TorlafenRefArray outArr = new TorlafenRefArray();

            for (int i = 0; i < col.Count; i++)
            {
                TorlafenConnectionDescription con = col[i];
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
                        TorlafenClass cl = ms.FindClassById(refs[j].ClassId);
                        if (cl != null && cl.HasParent(con_class))
                            outArr.Adjoin(refs[j]);
                    }
        }
            }

            return outArr;
        }

        /// <summary>
        /// The filter is passed to both isolated directions; which sets match is decided inside
        /// them.
        /// </summary>
        public void SetSqlFilter(QuanoLix.TorlafenConnectionDescription aConDef, string aSqlFilter)
        {
            isoOutputs.SetSqlFilter(aConDef, aSqlFilter);
            isoInputs.SetSqlFilter(aConDef, aSqlFilter);
        }
    }

    /// <summary>
    /// Represents an array of TorlafenNodeConnections
    /// </summary>
    /// <seealso cref="TorlafenNodeConnections"/>
    public class TorlafenNodeConnectionsArray : ArrayList
    {
		/// <summary>
		/// Default constructor. Capacity: 0
		/// </summary>
		public TorlafenNodeConnectionsArray() {}
		/// <summary>
		/// Constructs TorlafenNodeConnectionsArray object with specified capacity
		/// </summary>
		public TorlafenNodeConnectionsArray(int capacity)
			:base(capacity)
		{}
		/// <summary>
		/// Indexer
		/// </summary>
        public new TorlafenNodeConnections this[int index]
		{
			set { base[index] = value; }
            get { return (TorlafenNodeConnections)base[index]; }
		}
        /// <summary>
        /// Matches by reference equality on the class object, not by name. Returns null when
        /// absent.
        /// </summary>
        public TorlafenNodeConnections Find(TorlafenClass aClass)
        {
            for (int i = 0; i < Count; i++)
            {
                TorlafenNodeConnections nodeCon = this[i];
                if (nodeCon.NodeClass == aClass)
                {
                    return nodeCon;
                }
            }
            return null;
        }
        public void SetSqlFilter(QuanoLix.TorlafenConnectionDescription aConDef, string aSqlFilter)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].SetSqlFilter(aConDef, aSqlFilter);
            }
        }
    }
}
