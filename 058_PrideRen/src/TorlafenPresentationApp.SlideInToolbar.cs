namespace PrideRen;

public partial class AlfaPresentationApp
{
  private MainSlideInToolbar mainSlideIn;

  /// <summary>
  /// The slide-in toolbar of the main window (chat bot, help, notifications, secondary views...)
  /// with the popup window positions of the session; created on first use.
  /// </summary>
  public MainSlideInToolbar MainSlideIn
  {
    get
    {
      if (mainSlideIn == null)
        mainSlideIn = new MainSlideInToolbar(this);
      return mainSlideIn;
    }
  }
}
