namespace PrideRen
{
    /// <summary>
    /// The services builder registers this factory as a button-operation sub-view factory; its
    /// Create(AlfaPresentationObject) already has that interface's form.
    /// </summary>
    internal partial class EditPageOfContentAreaSubviewFactory : PrideRen.SubViews.IPresentationObjectButtonOperationSubviewFactory
    {
    }
}
