using AlfaCore;
using PrideRen;

namespace TelbeVo {
    /// <summary>
    /// Lets a control expose its pagers and a variable name, along with hooks that run when its
    /// page changes.
    /// </summary>
    public interface IPOPageableControl {
        POControlPager ControlPager { get; }
        POPager Pager { get; }
        string VarName { get; }
        string GetAfterPageChangedScript(PresentationEvent ev, bool bPageChanged);
        void PageChanged(PresentationEvent ev);
    }
}
