namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The arguments that depend on the template kind: the budget settings of cost and project
    /// cost templates. Null for other templates.
    /// </summary>
    public class DCTARGS
    {
        public Budget Budget { get; set; }
    }
}
