/*
 * Control model tagged "HtmlView" that carries raw HTML content, custom events bound by element
 * selector, image placeholders paired with relative paths, and a nonce placeholder. The three
 * public prefix constants are short fixed strings.
 */
using System.Collections.Generic;
namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.HtmlViewControl
{
  public class HtmlViewControlModel : PresentationObjectModel
  {
    public const string ImagePathPlaceholderPrefix = "i";

    public const string ClassPrefix = "cls";

    public const string NoncePrefix = "n";

    #region constructor
    public HtmlViewControlModel()
    {
      ControlModelType = "HtmlView";
    }
    #endregion

    public string HtmlContent { get; set; }

    /// <summary>
    /// The lists are not initialized and stay null until assigned.
    /// </summary>
    public IList<HtmlViewEventModel> CustomEvents { get; set; }

    public IList<HtmlViewImagePathPlaceholder> Images { get; set; }

    public string NoncePlaceholder { get; set; }
  }

  public class HtmlViewEventModel
  {
    public string TargetElementSelector { get; set; }

    public string EventName { get; set; }

    public string Arg { get; set; }
  }

  public class HtmlViewImagePathPlaceholder
  {
    public string Placeholder { get; set; }

    public string ImageRelativePath { get; set; }
  }
}
