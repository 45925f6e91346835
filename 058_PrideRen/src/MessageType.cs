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
  /// New members: the callers mean kinds of their own. Exception is told apart from Error in
  /// MessageForm's switches (own icon and text); MobileState is a message for the mobile app.
  Exception = 8,
  MobileState = 9,
}
}
