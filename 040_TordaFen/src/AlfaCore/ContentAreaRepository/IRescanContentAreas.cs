/*
 * Contract for rescanning content areas after content repository items are deleted.
 */
namespace AlfaCore.ContentAreaRepository
{
    public interface IRescanContentAreas
    {
        void RescanContentAreasAfterContentRepositoryItemDeletion(AlfaRefArray refs);
    }
}
