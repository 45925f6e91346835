/*
 * Keeps a diagram presentation's view state for saving and restoring through data-contract
 * serialization: scroll position, zoom and the id of the selected element.
 */
using System.Drawing;
using System.Runtime.Serialization;
using QuanoLix;

namespace PrideRen
{
    [DataContract()]
    public class PresentationDiagramSettings
    {
        /// <summary>
        /// Builds the key for these settings from the presentation object with the fixed tag DGRM.
        /// </summary>
        public static string CreateHashKey(AlfaPresentationObject aPO)
        {
            return AlfaPresentationObject.CreateHashKey(aPO, "DGRM");
        }

        #region Fields
        [DataMember]
        private Point scrollPos = new Point(0, 0);

        [DataMember]
        private int zoomScaling = 100;

        /// <summary>
        /// -1 means no selection; only this id is a data member, not the area object.
        /// </summary>
        [DataMember]
        private int selectedItem = -1;
        private IAlfaItemActiveArea selectedArea;
        #endregion  //Fields
        #region Accessors
        public Point ScrollPos
        {
            get { return scrollPos; }
            set { scrollPos = value; }
        }
        public int ZoomScaling
        {
            get { return zoomScaling; }
            set { zoomScaling = value; }
        }
        public IAlfaItemActiveArea SelectedArea
        {
            get { return selectedArea; }
            set
            {
                selectedArea = value;
                // Assigning null clears the area but leaves the stored id unchanged.
                if (selectedArea != null)
                {
                    selectedItem = selectedArea.Id;
                }
            }
        }
        public int SelectedItem // is used for backup/restore ; id of Gui-Element that is selected
        {
            get { return selectedItem; }
            set { selectedItem = value; }
        }
        #endregion //Accessors
        public PresentationDiagramSettings()
        {

        }
    }
}
