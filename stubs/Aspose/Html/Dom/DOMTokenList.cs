// Stand-in for Aspose.Html.Dom.DOMTokenList (paid licence, not to use): the class names of an element, kept by AngleSharp.
namespace Aspose.Html.Dom
{
    public class DOMTokenList
    {
        private readonly AngleSharp.Dom.ITokenList inner;

        internal DOMTokenList(AngleSharp.Dom.ITokenList inner)
        {
            this.inner = inner;
        }

        public int Length => inner.Length;

        public bool Contains(string token) => inner.Contains(token);

        public void Add(params string[] tokens) => inner.Add(tokens);

        public void Remove(params string[] tokens) => inner.Remove(tokens);
    }
}
