/*
 * A response part carrying a message and an icon path, both starting empty.
 */
using MibeNor.Model.Response;

namespace MibeNor.Model;

public class AlfaDesignViewModel : ResponseModelPart
{
    public string Message { get; set; } = string.Empty;

    public string IconRelPath { get; set; } = string.Empty;
}
