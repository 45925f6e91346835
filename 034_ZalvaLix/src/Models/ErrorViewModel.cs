using MibeNor.Model;

namespace ZalvaLix.Models
{
    /// <summary>
    /// Model of the error page: the explanation of the error, the link the page offers back
    /// (empty for none) and the last action that was called.
    /// </summary>
    public class ErrorViewModel
    {
        public ErrorExplanationModel ErrorExplanation { get; set; }

        public string Href { get; set; }

        public string LastAction { get; set; }
    }
}
