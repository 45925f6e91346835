/*
 * Shape of a paged response: next and self links, error, info and message text, and statistics
 * giving the current page number, page size and total page count.
 */
namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    public class c8yResponse
    {
        public string next { get; set; }
        public string self { get; set; }
        public string error { get; set; }
        public string info { get; set; }
        public string message { get; set; }
        public statistics statistics { get; set; }
    }

    public class statistics
    {
        public int currentPage { get; set; }
        public int pageSize { get; set; }
        public int totalPages { get; set; }
    }
}
