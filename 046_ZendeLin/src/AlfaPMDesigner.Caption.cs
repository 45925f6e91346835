namespace ZendeLin
{
    using QuanoLix;
    using AlfaCore;

    public partial class AlfaPMDesigner
    {
        /// <summary>
        /// The title of the presentation-model designer (the expand desktop's "PMDesigner" view).
        /// </summary>
        public override string GetExpandCaption()
        {
            return Tr.Translate("Presentation Model Designer");
        }
    }
}
