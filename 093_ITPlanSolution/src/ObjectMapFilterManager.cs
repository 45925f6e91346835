/*
 * Loads a named filter from the ObjectMapFilter table: plan, release and object status lists, an
 * implemented flag and the operators that join them. The filter is then applied either as a SQL
 * where text or row by row on an in-memory dataset. Read must come first. Until it has run, the
 * lists are empty and implStatus is -1, so the where text is empty and FilterDataSet keeps every
 * row. Only the first matching filter row is used.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public class ObjectMapFilterManager
    {
        protected IAlfaContext cntx;
        protected AlfaStrArray releaseStats = new AlfaStrArray();
        protected AlfaStrArray objectStats = new AlfaStrArray();
        protected AlfaStrArray planStats = new AlfaStrArray();
        /// <summary>
        /// -1 means the implemented flag is not part of the filter; 0 requires Implemented false
        /// and 1 requires it true.
        /// </summary>
        protected int implStatus = -1;
        /// <summary>
        /// Holds the joins between the criteria in order: index 0 plan/release, 1 then object
        /// status, 2 then implemented.
        /// </summary>
        protected AlfaStrArray operations = new AlfaStrArray();
        
        public ObjectMapFilterManager(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes so a value ends inside the quoted literal, e.g. it's becomes
            // it''s; null becomes an empty string.
            return (value ?? "").Replace("'", "''");
        }

        public void Read(string filterName)
        {
            AlfaSql sql = new AlfaSql("ObjectMapFilter","Name,PlanStatuses,ReleaseStatuses,ObjectStatuses,ImplementStatus,Operations","Name");
            sql.Where = "Name like '" + EscapeSqlLiteral(filterName) + "'";
            AlfaDataSet dset = cntx.GetDataSet(sql);
            // With no matching filter the method returns early and every field keeps its earlier
            // value.
            if (dset == null || dset.Count == 0)
                return;
            string str = dset.GetString(0, "PlanStatuses");
            planStats = new AlfaStrArray(str,',');
            str = dset.GetString(0, "ReleaseStatuses");
            releaseStats = new AlfaStrArray(str,',');
            str = dset.GetString(0, "ObjectStatuses");
            objectStats = new AlfaStrArray(str,',');
            implStatus = dset.GetInt(0, "ImplementStatus");
            str = dset.GetString(0, "Operations");
            operations = new AlfaStrArray(str,',');
            // Any operator other than exactly "AND" or "OR" is replaced by "OR". The list is then
            // padded with "OR" to three entries, so operations[0..2] can be indexed safely after
            // Read. Example: "AND,xyz" becomes AND, OR, OR.
            for (int i = 0; i < operations.Count; i++)
            {
                if (operations[i] != "AND" && operations[i] != "OR")
                    operations[i] = "OR";
            }
            if( operations.Count < 3)
            {
                while (operations.Count < 3)
                    operations.Add("OR");
            }
        }

        private string GetValuesWhere(AlfaStrArray vals,string propName)
        {
            string res = "";
            if (vals.Count > 0)
            {
                for(int i  = 0;  i < vals.Count;  i++)
                {
                    res += " " + propName + " like '" + EscapeSqlLiteral(vals[i]) + "'";    
                }
                if( vals.Count > 1)
                    res = "(" + "OR" + " " + res + ")";    
            }
            return res;
        }

        private string GetImplementWhere()
        {
            string res = "";
            // Values other than 0 and 1 add no implemented condition to the SQL text.
            if(implStatus == 0)
                res = " Implemented=0";
            else if(implStatus == 1)
                res = " Implemented=1";
            return res;
        }

        public string GetFilterWhereStatement(string filterName)
        {
            string planWhere = GetValuesWhere(planStats,"PlanStatus");
            string releaseWhere = GetValuesWhere(releaseStats,"ReleaseStatus");
            string objWhere = GetValuesWhere(objectStats,"ObjectStatus");
            string implWhere = GetImplementWhere();
            // Parts are added left to right, each wrapped with the operator for its position. A
            // part is added only when it is not empty, and an empty part leaves the text
            // unchanged.
            string strWhere = planWhere;
            if(releaseWhere != "")
            {
                if(strWhere != "")
                    strWhere = "( " + operations[0] + strWhere + releaseWhere + " ) ";
                else
                    strWhere = releaseWhere;
            }

            if(objWhere != "")
            {
                if(strWhere != "")
                    strWhere = "( " + operations[1] + strWhere + objWhere + " ) ";
                else
                    strWhere = objWhere;
            }
            
            if(implWhere != "")
            {
                if(strWhere != "")
                    strWhere = "( " + operations[2] + strWhere + implWhere + " ) ";
                else
                    strWhere = implWhere;
            }

            return strWhere;

        }

        public static AlfaStrArray GetFilterNames(IAlfaContext aCntx)
        {
            AlfaStrArray names = new AlfaStrArray();
            AlfaDataSet dset = GetFiltersStringDataSet(aCntx);
            // A null dataset gives an empty list rather than an exception.
            if (dset == null)
                return names;
            for(int i = 0; i < dset.Count; i++)
            {
                names.Add(dset.GetString(i,"Name"));
            }
            return names;
        }

        public static AlfaDataSet GetFiltersStringDataSet(IAlfaContext aCntx)
        {
            AlfaSql sql = new AlfaSql("ObjectMapFilter","Name","Name");
            AlfaDataSet dset = aCntx.GetDataSet(sql);
            return dset;
        }

        /// <summary>
        /// Combines criteria strictly left to right with no precedence, skipping any criterion that
        /// is not set. Example: plan {A} and release {B} with operations[0] = "AND": a row with
        /// PlanStatus A and ReleaseStatus C gives true AND false, so it is rejected. With no
        /// criterion set, bVal stays true.
        /// </summary>
        private Boolean CheckRegardsFilter(AlfaDataSet dsStates,int idx)
        {
            string sVal = "";
            int criteria = 0;
            Boolean bVal = true;
            Boolean bTmp = false;
            if(planStats.Count > 0)
            {
                sVal = dsStates.GetString(idx,"PlanStatus");
                bVal = planStats.Contains(sVal);
                criteria = 1;
            }

            if(releaseStats.Count > 0)
            {
                sVal = dsStates.GetString(idx,"ReleaseStatus");
                bTmp = releaseStats.Contains(sVal);
                if(criteria > 0)
                {
                    if(operations[0] == "OR")
                        bVal |= bTmp;
                    else
                        bVal &= bTmp;
                }
                else
                    bVal = bTmp;
                // If plan is empty, release becomes the first criterion and operations[0] is not
                // used. Object status still uses operations[1].
                criteria++;
            }

            if(objectStats.Count > 0)
            {
                sVal = dsStates.GetString(idx,"ObjectStatus");
                bTmp = objectStats.Contains(sVal);
                if(criteria > 0)
                {
                    if(operations[1] == "OR")
                        bVal |= bTmp;
                    else
                        bVal &= bTmp;
                }
                else
                    bVal = bTmp;
                criteria++;
            }

            if(implStatus > -1)
            {
                Boolean bCheckVal = true;
                if(implStatus == 0)
                    bCheckVal = false;
                bTmp = dsStates.GetBool(idx,"Implemented");
                bTmp = (bTmp == bCheckVal);
                if(criteria > 0)
                {
                    if(operations[2] == "OR")
                        bVal |= bTmp;
                    else
                        bVal &= bTmp;
                }
                else
                    bVal = bTmp;
            }

            return bVal;
        }

        public AlfaDataSet FilterDataSet(AlfaDataSet dsStates)
        {
            // Walks from the last row down so RemoveAt does not shift rows not yet checked. The
            // dataset passed in is changed in place and the same object is returned.
            for(int i = dsStates.Count - 1; i >= 0; i--)
            {
                if(!this.CheckRegardsFilter(dsStates,i))
                    dsStates.Rows.RemoveAt(i);
            }
            return dsStates;
        }
    }
}
