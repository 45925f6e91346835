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
}
}
