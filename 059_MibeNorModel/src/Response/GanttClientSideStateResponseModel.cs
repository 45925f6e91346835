/*
 * A response part that wraps an optional Gantt client-side state.
 */
using MibeNor.Model.GanttClientSideStateModel;

namespace MibeNor.Model.Response;

public class GanttClientSideStateResponseModel : ResponseModelPart
{
    public GanttClientSideState? ClientSideState { get; set; }
}
