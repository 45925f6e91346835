/*
 * A connection port with a non-nullable integer Id, an optional owner Id and a point location.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DPort
    {
        public int Id { get; set; }

        public int? Owner { get; set; }

        public DPoint Location { get; set; }

        public string LocParam { get; set; }

        public bool? Unchanged { get; set; }
    }
}
