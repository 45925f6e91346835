/*
 * Sets the CSS stacking order of UI layers: a higher value is drawn above lower ones, so Shield
 * covers everything and CollaborationPanel sits lowest. ExportFormatDialog is one above
 * PrintDialog even though it is listed after it.
 */
namespace TelbeVo {

    /// <summary>
    /// z indexes definition
    /// </summary>
    public enum ControlZIndex : int{ 
            Shield=25000,
            DropDown=24100,
            SlideInTabs=24001,
            SlideIn=24000,
            MessageForm=22550, 
            DsFilter=22505, 
            PopupContentStack=22500,
            SystemEditor=22000,
            Help=21000,
            Popup=20000,
            Navigator=19000,
            Customize=17500,
            PrintDialog=17200,
            ExportFormatDialog=17201,
            FileDialog=17100,
            SendmailDialog=17001,
            Editor=16000,
            CollaborationPanel=15000
        };
}
