/*
 * Builds a selectable data set of property groups with translated captions, preselecting the group
 * stored in the object's PropertyGroup value.
 */
using QuanoLix;
using AlfaCore;
using System.Linq;

namespace ITPlan
{
    class PropertyGroupsDatasetProvider
    {
        const string PROPERTYGROUP_PROP_NAME = "PropertyGroup";

        internal AlfaDataSet CreateGroupsDataSet(IAlfaContext cntx, AlfaPropertyGroupArray propertyGroups, AlfaReference objectReference)
        {
            AlfaStrArray propGroupNames = new AlfaStrArray();
            AlfaStrArray propGroupCaptions = new AlfaStrArray();
            foreach (AlfaPropertyGroup propertyGroup in propertyGroups)
            {
                propGroupNames.Add(propertyGroup.Name);
                // An empty or null Caption falls back to the translated group name, so every row
                // shows some text.
                propGroupCaptions.Add(string.IsNullOrEmpty(propertyGroup.Caption) ? Tr.Translate(propertyGroup.Name) : Tr.Translate(propertyGroup.Caption));
            }
            AlfaDataSet propGroupsDs = cntx.CreateStringDataSet(propGroupNames, propGroupCaptions, true, true);

            string selPropGroupName = cntx.GetStrValue(objectReference, PROPERTYGROUP_PROP_NAME);
            // An empty stored value leaves no row selected.
            if (!string.IsNullOrEmpty(selPropGroupName))
            {
                propGroupsDs.Select(selPropGroupName, true);
            }

            return propGroupsDs;
        }
    }
}
