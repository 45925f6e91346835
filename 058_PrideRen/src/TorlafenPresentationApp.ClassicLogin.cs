using QuanoLix;
using AlfaCore;
using PrideRen.ChatBot;
using PrideRen.ExternalVirtualAgents;

namespace PrideRen;

/// <summary>
/// The login forms of the classic web application: the sub-session hands the login info to the
/// app, which logs the user in through its model source and then sets the user as the other hosts do.
/// </summary>
public partial class AlfaPresentationApp
{
  /// <summary>
  /// The active external virtual agent of the configuration (InitExternalVirtualAgent), or null.
  /// </summary>
  public ExternalVirtualAgent ExternalVirtualAgent { get; private set; }

  public AlfaUser SetUser(AlfaLoginInfo anInfo)
  {
    AlfaUser user = this.ms.LoginNamedUser(anInfo);
    this.SetUser(user);
    return user;
  }

  public AlfaUser SetExpressViewUser(AlfaLoginInfo anInfo)
  {
    AlfaUser user = this.ms.LoginExpressViewUser(anInfo);
    this.SetExpressViewUser(user);
    return user;
  }

  public AlfaUser SetExpandUser(AlfaLoginInfo anInfo)
  {
    AlfaUser user = this.ms.LoginNamedUser(anInfo);
    this.SetExpandUser(user);
    return user;
  }

  /// <summary>
  /// A stateless client (a terminal) gets the named user with the licence check and the login
  /// detail of SetUser, but no profile start page or views.
  /// </summary>
  public AlfaUser SetStatelessUser(AlfaLoginInfo anInfo)
  {
    AlfaUser user = this.ms.LoginNamedUser(anInfo);
    bInitialized = true;
    this.profileLastUpdate = System.DateTime.MinValue;
    if (user.ChangePassword)
      return user;

    AlfaRunTimeEnv.LicenseManager?.LoginUser(this.ms, user);
    if (user.LicenseValidationState != null && user.LicenseValidationState.Result == AlfaLicenseValidationState.Results.Declined)
    {
      this.ms.UserManager.UpdateUserLoginDetail_LassAccess(user);
      throw new AlfaLicenseException(AlfaError.LICENSE_DENIED);
    }
    this.ms.UserManager.UpdateUserLoginDetail_LassAccess(user);
    this.ms.FlushAllTempInstances();
    return user;
  }

  // The bot inits after a login, in the pattern of InitFeedbackSameObjectBot: none runs in an Expand client.

  /// <summary>
  /// Creates the chat bot client; the bot itself starts when it is first used (ChatBotClient.Init).
  /// </summary>
  public void InitChatBot()
  {
    if (this.appClientType != AppClientType.Expand)
      this.chatBot = ChatBotClient.Create(this.ms);
  }

  /// <summary>
  /// Reads the active external virtual agent of the configuration and puts its button into the
  /// main slide-in toolbar.
  /// </summary>
  public void InitExternalVirtualAgent()
  {
    if (this.appClientType == AppClientType.Expand)
      return;
    this.ExternalVirtualAgent = ExternalVirtualAgent.GetActiveAgentFromConfig(this.ms);
    if (this.ExternalVirtualAgent != null)
      this.MainSlideIn.AddExternalVirtualAgent();
  }

  public void InitHelpBot()
  {
    if (this.appClientType != AppClientType.Expand)
      this.helpBot.Init();
  }

  public void InitFeedbackBot()
  {
    if (this.appClientType != AppClientType.Expand)
      this.feedbackBot.Init();
  }

  public void InitVisibleResponseBot()
  {
    if (this.appClientType != AppClientType.Expand)
      this.visibleResponseBot?.Init();
  }

  /// <summary>
  /// Puts the guided navigation record tool of the main slide-in toolbar in line with the
  /// recording state of the new login.
  /// </summary>
  public void InitGuidedNavFlowRecord()
  {
    if (this.appClientType != AppClientType.Expand)
      this.MainSlideIn.AddGuidedNavRecordTool();
  }

  /// <summary>
  /// Shows the help bot button of the main slide-in toolbar when an initialised help bot that is
  /// not the extended FAQ bot can be shown (the content provider's CheckHelpBot rule), else hides it.
  /// </summary>
  public void ShowHideHelpBot()
  {
    this.MainSlideIn.ShowHideHelpBotButton(this.helpBot != null && this.helpBot.IsInitialized && !this.helpBot.ExtendedFAQBot && this.helpBot.CanShowHelpBot());
  }

  public void ShowHideFeedbackBot()
  {
    this.MainSlideIn.ShowHideFeedbackBotButton(this.feedbackBot != null && this.feedbackBot.IsInitialized);
  }

  /// <summary>
  /// Runs the same-object feedback check for the current view (its name and caption, as the
  /// content provider's GetCurrentViewForFeedbackCheck gives them) where both feedback bots are
  /// initialised, and shows the check's slide-in button while it has data, else hides it.
  /// </summary>
  public void ShowHideFeedbackSameObjectBot(string aViewName, string aViewCaption)
  {
    if (this.checkFeedbackObjectBot != null && this.checkFeedbackObjectBot.IsInitialized
        && this.feedbackBot != null && this.feedbackBot.IsInitialized)
      this.checkFeedbackObjectBot.CanShowBot(aViewName, aViewCaption);
    this.MainSlideIn.ShowHideFeedbackObjectBotButton(this.checkFeedbackObjectBot);
  }

  /// <summary>
  /// Starts a new chat bot session (after a culture change); nothing when no chat bot client exists.
  /// </summary>
  public void ResetChatBot()
  {
    this.chatBot?.Reset();
  }

  /// <summary>
  /// Shows or hides the guided navigation record tool by the recording state (after it was toggled).
  /// </summary>
  public void ShowGuidedNavRecordTool()
  {
    this.MainSlideIn.AddGuidedNavRecordTool();
  }

  /// <summary>
  /// Shows the broadcast message button of the main slide-in toolbar while a message waits for
  /// the user, else hides it.
  /// </summary>
  public void ShowHideBroadcastMessage()
  {
    this.MainSlideIn.ShowHideBroadcastMessageButton(this.GetBroadcastMessage() != null);
  }
}
