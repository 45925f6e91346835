/*
 * Owner kinds for automated help, explicitly numbered 0 to 22 without gaps. A member added at the
 * end without a number gets 23; added in the middle without one, it copies the next member's
 * value.
 */
namespace QuanoLix
{
    public enum AutomatedHelpOwner: int
    {
        Default = 0,
        UserProfile = 1,
        GuidePage = 2,
        GuideView = 3,
        BusinessFunction = 4,
        ObjectView = 5,
        Cockpit = 6,
        Editor = 7,
        Wizard = 8,
        Report = 9,
        GraphicView = 10,
        ChatBot = 11,
        WizardStep = 12,
        GuideViewPanel = 13,
        HelpBot = 14,
        FeedbackBot = 15,
        BroadcastMessage = 16,
        EventFeedback = 17,
        CheckFeedbackObject = 18,
        MyLastEventFeedbackBot = 19,
        GuidedNavigation = 20,
        DataWorkbench = 21,
        RegContent = 22,
    }
}
