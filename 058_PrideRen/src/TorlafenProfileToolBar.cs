/*
 * A presentation profile that switches the toolbar on at initialization and offers export, with
 * image, PDF, Word and PowerPoint formats, only while the view is in Data mode. It never reports
 * itself as empty.
 */
using QuanoLix;

using MibeNor;

// ReSharper disable once CheckNamespace potrebné kvôli entrypoint
namespace PrideRen
{
    public class AlfaProfileToolBar : AlfaPresentationProfile
    {
        #region Constructors

        public AlfaProfileToolBar(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
        }

        #endregion

        #region Public methods and operators

        public override void Init()
        {
            base.Init();
            // Set after base.Init, so this value is the one in place once initialization ends.
            this.HasToolBar = true;
        }
        #endregion
        #region Properties

        public override bool HasExportButton
        {
            get { return this.objView != null && this.objView.ObjectViewMode == ObjectViewMode.Data; }
        }

        protected override AlfaStrArray GetExportFormatTypes()
        {
            // Outside Data mode the result is null, not an empty list.
            if (view == null || view.ObjectViewMode != ObjectViewMode.Data) 
                return null;

            // Each added entry is a translated label, a pipe, then the extension, such as "Adobe
            // PDF|.pdf".
            var res = AlfaImage.GetExportImageTypes();
            res.Add(AlfaCore.Tr.Translate("Adobe PDF") + "|.pdf");
            res.Add(AlfaCore.Tr.Translate("Microsoft Word") + "|.docx");
            res.Add(AlfaCore.Tr.Translate("Microsoft PowerPoint") + "|.pptx");

            return res;
        }

        #endregion
        #region Nepouzit

        public override bool IsEmpty()
        {
            return false;
        }

        public override string CaptionBarString
        {
            // Reads come from the legacy caption but writes go to the base property, so a set
            // value need not come back from a later get.
            get { return LegacyCaptionBarString; }
            set { base.CaptionBarString = value; }
        }

        protected override void RescanInternal()
        {
            this.bRescaned = true;
            this.EnableAllButtons(true);
            this.GetObjectData();
            // Object data is loaded first, and the caption refresh is skipped when there is no
            // view.
            if (this.view != null)
            {
                this.view.RescanCaption();
            }
        }
        #endregion
    }
}
