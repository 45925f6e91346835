namespace AlfaCore
{
    public partial interface IAlfaInstance
    {
        /// <summary>
        /// The object's life-cycle state (a name of ObjectStateManager's phases); "" when the
        /// class has no state or it is not set.
        /// </summary>
        string ObjectState { get; }
    }
}
