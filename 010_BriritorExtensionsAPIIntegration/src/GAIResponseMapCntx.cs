/*
 * Context for mapping one resource operation's response to an entry; CustomEntry starts as a new
 * ImportEntry.
 */
namespace Briritor.Extensions.APIIntegration
{
    public class GAIResponseMapCntx
    {
        public GAIResponseMapCntx()
        {
            this.CustomEntry = new ImportEntry();
        }

        public string Resource;
        public string OperationId;
        public string EntryName;
        public ImportEntry CustomEntry;
        public bool IsEdit;
    }
}
