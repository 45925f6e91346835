namespace PrideRen
{
    public partial class AlfaPresentationObject
    {
        /// <summary>
        /// The client shows a preview of an item's object in a popup (selectors and lists set it).
        /// </summary>
        public bool ShowPreviewPopup { get; set; }

        /// <summary>
        /// Large data the web client reads in chunks through its big-data request; null when none.
        /// </summary>
        public WebBigData WebBigData { get; set; }

        /// <summary>
        /// The instance that holds the object's context variables (CreateContextInstance); null
        /// when its class has none.
        /// </summary>
        public AlfaCore.AlfaInstance ContextInstance
        {
            get { return contextInstance; }
            set { contextInstance = value; }
        }

        /// <summary>
        /// The preview data set of an item: the one the handler's OnGetPreviewDataSet puts into the
        /// action info, else the solution's preview of the item's instance (null without one).
        /// </summary>
        public virtual AlfaCore.AlfaDataSet GetPreviewDataSet(QuanoLix.AlfaReference aRef)
        {
            AlfaActionInfo info = new AlfaActionInfo();
            info.Reference = aRef;
            ExecuteActionEvent("OnGetPreviewDataSet", info);
            if (info.DataSet != null)
                return info.DataSet;
            AlfaCore.AlfaInstance inst = ms.GetActualInstance(aRef);
            return inst == null ? null : ms.Solution.GetPreviewDataSet(inst);
        }
    }
}
