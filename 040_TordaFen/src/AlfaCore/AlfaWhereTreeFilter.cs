using QuanoLix;
using AlfaValueType = QuanoLix.AlfaValueType;

namespace AlfaCore
{
    /// <summary>
    /// Property picker filter of the WHERE tree of a query: offers the properties a condition
    /// can compare, that is every known property except documents and binary data. Classes
    /// are shown to reach their properties but cannot be picked as an operand.
    /// </summary>
    public class AlfaWhereTreeFilter : AlfaPropPickerFilter
    {
        public override bool CanShow(AlfaModelSource aMS, AlfaQueryProperty qp)
        {
            AlfaClass cls = aMS.FindClassByName(qp.ClassName);
            if (cls == null)
                return false;
            AlfaProperty p = cls.GetProperty(qp.Name);
            if (p == null)
                return false;
            // Documents and BLOBs cannot be compared in a condition.
            return p.Type != AlfaValueType.Document && p.Type != AlfaValueType.Bindata;
        }

        public override bool CanSelect(AlfaClass aClass)
        {
            return false;
        }
    }
}
