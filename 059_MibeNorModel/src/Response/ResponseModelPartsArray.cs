namespace MibeNor.Model.Response
{
    /// <summary>
    /// Summary description for ResponseModelPartsArray
    /// </summary>
    public class ResponseModelPartsArray : System.Collections.Generic.List<ResponseModelPart>
    {
    }
}
