/*
 * Lists the two ways an artifact can be created: independently or as dependent.
 */
namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public enum ArtifactCreationType
    {
        Independent,
        Dependent
    }
}
