/*
 * Describes a breadcrumb trail as a list of steps, each with a title, a URL parameter and whether
 * it can be clicked, plus a right-to-left flag.
 */
using System;
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Elements rolling up into main page
    /// </summary>
    public class BreadcrumbStepModel : ResponseModelPart
    {
        public string Id { get; set; } = String.Empty;
        public string Title { get; private set; }
        public string UrlParam { get; private set; }
        public bool Clickable { get; private set; }

        /// <summary>
        /// Title, URL parameter and clickability are set only here; their setters are private, so a
        /// step cannot change them after creation.
        /// </summary>
        public BreadcrumbStepModel(string urlParam, string title, bool bClickable)
        {
            Title = title;
            UrlParam = urlParam;
            Clickable = bClickable;
        }
    }

    public class BreadcrumbModel : ResponseModelPart
    {
        /// <summary>
        /// Has no initial value, so it stays null until assigned.
        /// </summary>
        public List<BreadcrumbStepModel> Steps
        {
            get;
            set;
        }

        public bool IsRightToLeftCulture = false;
    }
}
