using Newtonsoft.Json;
using yWorks.Layout;

namespace ObdaLix.Serializer;

/// <summary>
/// Creates a serialization of a LayoutGraph in JSON format.
/// </summary>
internal class GraphSerializer
{

    internal static string Serialize(LayoutGraph g) => JsonConvert.SerializeObject(SerializableLayoutGraph.Create(g),
        Formatting.Indented);

    /// <summary>
    /// Same output shape as the LayoutGraph overload, built from the object array's centers, sizes
    /// and connections.
    /// </summary>
    internal static string Serialize(ObdaLixObjectArray g) => JsonConvert.SerializeObject(SerializableLayoutGraph.Create(g),
        Formatting.Indented);
}
