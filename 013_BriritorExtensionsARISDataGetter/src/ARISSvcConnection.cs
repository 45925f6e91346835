using QuanoLix;

namespace Briritor.Extensions.ARISDataGetter
{
    /// <summary>
    /// The ARIS connection a data connection is read over: the ARIS connection instance of the
    /// repository (oArisConRef), the server and database, the REST base address and the resource of
    /// the method filters, the languages read, the client link's view and item type, and the
    /// number of rows an import file takes (SearchLimit).
    /// </summary>
    public class ARISSvcConnection
    {
        public AlfaReference oArisConRef { get; set; } = AlfaReference.Empty;
        public string Service { get; set; }
        public string ArisDB { get; set; }
        public string APIBaseURL { get; set; }
        public string MethodFilters { get; set; }
        public AlfaStrArray Languages { get; set; } = new AlfaStrArray();
        public string LinkView { get; set; }
        public string LinkItemType { get; set; }
        public int SearchLimit { get; set; }
    }
}
