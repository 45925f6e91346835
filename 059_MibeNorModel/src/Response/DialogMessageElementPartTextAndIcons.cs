namespace MibeNor.Model.Response
{
    /// <summary>
    /// Part of Dialog message element. Content of this part is represented on client. Currently is generated on server.
    /// </summary>
    /// <seealso cref="MibeNor.Model.Response.DialogMessageElementPart" />
    public class DialogMessageElementPartTextAndIcons : DialogMessageElementPart
    {
    }
}
