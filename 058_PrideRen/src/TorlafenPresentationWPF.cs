/*
 * Keeps presentation data as an XML string together with a selection list. A rescan clears both,
 * lets the base rescan run and then passes the XML string to the attached control as its data. The
 * presentation counts as empty exactly when that string is empty, and selection reads return a new
 * array built from the stored one.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class AlfaPresentationWPF : AlfaPresentationObject
    {
        #region Members
        
        protected string xml = "";
        protected AlfaRefArray selection = new AlfaRefArray();
        
        #endregion Members
        #region Constructors

        public AlfaPresentationWPF()
        {
        }

        /// <summary>
        /// Assigns the model source and definition fields directly instead of passing them to a
        /// base constructor.
        /// </summary>
        public AlfaPresentationWPF(AlfaModelSource aMS, AlfaPresentationDef anObjDef)
        {
            ms = aMS;
            objDef = anObjDef;
        }

        public AlfaPresentationWPF(AlfaView aView, AlfaControl aControl)
            : base(aView,aControl)
        {
        }

        #endregion Constructors

        #region Properties

        public string Xml
        {
            get { return xml; }
            set { xml = value; }
        }

        #endregion Properties

        #region Methods
        
        public override void Dispose()
        {
            base.Dispose();
        }

        public override void Clear()
        {
            base.Clear();
            selection.Clear();
            xml = "";
        }

        /// <summary>
        /// Only the XML string decides emptiness; a non-empty selection does not count.
        /// </summary>
        public override bool IsEmpty()
        {
            if (xml == "")
                return true;
            else
                return false;
        }

        public override bool NeedsZipping
        {
            get { return false; }
        }

        public override void SetSelection(AlfaRefArray refs)
        {
            selection.Set(refs);
        }

        public override AlfaRefArray GetSelection()
        {    
            return new AlfaRefArray(selection);
        }

        /// <summary>
        /// Produces one POSelection per selected reference, in the same order as GetSelection
        /// returns them.
        /// </summary>
        public override POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons()
        {
            POSelectionArray sAAux = new POSelectionArray();
            AlfaRefArray selRawAAux = GetSelection();
            for (int iAAux = 0; iAAux < selRawAAux.Count; iAAux++)
            {
                sAAux.Add(new POSelection(selRawAAux[iAAux]));
            }
            return sAAux;
        }

        protected override void RescanInternal()
        {
            Clear();
            base.RescanInternal();

            // Pushes whatever xml holds after the base rescan; this step is skipped when there is
            // no control.
            if (control != null)
                control.Data = xml;
        }
                                                           
        public override void PreprocessEvent(PresentationEvent e)
        {
            base.PreprocessEvent(e);

            if (e.SubType == ButtonOperation.ClassDiagramExpandHierarchy && 
                e.ActionInfo.View == "")
            {
                AlfaClass cls = ms.FindClassById(e.ActionInfo.Reference.ClassId);
                if (cls == null)
                    return;
            }
        }

        /// <summary>
        /// Builds a unique physical name from the runtime counter plus ext, for example ".xml", and
        /// registers it in tmpFiles before writing aText. Returns that physical path.
        /// </summary>
        public string CreateTmpFile(string aText, string ext)
        {
            string physFileName = AlfaRunTimeEnv.GetTmpPhysFileName(AlfaRunTimeEnv.GetCounterAsString() + ext);
            tmpFiles.Adjoin(physFileName);
            WriteFile(physFileName, aText);
            return physFileName;
        }

        #endregion Methods               
    }
}
