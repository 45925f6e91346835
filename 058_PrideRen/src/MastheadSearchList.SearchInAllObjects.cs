/*
 * Keeps an ordered trail of visited URLs, where each step holds a title computed ahead of time for
 * every model culture, and turns that trail into a response model for display. AddStep either
 * appends a URL or, when the URL is revisited, cuts the trail back to it. SetTitle captures the
 * titles by briefly switching the model source's culture, so SetCulture can later swap in a cached
 * title without computing it again. BreadcrumbModelFactory is nested so it can read the private
 * path; it numbers the steps and marks every step except the last as clickable.
 */
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using QuanoLix;
using AlfaCore;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

namespace PrideRen;

public class Breadcrumb
{
    /// <summary>
    /// Ordered from the first visited step to the current one; AddStep cuts the list back rather
    /// than appending a URL it already finds here.
    /// </summary>
    private List<BreadcrumbStep> path = new List<BreadcrumbStep>();

    internal Breadcrumb()
    {
    }

    public bool IsStepClickable(BreadcrumbStep s)
    {
        // Only steps before the last one are clickable. A URL that is not in the path gives -1,
        // which also passes this test whenever the path has any steps.
        return this.StepPosition(s) < this.path.Count - 1;
    }


    internal int StepPosition(BreadcrumbStep s)
    {
        return this.StepPosition(s.Url);
    }

    public int StepPosition(string url)
    {
        // Compares by exact string equality and returns the first match, or -1 when the URL is
        // absent.
        return this.path.FindIndex(el => el.Url == url);
    }

    public string GetLastPathURL()
    {
        // Last() throws on an empty path, so callers need at least one step.
        return this.path.Last().Url;
    }

    internal void AddStep(string urlParam, AlfaPresentationApp app)
    {
        bool add = true;
        // For a revisited URL at position 0, the trail is cleared and restarted with a fresh step,
        // so its title is recomputed. At any later position, the trail is cut just after that step
        // and nothing is added. Example: [A,B,C] plus B gives [A,B]; plus A gives [A]; plus D
        // gives [A,B,C,D].
        int iStepPos = this.StepPosition(urlParam);
        if (iStepPos >= 0)
        {
            if (iStepPos == 0)
                this.Clear();
            else if (iStepPos <= path.Count - 1)
            {
                path = path.Take(iStepPos + 1).ToList();
                add = false;
            }
        }
        if (add)
        {
            BreadcrumbStep step = new BreadcrumbStep(urlParam, app);
            this.path.Add(step);
        }
    }

    internal void UpdateLastStepTitle(AlfaPresentationApp app)
    {
        if (path != null && path.Count > 0)
        {
            path.Last().SetTitle(app);
        }
    }

    /// <summary>
    /// Changes only the URL; the title and the cached per-culture titles stay as they were.
    /// </summary>
    internal void UpdateLastStepUrl(string newUrlValue)
    {
        if (path.Count > 0)
        {
            path.Last().ReplaceUrl(newUrlValue);
        }
    }

    internal void SetCulture(AlfaPresentationApp app)
    {
        foreach (var step in this.path)
        {
            step.SetCulture(app);
        }
    }

    internal void Clear()
    {
        path.Clear();
    }

    public class BreadcrumbStep
    {
        public string Url { get; private set; }
        public string Title { get; private set; }
        private Dictionary<int, string> langTitles = new Dictionary<int, string>();

        internal BreadcrumbStep(string urlParam, AlfaPresentationApp app)
        {
            this.Url = urlParam;
            SetTitle(app);
		}

        /// <summary>
        /// Prefers the first explorer of the current view. With no current view the title is empty;
        /// otherwise it comes from the view itself.
        /// </summary>
        private string GetTitle(AlfaPresentationApp app)
        {
            AlfaPresentationExplorer currentExplorerView = app.CurrentView?.GetFirstExplorer();
            if (currentExplorerView != null)
            {
                return GetTitleFromExplorerView(currentExplorerView, app);
            }

            if (app.CurrentView == null)
            {
                return string.Empty;
            }

            return NextGen.PresentationModelFactories.PageTitleModelFactory.GetTitleFromView(app.CurrentView);
        }

        /// <summary>
        /// Example: a caption of Docs whose right view is titled Invoice yields "Docs / Invoice"
        /// after translation. An empty translated caption falls back to the translated word
        /// Explorer.
        /// </summary>
        private string GetTitleFromExplorerView(AlfaPresentationExplorer poExplorer, AlfaPresentationApp app)
        {
            string retTitle = Tr.Translate(poExplorer.Caption);

            if (string.IsNullOrEmpty(retTitle))
            {
                retTitle = Tr.Translate("Explorer");
            }

            string subTitle = poExplorer.RightView != null ? NextGen.PresentationModelFactories.PageTitleModelFactory.GetTitleFromView(poExplorer.RightView) : string.Empty;
            if (!string.IsNullOrEmpty(subTitle))
            {
                return retTitle + " / " + subTitle;
            }

            return retTitle;
        }
        
        internal void SetTitle(AlfaPresentationApp app)
        {
            // Sets the title for the culture active now, then stores one title per culture LCID; a
            // repeated LCID would make Dictionary.Add throw.
            this.Title = GetTitle(app);
            langTitles.Clear();

            AlfaModelSource ms = app.ModelSource;
            // In the finally block, both cultures are restored to this MM culture value. So the
            // data culture ends equal to the initial MM culture, even if it differed before or a
            // title lookup threw.
            int initialMMculture = ms.MMCulture;
            try
            {
                foreach (int langId in ms.MultiCultureManager.CultureLCIDs)
                {
                    app.ModelSource.SetMMCulture(langId);
                    app.ModelSource.SetDataCulture(langId);
                    string title = this.GetTitle(app);
                    this.langTitles.Add(langId, title);
                }

            }
            finally
            {
                app.ModelSource.SetMMCulture(initialMMculture);
                app.ModelSource.SetDataCulture(initialMMculture);
            }

        }

        internal void SetCulture(AlfaPresentationApp app)
        {
            // A culture with no cached title leaves the current Title unchanged.
            int lcid = app.ModelSource.MMCulture;
            if (langTitles.ContainsKey(lcid))
            {
                Title = langTitles[lcid];
            }
        }

        internal void ReplaceUrl(string newUrl)
        {
            this.Url = newUrl;
        }
    }


    public class BreadcrumbModelFactory
    {
        public BreadcrumbModelFactory() { }
        internal MibeNor.Model.Response.BreadcrumbModel Create(Breadcrumb bc, bool isRightToLeftCulture)
        {
            // The Select index becomes the step id, so the third step gets bcstp_2; the invariant
            // culture keeps the digits fixed.
            List<MibeNor.Model.Response.BreadcrumbStepModel> steps = bc.path.Select((BreadcrumbStep s, int index) =>
                CreateStepModel(s.Url, s.Title, bc.IsStepClickable(s), index)).ToList();
            return new MibeNor.Model.Response.BreadcrumbModel
            {
                Steps = steps,
                IsRightToLeftCulture = isRightToLeftCulture
            };
        }

        private MibeNor.Model.Response.BreadcrumbStepModel CreateStepModel(string urlParam, string title, bool bClickable, int stepIndex)
        {
            return new MibeNor.Model.Response.BreadcrumbStepModel(urlParam, title, bClickable)
            {
                Id = "bcstp_" + stepIndex.ToString(CultureInfo.InvariantCulture)
            }; 
        }
    }
}
