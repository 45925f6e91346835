/*
 * Two view-panel controls that paint model items, each accepting either a runtime control or a
 * design-time definition. AlfaStaticText draws a caption with its style, marks mandatory items
 * with a red asterisk and shows shared resource bitmaps for anchor and collapse/expand states.
 * AlfaValueControlPanel paints a value: the rows of a data set, an icon with optional text, plain
 * data text, or a placeholder describing the value's source at design time. For data sets,
 * painting records the line height and hovered row, which mouse hit-testing reuses so that only
 * the affected row rectangles are invalidated.
 */
namespace AlfaDesign {
using System;
using System.Windows;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.IO;
using ConfigurationManager = System.Configuration.ConfigurationManager;


using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using ZendeLin;
using AlfaWin;

  /// <summary>
  /// Focusable caption control whose item may be an AlfaControl or an AlfaControlDef; every drawing
  /// step checks which one it holds and reads the same properties from the matching object.
  /// </summary>
  public class AlfaStaticText : AlfaViewPanelControl{

     #region "Fields"
     /// <summary>
     /// Shared by all instances and loaded only by the first constructor that finds bmpNavigate
     /// null; any of the three may stay null if its resource is missing.
     /// </summary>
     private static Bitmap bmpNavigate;
     private static Bitmap bmpPlus;
     private static Bitmap bmpMinus;
     private IAlfaControlItem item;
     /// <summary>
     /// Created only when the item is collapsable; otherwise it stays null and painting skips the
     /// expand/collapse image update.
     /// </summary>
     private System.Windows.Forms.PictureBox picBox;
     private readonly object _lockObject = new object();

     #endregion Fields

     #region "Constructors"
     public AlfaStaticText(IAlfaControlItem anItem) {
         item = anItem;
         try{
             // A failing style lookup is logged and the control keeps its default background, so
             // construction continues.
             this.BackColor = anItem.Style.BgColor;
         }
         catch(Exception Ex){
             LogHelper.WriteDebug(LogSubjects.Error, Ex.Message, Ex);
         }
       Margin = AlfaGui.ToWinPadding(anItem.Style.Margin);

       // Makes the control able to take focus, so the Enter and Leave handlers below can show a
       // single border as a focus cue.
       SetStyle(ControlStyles.Selectable, true);
       Enter += new EventHandler(OnEnter);
       Leave += new EventHandler(OnLeave);

       // All three bitmaps are loaded together, so a non-null bmpNavigate is the sign that loading
       // has already been attempted.
       lock (_lockObject) {
         if (bmpNavigate == null) {
           bmpNavigate = ReadImageFromResource("AlfaDesign.Resources.NavigateHot.png");

           bmpPlus = ReadImageFromResource("AlfaDesign.Resources.ViewPanelToolbar.plus.png");
           bmpMinus = ReadImageFromResource("AlfaDesign.Resources.ViewPanelToolbar.minus.png");
         }
       }
       // Must follow the bitmap loading because the picture box picks bmpMinus or bmpPlus straight
       // away.
       CreateCollapseExpandArea();
     }
     #endregion "Constructors"



     protected override void Dispose(bool disposing) {

       base.Dispose(disposing);
     }

     #region "Handlers"
     private void OnEnter(object sender, EventArgs e) {
       BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
     }

     private void OnLeave(object sender, EventArgs e) {
       BorderStyle = System.Windows.Forms.BorderStyle.None;
     }

     #endregion "Handlers"

     #region "Drawing"

     /// <summary>
     /// If the item is neither AlfaControl nor AlfaControlDef, both flags stay false and no picture
     /// box is added.
     /// </summary>
     private void CreateCollapseExpandArea() {
       bool isCollapsable = false;
       bool isExpanded = false;
       if(item is AlfaControl){
         isCollapsable = ((AlfaControl)item).ControlDef.Collapsable;
         isExpanded = ((AlfaControl)item).IsExpanded;
       }
       if(item is AlfaControlDef){
         isCollapsable = ((AlfaControlDef)item).Collapsable;
         isExpanded = ((AlfaControlDef)item).IsExpanded;
      }
      if( ! isCollapsable){
        return;
      }

      picBox = new System.Windows.Forms.PictureBox();
      // Minus means the item is expanded, so a click would collapse it; plus means it is
      // collapsed.
      if(isExpanded){
        picBox.BackgroundImage = (System.Drawing.Image)bmpMinus;
      }
      else{
        picBox.BackgroundImage = (System.Drawing.Image)bmpPlus;
      }
      picBox.BackgroundImageLayout = ImageLayout.Center;
      picBox.Cursor = System.Windows.Forms.Cursors.Hand;
      picBox.Margin = new System.Windows.Forms.Padding(0);
      picBox.Name = "picBox";
      // An 11x11 box placed 4 pixels from the left and 10 from the top of the control; it has no
      // tab stop, so keyboard focus stays on the control itself.
      picBox.Size = new System.Drawing.Size(11, 11);
      picBox.Location = new System.Drawing.Point(4, 10);
      picBox.TabIndex = 0;
      picBox.TabStop = false;
      picBox.Click += new EventHandler(OnClickCollapseExpand);
      this.Controls.Add(picBox);

    }


    /// <summary>
    /// Reporting Enter as an input key stops the form from handling it as a dialog key, so it
    /// reaches OnKeyDown.
    /// </summary>
    protected override Boolean IsInputKey(Keys keyData) {
      if (keyData == Keys.Enter) {
        return true;
      }
      return base.IsInputKey(keyData);
    }

    /// <summary>
    /// Enter is turned into a synthetic single left click at (0,0), so keyboard users get the same
    /// action as a mouse click.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e) {
      base.OnKeyDown(e);

      if (e.KeyCode == Keys.Enter) {
        OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
      }
    }


    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);

      if (item == null) {
        return;
      }

      // Mandatory means the definition's Presence is Always; the caption is read from the same
      // object.
      bool isMandatory = false;
      string ctrlName = "";
      if(item is AlfaControl){
        isMandatory = ( ((AlfaControl)item).ControlDef.Presence == PropPresence.Always );
        ctrlName = ((AlfaControl)item).Caption;
      }
      if(item is AlfaControlDef){
        isMandatory = ( ((AlfaControlDef)item).Presence == PropPresence.Always );
        ctrlName = ((AlfaControlDef)item).Caption;
      }
      // The special captions <CLEAR> and <BREAK> are compared without regard to case, and this
      // changes the item's shared style rather than a local copy, so the Bisque background
      // persists after this paint.
      if(ctrlName.Equals("<CLEAR>", StringComparison.InvariantCultureIgnoreCase) || 
        ctrlName.Equals("<BREAK>", StringComparison.InvariantCultureIgnoreCase)){
         item.Style.BgColor = Color.Bisque;
      }

      // The text area is the client area minus style padding; for example Width 100 with left
      // padding 4 and right padding 6 gives a rectangle at x 4 that is 90 wide.
      Rectangle rect = new Rectangle(item.Style.Padding.Left, item.Style.Padding.Top ,
                                          this.Width - (item.Style.Padding.Left + item.Style.Padding.Right),
                                          this.Height - (item.Style.Padding.Top + item.Style.Padding.Bottom));

      DrawText(e, item.Style, Text, rect);
      DrawBorders(e, item.Style);

      if(isMandatory){
         DrawMandatoryMark(e);        
      }

      string subType = "";
      if(item is AlfaControl){
        subType = ((AlfaControl)item).ControlDef.SubType;
      }
      if(item is AlfaControlDef){
        subType = ((AlfaControlDef)item).SubType;
      }
      // Anchor items get the navigate bitmap 4 pixels from the right edge and centred vertically;
      // for Width 120, Height 30 and a 16x16 bitmap it is drawn at (100, 7).
      if (subType.Equals("Anchor") && bmpNavigate != null) {
        System.Drawing.Point pos = new System.Drawing.Point(this.Width - bmpNavigate.Width - 4, (this.Height - bmpNavigate.Height) / 2);
        e.Graphics.DrawImage(bmpNavigate, pos);
      }

      // For a definition the image is swapped to match the current IsExpanded; for a runtime
      // control the picture box is only invalidated so it repaints.
      if(picBox != null){
        if(item is AlfaControlDef){
          if( ((AlfaControlDef)item).IsExpanded) {
            picBox.BackgroundImage = (System.Drawing.Image)bmpMinus;
          }
          else{
            picBox.BackgroundImage = (System.Drawing.Image)bmpPlus;
          }
      }
      else {
          picBox.Invalidate(true);
        }
      }
    }

     

     /// <summary>
     /// The asterisk is right-aligned in a 4x4 box at the top right inside the padding; NoClipping
     /// lets the glyph extend beyond that tiny box.
     /// </summary>
     protected void DrawMandatoryMark(PaintEventArgs e){
       int x = this.Width - item.Style.Padding.Right - 4;
       int y = item.Style.Padding.Top;
       Rectangle rect = new Rectangle(x, y, 4, 4); 

       Font font = null;
       try{
        // A font object is created on every call and disposed in finally, so repeated paints do
        // not hold on to GDI handles.
        font = (Font)item.Style.Font.CreateFont();
        TextFormatFlags aFlags = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | TextFormatFlags.NoClipping | TextFormatFlags.Right;
        TextRenderer.DrawText(e.Graphics, "*", font, rect, Color.Red, item.Style.BgColor, aFlags);
       }
       catch(Exception ex){ 
         LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
       }
       finally{
        if(font != null){
         font.Dispose();
        }
       }
    }

     /// <summary>
     /// Scans the embedded resource names for an exact, case-sensitive match and returns null when
     /// none matches or loading throws.
     /// </summary>
     private Bitmap ReadImageFromResource(String aFullResourceName) {
       Assembly assembly = Assembly.GetExecutingAssembly();
       String[] allResourceStrings = assembly.GetManifestResourceNames();
       Stream bmpStream = null;
       try {
         for (int i = 0; i < allResourceStrings.Length; i++) {
           string resourceName = allResourceStrings[i];
           if (resourceName == aFullResourceName) {
             bmpStream = assembly.GetManifestResourceStream(resourceName);
             Image image = Image.FromStream(bmpStream);
             // Copying into a new Bitmap removes the image's dependency on the stream, so the
             // stream can be closed in finally while the returned bitmap stays usable.
             Bitmap bmp = new Bitmap(image);
             // White pixels become transparent so the icons blend with any background colour.
             bmp.MakeTransparent(Color.White);
             image.Dispose();
             return bmp;
           }
         }
         return null;
       }
       catch (Exception ex) {
         LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
         return null;
       }
       finally{
         if(bmpStream != null){
           bmpStream.Close();
         }
       }
     }



     #endregion "Drawing"

     #region "Control Event Handlers"

    public void OnClickCollapseExpand(Object sender, EventArgs e){
    }
    #endregion "Control Event Handlers"


  }



/// <summary>
/// Paints a value in one of several modes; the first constructor sets control (runtime) and the
/// second sets controlDef (design time), and OnPaint picks its path from whichever is set.
/// </summary>
public class AlfaValueControlPanel : AlfaViewPanelControl{

   #region "Variables"
     protected AlfaControl control;
     protected AlfaControlDef controlDef;
     /// <summary>
     /// Set from the font height on each data set paint; mouse hit-testing and row invalidation
     /// reuse it, so before the first paint it is zero and no row can be hit.
     /// </summary>
     protected int lineHeight;
     /// <summary>
     /// Index of the data set row under the mouse, highlighted when painted; -1 means no row.
     /// </summary>
     protected int currRow = -1;
   #endregion Variables

     #region "Constructors"
     public AlfaValueControlPanel( AlfaControl aCtrl) {
       control = aCtrl;

       // Hover tracking is wired only for a non-empty data set with inline navigation enabled;
       // other value panels get no mouse handling here.
       if(! AlfaDataSet.IsNullOrEmpty(aCtrl.DataSet) && aCtrl.ControlDef.InlineNavigation){
          this.MouseMove += OnMouseMove;
          this.MouseClick += OnMouseClick;
       }
     }

     public AlfaValueControlPanel(AlfaControlDef aCtrlDef) {
       controlDef = aCtrlDef;
     }
     #endregion "Constructors"

     protected override void OnPaint(PaintEventArgs e) {
       base.OnPaint(e);

       if (control == null && controlDef == null) {
         return;
       }

       if(control != null){ 
          // The panel paints only when the control is visible and either collapsable or expanded;
          // a visible, non-collapsable, collapsed control returns here with nothing drawn.
          if( ! (control.Visible && ( (control.ControlDef.Collapsable) || (control.IsExpanded && control.ControlDef.Collapsable == false) ) ) ){
            return;
          }
       }

       String text = "ValueControl";
       AlfaControlStyle alfaStyle = null;
       if(control != null){
          alfaStyle = control.Style;

         // A non-empty data set takes precedence over icon and text: only its rows and the borders
         // are drawn.
         if(! AlfaDataSet.IsNullOrEmpty(control.DataSet)){
           DrawDataSet(e, control);
           //Draw borders
           DrawBorders(e, alfaStyle);
           return;
         }


        // icon ?
         AlfaIcon icon = null;
         if(! String.IsNullOrEmpty(control.Picture)){
           icon = (AlfaCore.AlfaRunTimeEnv.ModelSource.IconManager.GetIcon(control.Picture));
         }
         if(icon != null){
           DrawIcon(e, control, icon);
           if(! String.IsNullOrEmpty(control.Data)){
             Rectangle rect = new Rectangle(alfaStyle.Padding.Left, alfaStyle.Padding.Top,
                                          this.Width - (alfaStyle.Padding.Left + alfaStyle.Padding.Right),
                                          this.Height - (alfaStyle.Padding.Top + alfaStyle.Padding.Bottom));

             // Default and IconAndText move the text right of the icon with an 8-pixel gap, while
             // ImageRight only narrows it; for a 16-pixel icon and a 100-wide area, Default gives
             // x + 24 and width 76, ImageRight keeps x and gives width 76.
             switch(control.ControlDef.ValueControlDef.DisplayStyle){
               case ValueDisplayStyle.Default:
                 case ValueDisplayStyle.IconAndText: 
                   rect.X += icon.Image.Width + 8;
                   rect.Width = rect.Width - (icon.Image.Width + 8);
                   break;
                 case ValueDisplayStyle.ImageRight:
                   rect.Width = rect.Width - (icon.Image.Width + 8);
                   break;
             }
             
             DrawText(e, alfaStyle, control.Data, rect);
           }

           //Draw borders
           DrawBorders(e, alfaStyle);
           return;
         }
         else{
           // Without an icon, the control's data becomes the text drawn below; if the data is
           // empty, only the borders are drawn.
           text = control.Data;
         }

       }


       if(controlDef != null){
          alfaStyle = controlDef.Style;

          // Placeholder text names the first non-empty source in this order: PropName, Sql,
          // ShowProps, IndicatorType; if none is set the initial "ValueControl" text remains.
          if( ! controlDef.ValueControlDef.IsEmpty){
            if( ! string.IsNullOrEmpty(controlDef.ValueControlDef.PropName)){
             text = "Property:" + controlDef.ValueControlDef.PropName;
            } 
            else if( ! string.IsNullOrEmpty(controlDef.ValueControlDef.Sql)){
             text = "SQL:" + controlDef.ValueControlDef.Sql;
            } 
            else if( ! string.IsNullOrEmpty(controlDef.ValueControlDef.ShowProps)){
             text = "Property:" + controlDef.ValueControlDef.ShowProps;
            } 
            else if( ! string.IsNullOrEmpty(controlDef.ValueControlDef.IndicatorType)){
             text = "Indicator:" + controlDef.ValueControlDef.IndicatorType;
            } 
          }
          else {
            // An empty value definition falls back to the definition's name and subtype.
            text = controlDef.Name + ": " + controlDef.SubType;
          }
       }


       if (string.IsNullOrEmpty(text) == false) {
         Rectangle rect = new Rectangle(alfaStyle.Padding.Left, alfaStyle.Padding.Top,
                                          this.Width - (alfaStyle.Padding.Left + alfaStyle.Padding.Right),
                                          this.Height - (alfaStyle.Padding.Top + alfaStyle.Padding.Bottom));
         DrawText(e, alfaStyle, text, rect);
       }

       //Draw borders
       if(alfaStyle != null){
         DrawBorders(e, alfaStyle);
       }
     }

     /// <summary>
     /// Draws one trimmed line per data set row in the font colour, or in the scheme's hover colour
     /// for currRow; Center is laid out like Top.
     /// </summary>
     protected virtual void DrawDataSet(PaintEventArgs e, AlfaControl aControl){
       if( AlfaDataSet.IsNullOrEmpty(aControl.DataSet)){
         return;
       }
       TextFormatFlags aFlags = TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.ExpandTabs |
                                    TextFormatFlags.NoClipping | TextFormatFlags.ExternalLeading | TextFormatFlags.TextBoxControl |
                                    TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding;
       switch (aControl.Style.Font.HorAlign) {
         case HorAlignment.Left:
           aFlags |= (System.Windows.Forms.TextFormatFlags.Left);
           break;
         case HorAlignment.Center:
           aFlags |= (System.Windows.Forms.TextFormatFlags.HorizontalCenter);
           break;
         case HorAlignment.Right:
           aFlags |= (System.Windows.Forms.TextFormatFlags.Right);
           break;
       }
       aFlags |= (System.Windows.Forms.TextFormatFlags.NoPadding);

       Font font = null;
       try{
        font = (Font)aControl.Style.Font.CreateFont();
        // Stored for OnMouseMove and DrawDataSetRow, which must use the same row geometry as this
        // drawing.
        this.lineHeight = font.Height;
        int curY = aControl.Style.Padding.Top;
        int lineWidth = this.Width - aControl.Style.Padding.Left - aControl.Style.Padding.Right;

        if(aControl.Style.Font.VerAlign == VerAlignment.Top || aControl.Style.Font.VerAlign == VerAlignment.Center){
           for(int n = 0; n < aControl.DataSet.Count; n++){
             Rectangle rc = new Rectangle(aControl.Style.Padding.Left, curY, lineWidth, this.lineHeight);
             string itemVal = aControl.DataSet.GetRefImage(n," ").Image.Trim();
             Color itemColor = aControl.Style.Font.Color;
             if(n == this.currRow){ 
               itemColor = AlfaGuiScheme.CurrentScheme.DSForeOverColor;
             }
             TextRenderer.DrawText(e.Graphics, itemVal, font, rc, itemColor, aControl.Style.BgColor, aFlags);
             curY += this.lineHeight;
           }
        }

        // Bottom alignment starts from the last row at the bottom edge and works upward; for
        // Height 100, bottom padding 2 and line height 15 the last row is at y 83, the one before
        // at 68, and drawing stops once y reaches 0 or less.
        if(aControl.Style.Font.VerAlign == VerAlignment.Bottom){
           curY = this.Height - aControl.Style.Padding.Bottom - this.lineHeight;
           for(int n = aControl.DataSet.Count -1; n >= 0; n--){
             Rectangle rc = new Rectangle(aControl.Style.Padding.Left, curY, lineWidth, this.lineHeight);
             string itemVal = aControl.DataSet.GetRefImage(n," ").Image.Trim();
             Color itemColor = aControl.Style.Font.Color;
             if(n == this.currRow){ 
               itemColor = AlfaGuiScheme.CurrentScheme.DSForeOverColor;
             }
             TextRenderer.DrawText(e.Graphics, itemVal, font, rc, itemColor, aControl.Style.BgColor, aFlags);

             curY -= this.lineHeight;
             if(curY <= 0){
               break;
             }
           }

        }
       }
       catch(Exception ex){ 
         LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
       }
       finally{
        if(font != null){
         font.Dispose();
        }
       }
    }

     /// <summary>
     /// Places the icon by the font's vertical alignment, for example Center with Height 40 and a
     /// 16-pixel icon gives y 12, then by horizontal alignment.
     /// </summary>
     protected virtual void DrawIcon(PaintEventArgs e, AlfaControl aControl, AlfaIcon anIcon){
       if(anIcon == null){
         return;
       }

       int x = aControl.Style.Padding.Left;
       int y = aControl.Style.Padding.Top;
       switch(aControl.Style.Font.VerAlign){
         case VerAlignment.Top :
           y = aControl.Style.Padding.Top;
           break;
         case VerAlignment.Center :
           y = (this.Height - anIcon.Image.Size.Height)/2;
           break;
         case VerAlignment.Bottom :
           y = this.Height - aControl.Style.Padding.Bottom - anIcon.Image.Size.Height;
           break;
       }

         HorAlignment hAligh = aControl.Style.Font.HorAlign;
         // Override ?
         ValueDisplayStyle dispStyle = this.control.ControlDef.ValueControlDef.DisplayStyle;
        if(dispStyle == ValueDisplayStyle.ImageRight){
           hAligh = HorAlignment.Right;
         }
        if(dispStyle == ValueDisplayStyle.IconAndText){
           hAligh = HorAlignment.Left;
         }
       switch(hAligh){
         case HorAlignment.Left :
           x = aControl.Style.Padding.Left;
           break;
         case HorAlignment.Center :
           x = (this.Width - anIcon.Image.Size.Width)/2;
           break;
         case HorAlignment.Right :
           x = this.Width - aControl.Style.Padding.Right - anIcon.Image.Size.Width;
           break;
       }

       Bitmap bmp = null;
       try{ 
        // Drawing from a copy means the transparency change never touches the icon's shared image,
        // and the copy is disposed afterwards.
        bmp = new Bitmap(anIcon.Image);
        
        // The bottom-left pixel is taken as the background colour and made transparent.
        Color transpColor = bmp.GetPixel(0, bmp.Height-1);
        bmp.MakeTransparent(transpColor);

        Rectangle rect = new Rectangle(x, y, anIcon.Image.Width + 1, anIcon.Image.Height + 1);

        e.Graphics.DrawImage(bmp, new Rectangle(x,y, bmp.Width, bmp.Height), new Rectangle(0, 0,  bmp.Width, bmp.Height),GraphicsUnit.Pixel);
       }
       catch(Exception ex){ 
        LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
       }
       finally{
        if(bmp != null){
          bmp.Dispose();
        }
       }
     }

    #region "Handlers"
     /// <summary>
     /// Hit-tests the mouse against the same row rectangles DrawDataSet uses; when a new row is
     /// entered, only the old and new row rectangles are invalidated so they repaint with the
     /// updated highlight.
     /// </summary>
     private void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
      if(this.control != null){
        AlfaControl ctrl = control;
        if(AlfaDataSet.IsNullOrEmpty(ctrl.DataSet)){
          return;
        }
       int x = ctrl.Style.Padding.Left;
       int y = ctrl.Style.Padding.Top;
       int lineWidth = this.Width - ctrl.Style.Padding.Left - ctrl.Style.Padding.Right;
       if(ctrl.Style.Font.VerAlign == VerAlignment.Top || ctrl.Style.Font.VerAlign == VerAlignment.Center){
         for(int r = 0; r < ctrl.DataSet.Count; r++){
            Rectangle rect = new Rectangle(x,y, lineWidth, lineHeight);
            if(rect.Contains(e.X, e.Y)){
               int oldRow = this.currRow;
               // Staying on the same row returns early so moving within a line causes no repaint.
               if(oldRow == r){
                 return;
               }

               currRow = r;
               this.DrawDataSetRow(ctrl, oldRow);
               this.DrawDataSetRow(ctrl, r);
               this.Cursor = System.Windows.Forms.Cursors.Hand;
               return;
            }
            y += lineHeight;
         }
       }

       if(ctrl.Style.Font.VerAlign == VerAlignment.Bottom){
         y = this.Height - ctrl.Style.Padding.Bottom - lineHeight;
         for(int r = ctrl.DataSet.Count - 1; r >= 0; r--){
            Rectangle rect = new Rectangle(x,y, lineWidth, lineHeight);
            if(rect.Contains(e.X, e.Y)){
               int oldRow = this.currRow;
               if(oldRow == r){
                 return;
               }

               currRow = r;
               this.DrawDataSetRow(ctrl, oldRow);
               this.DrawDataSetRow(ctrl, r);
               this.Cursor = System.Windows.Forms.Cursors.Hand;
               return;
            }
            y -= lineHeight;
            // Mirrors the upward stop in DrawDataSet so rows that were never drawn cannot be hit.
            if(y <= 0){
              break;
            }
         }
       }
       //No row above
       this.Cursor = System.Windows.Forms.Cursors.Default;
       // Leaving every row clears the highlight by repainting only the row that was highlighted.
       if(currRow != -1){
        int oldRow = currRow;
        currRow = -1;
        this.DrawDataSetRow(ctrl, oldRow);
       }

      }
    }

    /// <summary>
    /// Finds the rectangle of row aRow by walking the same layout as DrawDataSet and invalidates
    /// only that area; aRow -1 matches no row, so nothing is invalidated.
    /// </summary>
    private void DrawDataSetRow(AlfaControl aCtrl, int aRow){
       int y = aCtrl.Style.Padding.Top;
       int lineWidth = this.Width - aCtrl.Style.Padding.Left - aCtrl.Style.Padding.Right;
       if(aCtrl.Style.Font.VerAlign == VerAlignment.Top || aCtrl.Style.Font.VerAlign == VerAlignment.Center){
         for(int r = 0; r < aCtrl.DataSet.Count; r++){
           if(aRow == r){
            Rectangle rect = new Rectangle(aCtrl.Style.Padding.Left, y, lineWidth, lineHeight);
            base.Invalidate(rect);
            return;
           }
            y += lineHeight;
         }
         return;
       }

       if(aCtrl.Style.Font.VerAlign == VerAlignment.Bottom){
         y = this.Height - aCtrl.Style.Padding.Bottom - lineHeight;
         for(int r = aCtrl.DataSet.Count - 1; r >= 0; r--){
          if(aRow == r){
            Rectangle rect = new Rectangle(aCtrl.Style.Padding.Left, y, lineWidth, lineHeight);
            base.Invalidate(rect);
            return;
          }
          y -= lineHeight;
         }
        }
    }

    private void OnMouseClick(object sender, System.Windows.Forms.MouseEventArgs e) {
     }
    #endregion "Handlers"

  }

}
