namespace PrideRen
{
    public partial class AlfaPresentationDataSet
    {
        /// <summary>
        /// The caption of the profile the dataset is shown in, added after the entry name when an
        /// archive lists the dataset (TorlafenArchiveManager). Inferred from that caller and the
        /// Caption of the presentation object: the runtime caption, else the object's caption.
        /// </summary>
        public string ProfileCaption
        {
            get { return RunTimeCaption != "" ? RunTimeCaption : Caption; }
        }
    }
}
