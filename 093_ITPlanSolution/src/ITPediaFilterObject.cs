/*
 * Holds one search filter's display label, filter name and sort order.
 */
namespace ITPlanSolution
{
    public class ITPediaFilterObject
    {
        public string DispName { get; set; }
        public string FilterName { get; set; }
        public int FilterOrder { get; set; }
    }
}
