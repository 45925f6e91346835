namespace AlfaCore
{
    public partial class AlfaInstance
    {
        /// <summary>
        /// The value of the ObjectState property; "" when the class has no such property or the
        /// value is undefined.
        /// </summary>
        public string ObjectState
        {
            get
            {
                AlfaValue val = GetValue(ObjectStateManager.ObjectStateAttr);
                if (val == null || !val.Defined())
                    return "";
                return val.ToString();
            }
        }
    }
}
