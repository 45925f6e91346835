namespace AlfaCore
{
    /// <summary>
    /// An application link placed directly in a guide page navigator (beside the navigator items).
    /// </summary>
    public partial class GPNavigatorAppLink : GPAppLink
    {
        public GPNavigatorAppLink(GPProject aProject) : base(aProject)
        {
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.NavigatorAppLink; }
        }
    }
}
