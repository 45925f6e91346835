using QuanoLix;

namespace ObdaLix
{
  /// <summary>
  /// This class represents a visual rectangle that represents single gantt chart's activity.
  /// </summary>
  public class GanttItemRectangle
  {
    #region Private variables
    //item's position
    private double x;
    private double y;
    //item's size
    private double width;
    private double height;
    //label's properties
    private string labelText;
    private string labelHeight;
    #endregion

    #region Constructors
    public GanttItemRectangle()
    {
      // An unset item is a zero-sized rectangle at the origin, and both label strings start empty
      // rather than null.
      x = 0;
      y = 0;
      width = 0;
      height = 0;
      labelText = string.Empty;
      labelHeight = string.Empty;
    }

    public GanttItemRectangle(double aX, double aY, double aWidth, double aHeight, string labelText, string lHeight)
    {
      x = aX;
      y = aY;
      width = aWidth;
      height = aHeight;
      this.labelText = labelText;
      this.labelHeight = lHeight;
    } 

    #endregion

    #region Properties

    public double X
    {
      get { return x; }
      set { x = value; }
    }

    public double Y
    {
      get { return y; }
      set { y = value; }
    }

    public double Width
    {
      get { return width; }
      set { width = value; }
    }

    public double Height
    {
      get { return height; }
      set { height = value; }
    }

    /// <summary>
    /// Gets or sets the label text 
    /// </summary>
    public string LabelText
    {
      get { return labelText; }
      set { labelText = value; }
    }

    /// <summary>
    /// Gets or sets the height of a label 
    /// </summary>
    public string LabelHeight
    {
      get { return labelHeight; }
      set { labelHeight = value; }
    }   
    #endregion

    #region Methods
    /// <summary>
    /// Gets the necessary information from the TorlafenBuffer object and fills values of this object accordingly
    /// </summary>    
    /// <param name="aBuffer">An TorlafenBuffer instance with information about Gantt chart's activities </param>
    public void GetFromBuffer(AlfaBuffer aBuffer)
    {
      // Fields are read in the exact order PutIntoBuffer writes them: x, y, width, height, label
      // text, label height. If either method's order changes without the other, every later value
      // is misread.
      this.x = aBuffer.GetDouble();
      this.y = aBuffer.GetDouble();
      this.width = aBuffer.GetDouble();
      this.height = aBuffer.GetDouble();
      this.labelText = aBuffer.GetString();
      this.labelHeight = aBuffer.GetString();
    }

    /// <summary>
    /// Puts all properties of this class into a given TorlafenBuffer instance
    /// </summary>    
    /// <param name="aBuffer">An TorlafenBuffer class which should store rectangle's attributes</param>    
    public void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      // This write order is the format GetFromBuffer reads back, so keep the two methods in step.
      aBuffer.Put(this.x);
      aBuffer.Put(this.y);
      aBuffer.Put(this.width);
      aBuffer.Put(this.height);
      aBuffer.Put(this.labelText);
      aBuffer.Put(this.labelHeight);
    }

    #endregion
  }
}
