/*
 * Carries a view's controls, captions and display flags as one part of a server response. The
 * control list is created with the model and has no setter, so callers fill that same list.
 */
using System.Collections.Generic;
using MibeNor.Model.UITheme;
using MibeNor.Model.Response.AlfaControlModels;

namespace MibeNor.Model.Response
{
    public class AlfaViewModel : ResponseModelPart
    {
        /// <summary>
        /// The string converts implicitly through the ElementsPositioningTypes constructor, which
        /// throws ArgumentOutOfRangeException for any value other than "absolute" or "flow".
        /// </summary>
        public ElementsPositioningTypes PositioningType = "absolute";
        private List<AlfaControlModelBase> _controls = new List<AlfaControlModelBase>();
        public List<AlfaControlModelBase> Controls
        {
            get
            {
                return _controls;
            }
        }

        /// <summary>
        /// Starts as an empty string, so readers get text rather than null until a caption is set.
        /// </summary>
        private string caption = string.Empty;
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
            }
        }

        private string subcaption = string.Empty;
        public string Subcaption
        {
            get
            {
                return subcaption;
            }
            set
            {
                subcaption = value;
            }
        }

        public bool HasFilterPopup
        {
            get;
            set;
        }

        public bool IsViewEmbedded
        {
            get;
            set;
        }

        public MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DataQualityFindingsModel DataQualityFindings { get; set; }

        public bool IsReadOnly { get; set; } = false/*default value*/;
    }
}
