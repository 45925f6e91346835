/*
 * Edit dialog kinds, where only FileUpload exists, numbered 1.
 */
namespace MibeNor.Model.Response
{
    public enum EditDialogModelTypes
    {
        FileUpload = 1,
    }
}
