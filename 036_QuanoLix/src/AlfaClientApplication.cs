namespace QuanoLix;

/// <summary>
/// Standard = 0 is the default value.
/// </summary>
public enum AlfaClientApplication
{
    /// <summary>
    /// Standart Client - Tipi 
    /// ( Workspace, Exploere ) kullanılarak kullanılabilen tip.
    /// </summary>
    Standard = 0,
    /// <summary>
    /// Mobil Viewer kullanmak üzere oluşturulmuş Client tipi, 
    /// ( Action, Export, Report ) kullanılarak kullanılabilen tip.
    /// </summary>
    MobileViewer = 1,
    /// <summary>
    /// Özel uygulamalar tarafından kullanımak üzere oluşturulmuş clienat tipi
    /// ( Action )
    /// </summary>
    SAS_APP  = 2,
}
