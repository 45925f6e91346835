/*
 * One breadcrumb step with an id, URL and title; it is clickable unless set otherwise.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class BreadcrumbStepClientModel
    {
        public string Id { get; set; }

        public string Url { get; set; }

        public string Title { get; set; }

        public bool Clickable { get; set; } = true;
    }
}
