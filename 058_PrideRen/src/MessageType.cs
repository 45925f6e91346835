namespace PrideRen
{
/// <summary>
/// None means no message icon; the rest rise in severity, up to Error.
/// </summary>
public enum MessageType
{
  None,
  Info,
  Question,
  Warning,
  Stop,
  Error,
  User = 6,
  Information = 7,
  /// New members: the callers mean kinds of their own. Exception is told apart from Error in
  /// MessageForm's switches (own icon and text); MobileState is a message for the mobile app.
  Exception = 8,
  MobileState = 9,
  /// Names that the callers use for Error (a failure shown with the error icon).
  ERROR = Error, error = Error, mt_Error = Error, MT_Error = Error, mtError = Error, eError = Error,
  invalid = Error, mtAccessViolation = Error, vbCritical = Error, Global = Error,
  /// Names that the callers use for Question (a prompt the user answers).
  YesNo = Question, OkCancel = Question, Prompt = Question, vbQuestion = Question, Confirmation = Question,
  /// Names that the callers use for Warning. Warning2 stands beside Warning1 in one switch
  /// (SolutionHandler), so it takes the next level up, Stop.
  WARNING = Warning, warning = Warning, Warning1 = Warning, Exclamation = Warning, Warning2 = Stop,
  /// Names that the callers use for Info.
  mtInfo = Info, vbInformation = Info,
  /// Names that the callers use for None: no message icon (Unknown is the "not yet known"
  /// default, regular and Clear reset the message control with empty text).
  Unknown = None, regular = None, Clear = None,
}
}
