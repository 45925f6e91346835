using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Newtonsoft.Json;

namespace QuanoLix
{
    public partial class AlfaGuiScheme : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaXmlSerializable, IDisposable
    {
        public const string XMLTAG = "AlfaGuiScheme";
        [JsonIgnore]
        public override string XmlElementTag
        {
            get { return XMLTAG; }
        }

        #region Props
        public const int AppFintSize = 12;

        public Nullable<bool> PreventInplaceEditing { get; set; }
        [JsonIgnore]
        public string PreventInplaceEditing_DesignTime
        {
            get { return PreventInplaceEditing == null ? "" : PreventInplaceEditing.ToString(); }
            set
            {
                bool b;
                if (bool.TryParse(value, out b) == true)
                    PreventInplaceEditing = b;
                else
                    PreventInplaceEditing = null;
            }
        }

        private GSFontStyle valueControlCaptionFontStyle;
        private GSFontStyle attributesGroupCaptionFontStyle;
        private GSFontStyle previewPropCaptionFontStyle;
        private GSFontStyle hlpCtrlCaptionFontStyle;
        private GSFontStyle flPnlPresCaptionFontStyle;
        private GSFontStyle workspaceCaptionFontStyle;
        private SAGLogoImage sagLogoImage = SAGLogoImage.InternalLogo;
        #endregion Props

        private Image customLogo;
        private const string CustomLogoTagName = "AlfaCustomLogo";
        private const string ExpireLogoTagName = "ExpireLogo";
        private const string LoginLogoTagName = "LoginLogo";
        private bool bCustomLogoLinkedToHome;
        private bool bProductLogoLinkedToHome = false;

        private Image expireLogo;
        private Image loginLogo;
        private bool bMainToolbarReducedHeight;

        public static void SetCurrentScheme(AlfaGuiScheme aScheme)
        {
            CurrentScheme = aScheme;
        }

        public const string DefaultName = "Default Scheme";
        private bool bDefault = false;
    }
}
