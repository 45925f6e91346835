/*
 * Drives the property grid for a DataWorkbenchDef. It shows only the query member that matches the
 * object's query type, checks query text and names as they are entered, and supplies lists for
 * collection editors and drop-downs. The constructor and each QueryType change run EnableMembers,
 * which toggles the two query members and refreshes the grid. ChangeMember checks a new Name and
 * reacts to a QueryType change before passing the value to the base class. Collection data goes
 * out through GetObjectsForCollectionEditor and comes back through SetObjectsFromCollectionEditor,
 * and both branch on the same member names.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using System;
using System.Collections;
using System.ComponentModel;

namespace ZendeLin
{
    /// <summary>
    /// Property descriptor for DataWorkbenchDef.
    /// </summary>
    public class DataWorkbenchDefDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The second string is a type name in Namespace.Type,Assembly form, passed to the base
        /// descriptor along with the caption.
        /// </summary>
        public DataWorkbenchDefDescriptor(IAlfaPropertyGrid aGrid, DataWorkbenchDef anObj)
            : base(aGrid, anObj, "Data Workbench Definition", "ZendeLin.DataWorkbenchDefTemplate,ZendeLin")
        {
            // Sets the starting visibility of the two query members from the type the object
            // already has.
            this.EnableMembers( anObj.QueryType );
        }

        public override void ValidateMember(AlfaMemberDescriptor md, object aVal)
        {
            base.ValidateMember(md, aVal);
            if (md.Name == "AQLQuery_Design" || md.Name == "SQLQuery_Design")
            {
                DataWorkbenchDef dataWorkbench = (DataWorkbenchDef)this.baseObject;
                // The same checker handles both dialects. The flag follows the object's QueryType,
                // not which of the two members is being edited.
                AlfaSql.CheckSql(ms, (string)aVal, dataWorkbench.QueryType == DataWorkbenchDef.QueryTypes.AQL);
            }
        }

        protected void EnableMembers( DataWorkbenchDef.QueryTypes aType  )
        {
            // Only the two query members are touched. With AQL, AQLQuery_Design is shown and
            // SQLQuery_Design is hidden. With NativeSql it is the reverse, and with any other type
            // both are hidden.
            for(int i=0; i<Members.Count; i++) 
            {
                AlfaMemberDescriptor md = (AlfaMemberDescriptor)Members[i];

                switch( md.Name )
                {
                    case "AQLQuery_Design":
                        md.Visible = ( aType == DataWorkbenchDef.QueryTypes.AQL );
                        break;
                    case "SQLQuery_Design": // native query
                        md.Visible = ( aType == DataWorkbenchDef.QueryTypes.NativeSql );
                        break;
                }
            }

            // A single refresh after the loop redraws the grid with both visibility changes in
            // place.
            grid.Refresh();
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "Name")
            {
                // On a name clash this throws ArgumentException, so base.ChangeMember is never
                // reached and the change stops here.
                CheckName(md, (string)aVal);
            }

            if( md.Name == "QueryType")
            {
                DataWorkbenchDef.QueryTypes type = (DataWorkbenchDef.QueryTypes)aVal;
                DataWorkbenchDef dataWorkbench = (DataWorkbenchDef)this.baseObject;
                // Visibility follows the newly chosen type at once.
                this.EnableMembers( type );

                // base.ChangeMember has not run yet, so QueryType still holds the old type.
                // Switching from AQL to NativeSql clears Query, while choosing the same type again
                // keeps it.
                if (type != dataWorkbench.QueryType)
                    dataWorkbench.Query = "";
            }  
            return base.ChangeMember(md, aVal);
        }

        public void CheckName( AlfaMemberDescriptor md, string aName )
        {
            var existingElement = grid.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(aName);
            // A match that is this very object is allowed, so keeping its own name passes.
            if( existingElement != null && existingElement != baseObject )
                throw new ArgumentException(Tr.Translate("A data workbench with the same name already exists. Please define a unique name for the selected data workbench."), Tr.Translate("Name"));

            // The general name rules run only after the uniqueness check passes.
            MMDesignUtils.CheckName(aName, false, 128);
        }

        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            DataWorkbenchDef dataWorkbench = (DataWorkbenchDef)this.BaseObject;

            if( pd.Name == "SubEntries")
            {
                DataWorkbenchSubEntryDefArray destList = new DataWorkbenchSubEntryDefArray();
                // The editor receives a new array filled from SubEntries, not the SubEntries array
                // itself.
                destList.AddRange(dataWorkbench.SubEntries);
                return destList;
            }
            else if (pd.Name == "ExtReportGroups")
            {
                AlfaStrArray destList = new AlfaStrArray();
                for (int i = 0; i < dataWorkbench.ExtReportGroups.Count; i++)
                {
                    // Each current group is appended both to the caller's attrArray and to
                    // destList, in stored order.
                    attrArray.Add(dataWorkbench.ExtReportGroups[i]);
                    destList.Add(dataWorkbench.ExtReportGroups[i]);
                }

                AlfaStrArray sourceList = new AlfaStrArray();
                var reportGroups = ms.DataWorkbenchManager.ReportGroups;
                foreach (var rg in reportGroups)
                {
                    // Only report groups not already chosen are offered. With ExtReportGroups [B]
                    // and report groups A, B and C, destList is [B] and sourceList is [A, C].
                    if (!destList.Contains(rg.Name))
                    {
                        sourceList.Add(rg.Name);
                    }
                }
                sourceList.Sort();

                // Returns a two-entry array: the chosen names first, then the sorted available
                // names.
                return new AlfaStrArray() { destList, sourceList };
            }

            return new AlfaStrArray(); // just to avoid crash in member collection
        }

        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            var dataWorkbench = (DataWorkbenchDef)this.BaseObject;

            if (pd.Name == "ExtReportGroups")
            {
                AlfaStrArray destList = new AlfaStrArray();
                destList.Set(resArray);
                return destList;
            }
            if( pd.Name == "SubEntries")
            {
                DataWorkbenchSubEntryDefArray destList = new DataWorkbenchSubEntryDefArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    // Each entry is cast, so an entry of any other type throws
                    // InvalidCastException.
                    DataWorkbenchSubEntryDef dw = (DataWorkbenchSubEntryDef)resArray[i];
                    destList.Add(dw);
                }
                return destList;
            }
            
            // Any other member gets null.
            return null;
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // ClassName and Group both get a value list. All other members defer to the base
            // class.
            if (md.Name == "ClassName")
                return true;

            if (md.Name == "Group")
            {
                return true;
            }
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // ClassName accepts only the listed values. Group is not exclusive, so a value outside
            // the list can be entered.
            if (md.Name == "ClassName")
                return true;

            if( md.Name == "Group")
            {
                return false;
            }
            return base.IsMemberCollectionExclusive(md);
        }

        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "ClassName")
            {
                AlfaStrArray classNames = this.grid.ModelSource.GetAllClassNames(true, base.IsDesignLight, true, false);
                // Class names are sorted. The group list below is not sorted and keeps the order
                // GetAllGroups returns.
                classNames.Sort();
                return new TypeConverter.StandardValuesCollection(classNames);
            }
            else if (md.Name == "Group")
            {
                AlfaStrArray classGroups = MS.DataWorkbenchManager.DataWorkbenches.GetAllGroups();
                // The empty entry goes in at index 0, so it is listed first.
                classGroups.Insert(0, ""); // No group option is used as generic value
                return new TypeConverter.StandardValuesCollection(classGroups);
            }
            return base.GetMemberCollection(md);
        }
    }
}
