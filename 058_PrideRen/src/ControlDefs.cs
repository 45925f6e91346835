/*
 * Defines control descriptions for value editors: the base sets its Type to "ValueControl" and
 * holds choice, range and enum settings, and the role variant adds a "Role" SubType and role
 * traits.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ClassModel;

namespace PrideRen
{
    public class RoleValueControlDef : ValueControlDef
    {
        /// <summary>
        /// The only constructor replaces this initial value with its argument.
        /// </summary>
        public RoleTypeTraitsFlags RoleTypeTraits { get; } = RoleTypeTraitsFlags.TypeTraitsMask;
        public RoleValueControlDef(RoleTypeTraitsFlags roleTypeTraits) 
        {
            // The base constructor has already run and set Type to "ValueControl", so a role
            // control keeps that Type and is told apart by SubType.
            SubType = "Role";
            RoleTypeTraits = roleTypeTraits;
        }
    }

    public  class ValueControlDef : AlfaControlDef
    {
        public  InplaceEditChoicePresentationStyle ChoicePresentationStyle { get; set; }
        
        public  AlfaDataSet RangeDataset { get; set; }
        
        public  bool  IsIntEnum { get; set; }
        
        public ValueControlDef()
        {
            Type = "ValueControl";
        }
    }
}
