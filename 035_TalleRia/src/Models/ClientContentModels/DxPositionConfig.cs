/*
 * Position description held entirely as plain strings: seven properties with no defaults, plus two
 * nested classes of string constants for collision handling and named anchor points. Every
 * property starts null and accepts any text. This type is separate from
 * DxPositionConfigClientModel, which is the type the context menu's Position property uses.
 */
using TalleRia.Models.ClientContentModels;

namespace TalleRia.Models.ClientContentModels {
    public class DxPositionConfig {
        /// <summary>
        /// Single-word values name one mode each. The two-word values join two of those modes with
        /// a space; for example, "flip fit" combines Flip and Fit.
        /// </summary>
        public static class CollisionType {
            public const string Fit = "fit";
            public const string FitFlip = "fit flip";
            public const string FitFlipfit = "fit flipfit";
            public const string FitNone = "fit none";
            public const string Flip = "flip";
            public const string FlipFit = "flip fit";
            public const string FlipNone = "flip none";
            public const string Flipfit = "flipfit";
            public const string FlipfitFit = "flipfit fit";
            public const string FlipfitNone = "flipfit none";
            public const string None = "none";
            public const string NoneFit = "none fit";
            public const string NoneFlip = "none flip";
            public const string NoneFlipfit = "none flipfit";
        }

        /// <summary>
        /// The anchor names are single sides, the center, and space-joined corner or edge-center
        /// pairs such as "left top".
        /// </summary>
        public static class TargetElementType {
            public const string Bottom = "bottom";
            public const string BottomCenter = "bottom center";
            public const string Center = "center";
            public const string Left = "left";
            public const string LeftBottom = "left bottom";
            public const string LeftTop = "left top";
            public const string Right = "right";
            public const string RightBottom = "right bottom";
            public const string RightTop = "right top";
            public const string Top = "top";
            public const string TopCenter = "top center";
        }

        public DxPositionConfig() {
        }

        public string At {
            get;
            set;
        }
        public string Boundary {
            get;
            set;
        }
        /// <summary>
        /// BoundaryOffset and Offset are strings, not numeric pairs, so their format is left to
        /// whatever reads them.
        /// </summary>
        public string BoundaryOffset {
            get;
            set;
        }
        public string Collision {
            get;
            set;
        }
        public string My {
            get;
            set;
        }
        public string Of {
            get;
            set;
        }
        public string Offset {
            get;
            set;
        }
    }
}
