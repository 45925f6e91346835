/*
 * Exposes the scheme's stored style objects through properties and builds two derived container
 * styles on demand. Most accessors only return a backing field, while those from WinCaptStyles on
 * also accept assignment. TeamsPostStyle and ViewCardStyle each start a fresh AlfaControlStyle
 * from CommonContainerSkin and then adjust which properties are marked as used, so they follow any
 * later change to that skin.
 */
namespace QuanoLix {
    using System;

    using MibeNor;

    using Newtonsoft.Json;
    
    public partial class AlfaGuiScheme: AlfaObjectDef, System.IComparable, IIxviDexInfo, IAlfaXmlSerializable, System.IDisposable {

        #region - Privates

        //--------------------------------------------------------------------------------------
        #region --------- Accessors ----------------------------------------------------------
        public DatasetHeaderStyle DatasetHeaderSkin {
            // There is no setter, so outside code can read this style object but cannot replace it
            // through this property.
            get { return datasetHeaderSkin; }
        }
        public GanttTimeMarkerStyle GanttMonthStyle {
            get { return ganttMonthStyle; }
        }
        public GanttTimeMarkerStyle GanttQuarterStyle {
            get { return ganttQuarterStyle; }
        }
        public GanttTimeMarkerStyle GanttYearStyle {
            get { return ganttYearStyle; }
        }
        public ThirdPartyServiceDataSecurityInfoStyle ThirdPartyServiceDataSecurityInfoSkin {
            get { return thirdPartyServiceDataSecurityInfoSkin; }
        }
        public CockpitContainedObjectsBehaviour CockpitContObjsBehaviour {
            get { return cockpitContObjsBehaviour; }
        }
        public PresentationToolbarStyle PresObjectToolbarStyle {
            get { return presObjectToolbarStyle; }
        }
        public PresentationToolbarStyle ObjectPrifileToolbarStyle {
            get { return objectPrifileToolbarStyle; }
        }
        public AlfaControlStyle CommonContainerSkin {
            get { return commonContainerSkin; }
        }
        public AlfaControlStyle PrimaryButtonSkin {
            get { return primaryButtonSkin; }
        }
        public AlfaControlStyle SecondaryButtonSkin {
            get { return secondaryButtonSkin; }
        }
        public AlfaControlStyle ViewControlsSkin {
            get { return viewControlsSkin; }
        }

        /// <summary>
        /// The value is rebuilt from CommonContainerSkin on every read rather than stored, so it is
        /// left out of Newtonsoft JSON output.
        /// </summary>
        [JsonIgnore]
        public AlfaControlStyle TeamsPostStyle {
            get {
                // A new instance is made on every read, so separate reads return distinct objects.
                AlfaControlStyle tps = new AlfaControlStyle();
                tps.Set(CommonContainerSkin, true);
                // Unlike ViewCardStyle, this keeps colors and corner radius and turns off padding
                // and margin.
                tps.PropUsage.BackColor = true;
                tps.PropUsage.ForeColor = true;
                tps.PropUsage.BorderRadius = true;
                tps.PropUsage.Padding = false;
                tps.PropUsage.Margin = false;
                return tps;
            }
        }

        [JsonIgnore]
        public AlfaControlStyle ViewCardStyle {
            get {
                AlfaControlStyle tps = new AlfaControlStyle();
                tps.Set(CommonContainerSkin, true);
                // The card style turns off the background color but keeps margin, and leaves
                // ForeColor and BorderRadius as Set produced them.
                tps.PropUsage.BackColor = false;
                tps.PropUsage.Padding = false;
                tps.PropUsage.Margin = true;
                return tps;
            }
        }

        /// <summary>
        /// Unlike the style accessors above, this one is settable, so the whole caption style
        /// object can be swapped.
        /// </summary>
        public WindowsCaptionStyles WinCaptStyles {
            get { return winCaptStyles; }
            set { winCaptStyles = value; }
        }
        public ChatbotOptionStyles ChatBotOptStyles {
            get { return chatBotOptStyles; }
            set { chatBotOptStyles = value; }
        }
        public TabBottomPaddingStyle TabBottomPaddings {
            get { return tabBottomPaddings; }
            set { tabBottomPaddings = value; }
        }
        public GlobalSearchStyleSetting GlobalSearchStyle {
            get { return globalSearchStyle; }
            set { globalSearchStyle = value; }
        }
        /// <summary>
        /// A plain flag with read and write access; nothing is checked when it is assigned.
        /// </summary>
        public bool MainToolbarReducedHeight {
            get { return bMainToolbarReducedHeight; }
            set { bMainToolbarReducedHeight = value; }
        }
        #endregion
        #endregion
    }
}
