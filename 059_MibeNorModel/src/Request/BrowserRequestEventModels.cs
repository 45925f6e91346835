/*
 * Describes client display metrics as plain data: the media model holds the pixel ratio plus
 * screen and window models, and the screen model holds an orientation model.
 */
namespace MibeNor.Model.Request;

#region Client Media Models
public class ClientMediaModel
{
    public double DevicePixelRatio { get; set; }

    /// <summary>
    /// default! leaves these null until they are set, even though the type is declared non-null.
    /// </summary>
    public ClientScreenModel Screen { get; set; } = default!;

    public ClientWindowModel Window { get; set; } = default!;
}

public class ClientScreenModel
{
    public int AvailHeight { get; set; }

    public int AvailWidth { get; set; }

    public int ColorDepth { get; set; }

    public int PixelDepth { get; set; }

    public ClientScreenOrientationModel Orientation { get; set; } = default!;

    public int Height { get; set; }

    public int Width { get; set; }
}

public class ClientScreenOrientationModel
{
    public short Angle { get; set; }
    public string Type { get; set; } = default!;
}

public class ClientWindowModel
{
    public int InnerHeight { get; set; }

    public int InnerWidth { get; set; }
}
#endregion
