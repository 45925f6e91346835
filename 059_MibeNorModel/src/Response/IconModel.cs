namespace MibeNor.Model.Response
{
    /// <summary>
    /// Class describes icon on the viewside
    /// </summary>
    public class IconModel : AppLinkControlModelBase
    {
        /// <summary>
        /// IconSource starts empty rather than null.
        /// </summary>
        string _iconSource = string.Empty;

        /// <summary>
        /// Parameter that indicates which renderer should be used
        /// </summary>
        public enum BehaviourType
        {
            Absolute,
            Flexible,
            Pass = 2,
            Animated = 3,
        }

        public enum Dimention
        {
            Height,
            Width
        }

        public enum IconSourceTypes
        {
            None,
            /// <summary>
            /// Font icon used directly as in css class name
            /// </summary>
            StockFontIcon,
            /// <summary>
            /// Path
            /// </summary>
            IconRelativePath,
            /// <summary>
            /// Png picture in bytes encoded in base64 string
            /// </summary>
            Base64Icon,
            /// <summary>
            /// Svg icon content
            /// </summary>
            Svgtxt,
            Url = 6,
            SystemIcon = 8,
            Name = 12,
            InternalResource = 16,
        }

        /// <summary>
        /// Defaults to a relative path, so IconSource is read as a path unless another source type
        /// is set.
        /// </summary>
        public IconSourceTypes IconSourceType { get; set; } = IconSourceTypes.IconRelativePath;

        public string AltText { get; set; } = string.Empty;

        /// <summary>
        /// Relative percents of parent container that icon should take 
        /// </summary>
        public int PercentOfContainer { get; set; } = 70;

        public IconModel()
        {
            controlModelType = "Icon";
        }

        public string IconSource { get => _iconSource; set => _iconSource = value; }

        public BehaviourType Behaviour { get; set; }

        /// <summary>
        /// Dimention of main parent of icon that we should calculate for styles. Default is height
        /// </summary>
        public Dimention MainDimention { get; set; }

        public string BgColor { get; set; }
    }
}
