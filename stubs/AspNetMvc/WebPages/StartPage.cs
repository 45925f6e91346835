// Stand-in for System.Web.WebPages.StartPage (Microsoft.AspNet.WebPages, not served by NuGet): a
// _ViewStart / _PageStart page that runs before its child page; the layout it sets is the child's.
namespace System.Web.WebPages
{
    public abstract class StartPage : WebPageRenderingBase
    {
        private string _layout;

        /// <summary>The page that runs after this start page.</summary>
        public WebPageRenderingBase ChildPage { get; set; }

        public override HttpContextBase Context
        {
            get => base.Context ?? ChildPage?.Context;
            set => base.Context = value;
        }

        public override string Layout
        {
            get => ChildPage != null ? ChildPage.Layout : _layout;
            set
            {
                if (ChildPage != null)
                {
                    ChildPage.Layout = value;
                }
                else
                {
                    _layout = value;
                }
            }
        }

        /// <summary>Runs this start page and then its child page.</summary>
        public virtual void ExecutePageHierarchy()
        {
            Execute();
            ChildPage?.Execute();
        }
    }
}
