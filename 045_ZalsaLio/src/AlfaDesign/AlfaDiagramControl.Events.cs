/*
 * Ends mouse actions on the diagram control and paints the diagram page. On left-button release it
 * finishes whatever drag `state.ActionType` records (rubber-band select, create, resize or move),
 * wraps the result in undo commands and repaints the affected areas. On right-button press it
 * either adds a vertex during multi-step creation or builds and shows a context menu. Painting
 * installs the paint `Graphics` into `state`, then draws the page background, objects, print
 * layout, markers and grid, each over the previous one. Drawing outside painting happens between
 * `GetControlGraphics` and `ReleaseControlGraphics`, and reversible outlines are drawn only
 * between `StartGdiOperations` and `StopGdiOperations`.
 */
namespace AlfaDesign;

using System;
using BellaTra;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using AlfaWin;
using QuanoLix;
using PrideRen;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using ZendeLin.PropGridDescriptors;
using PrideRen.UIThemes;
using QuanoLix.Cryptography;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
 
  
/// <summary>
/// Summary description for DiagramControl.
/// </summary>
///
public partial class AlfaDiagramControl : Panel, IPresentationPanel {

    // -----------------------------------------------------------------------------
    // Mouse Events
    // -----------------------------------------------------------------------------

    private void OnLeftMouseUp( System.Drawing.Point point ) {
        // Capture is released before any early return, so the show-mode return and any exception
        // still leave the mouse uncaptured.
        this.Capture = false;

        // The device point becomes a logical point, rounded. All later steps of the release use
        // this point.
        AlfaDPoint logPoint = state.ToLogPoint( point );
        logPoint.Round();
        AlfaDPoint logGridPoint = logPoint;
        double gridX = 1;
        double gridY = 1;
        if ( this.mainDiagram.Attributes.GridMode ) {
            gridX = this.mainDiagram.Attributes.GridX;
            gridY = this.mainDiagram.Attributes.GridY;

            // Grid snapping uses Floor, so values move toward negative infinity rather than to the
            // nearest grid line. With GridX 5, X 12 gives Floor(2.4) = 2, so 10. X -3 gives
            // Floor(-0.6) = -1, so -5.
            logGridPoint.X = ( Math.Floor( logPoint.X / gridX ) * gridX );
            logGridPoint.Y = ( Math.Floor( logPoint.Y / gridY ) * gridY );
        }

        // The diagram sees every left release, even in show mode, because this call comes before
        // the show-mode check.
        this.diagram.OnLeftMouseUp( logPoint );

        // In show mode no editing action is finished and no control graphics are acquired.
        if ( this.ShowMode ) {
            return;
        }

        // Graphics acquired here are released in the finally block, even when an action throws.
        this.GetControlGraphics();
        try {
            AlfaDPoint logRestriction = state.ToLogPoint( point );

            // dirtyRects collects every logical area that has to be repainted once the action
            // ends.
            AlfaDRectArray dirtyRects = new AlfaDRectArray( 2 );
            switch ( state.ActionType ) {
                case AlfaDiagramActionType.Selecting: {
                        // The rectangle is normalized for drawing, so a drag toward the top-left
                        // still has a positive width and height.
                        Rectangle devRect = state.ToDevRect( this.selectRect.Normalized() );
                        this.StartGdiOperations();
                        // Drawing the same reversible dotted rectangle again removes the rubber
                        // band from the screen.
                        this.dc.ReversibleDotRectangle( devRect );
                        this.StopGdiOperations();
                        // The stored rectangle is normalized in place before it is used for
                        // selection.
                        this.selectRect.Normalize();
                        DisplayPositionMessage( "" );
                        // shapeChanged tells a real drag, which selects by rectangle, apart from a
                        // plain click.
                        if ( shapeChanged ) {
                            // Handle Rectangle Select
                            SelectItems( this.selectRect );
                        } else {
                            // Handle Single Select
                            if ( ( Control.ModifierKeys & Keys.Control ) == 0 ) {
                                // If Control not pressed, deselect items
                                DeselectItems();
                            }
                        }
                        // After markers are redrawn, the action and drag flag are reset so the
                        // next press starts from a clean state.
                        DrawMarkers();
                        state.ActionType = AlfaDiagramActionType.NoAction;
                        shapeChanged = false;
                        break;
                    }
                case AlfaDiagramActionType.Positioning: {
                        // A positioning tool only reports the released position; nothing is
                        // changed.
                        DisplayPosition( logPoint );
                        break;
                    }
                case AlfaDiagramActionType.NoAction:
                case AlfaDiagramActionType.EnabledAction: {
                        // Handle simple left click
                        state.ActionType = AlfaDiagramActionType.NoAction;

                        // A plain click only updates the displayed position after the action is
                        // reset.
                        DisplayPosition( logPoint );
                        break;
                    }

                case AlfaDiagramActionType.Creating: {
                        // For multi-step creation the object's area is recorded before the final
                        // step ends, so the old extent gets repainted too.
                        if ( state.ExecutedAction.Steps == AlfaDiagramObjectCreationSteps.Multiple ) {
                            state.Dragged.UpdateRectangles( dirtyRects );
                        }

                        // Draw the shape
                        if ( shapeChanged ) {
                            this.StartGdiOperations();
                            // The reversible outline drawn during the drag is drawn again to erase
                            // it before the step is closed.
                            this.ObjectDrawGdiReversableShape( state.Dragged );
                            this.StopGdiOperations();

                            state.Dragged.EndCreateStep();
                        } else {
                            // Without a drag, the object is only marked as complete and no create
                            // step is ended.
                            state.Dragged.ActionComplete = true;
                        }

                        // The undo group opened here is closed at the end of this case, and
                        // CloseGroup is told whether creation succeeded.
                        bool created = false;
                        this.diagram.UndoManager.StartGroup();
                        // Creation goes on only if both EndCreate and OnCreatingAction return
                        // true. Either false leads to the cancel branch below.
                        if ( state.Dragged.EndCreate() ) {
                            if ( OnCreatingAction( state.Dragged, state.ExecutedAction ) ) {
                                SetObjectDesignName( state.Dragged );
                                state.Dragged.PostCreate();
                                // Add a create command
                                AlfaDiagramCommandCreate createCommand = new AlfaDiagramCommandCreate( diagram, state.Dragged );
                                diagram.UndoManager.AddCommand( createCommand );
                                // Select the new shape
                                state.Dragged.UpdateRectangles( dirtyRects );
                                // The new object is selected only if it is valid for use. The
                                // select command is executed before it is added to the undo group.
                                if ( state.Dragged.IsValid( AlfaDiagramObjectCheck.ForUse ) ) {
                                    AlfaDiagramCommandSelect selectCommand = new AlfaDiagramCommandSelect( diagram, state.Dragged, true );
                                    selectCommand.Execute();
                                    diagram.UndoManager.AddCommand( selectCommand );
                                }
                                this.Modified = true;
                                diagram.OnCreated( state.Dragged );
                                // Update Highlight and Property Grid
                                UpdatePropertyGrid();
                                created = true;
                            }
                        }

                        // On failure the half-built object is cancelled, detached from state and
                        // owner, and dropped from state.Dragged, so no later code reaches it.
                        if ( !created ) {
                            state.Dragged.CancelCreation();
                            state.Dragged.State = null;
                            state.Dragged.Owner = null;
                            state.Dragged = null;
                        }
                        diagram.UndoManager.CloseGroup( created );
                        // The collected rectangles pass through state.MoveBackRectangles before
                        // the window repaints them.
                        state.MoveBackRectangles( dirtyRects );
                        this.UpdateDiagramWindow( dirtyRects );
                        break;
                    }

                case AlfaDiagramActionType.Resizing: {
                        // Draw the shape
                        if ( this.shapeChanged ) {
                            // The area is recorded before EndResize and again after it, so both
                            // the old and the new extents are repainted.
                            state.Dragged.UpdateRectangles( dirtyRects );
                            this.StartGdiOperations();
                            this.ObjectDrawGdiReversableShape( state.Dragged );
                            this.StopGdiOperations();

                            // Resize and a possible deselect form one undo group and are undone
                            // together.
                            diagram.UndoManager.StartGroup();
                            state.Dragged.EndResize();
                            state.Dragged.UpdateRectangles( dirtyRects );
                            this.mainDiagram.Modified = true;
                            diagram.OnExecuted( state.Dragged, state.ExecutedAction );
                            state.MoveBackRectangles( dirtyRects );

                            // Deselect object, if it is no longer valid
                            if ( !state.Dragged.IsValid( AlfaDiagramObjectCheck.ForUse ) ) {
                                AlfaDiagramCommandSelect selectCommand = new AlfaDiagramCommandSelect( diagram, state.Dragged, false );
                                diagram.UndoManager.AddCommand( selectCommand );
                                selectCommand.Execute();
                            }

                            diagram.UndoManager.CloseGroup();
                            UpdatePropertyGrid();
                            UpdateDiagramWindow( dirtyRects );
                        } else {
                            // A resize press without movement only marks the action complete.
                            state.Dragged.ActionComplete = true;
                        }
                        break;
                    }
                case AlfaDiagramActionType.Moving: {
                        // The move offset is the release point minus the press point. In grid mode
                        // both snapped points are used. With grid 10, a press at 23 snaps to 20
                        // and a release at 47 snaps to 40, so the offset is 20 rather than 24.
                        AlfaDSize restriction = logPoint - logDownPoint;
                        if ( this.mainDiagram.Attributes.GridMode ) {
                            restriction = ( logGridPoint - logDownGridPoint );
                        }
                        if ( state.ExecutedAction == StandardDiagramObjectActions.MoveSelectedItems ) {
                            // EndMoveSelectedItems receives the offset by ref and may change it.
                            // The restricted-action flag is cleared afterwards.
                            EndMoveSelectedItems( ref restriction );
                            state.RestrictedAction = false;
                        } else if ( state.ExecutedAction == StandardDiagramObjectActions.MoveOneItem ) {
                            if ( shapeChanged ) {
                                state.Dragged.UpdateRectangles( dirtyRects );
                                this.StartGdiOperations();
                                this.ObjectDrawGdiReversableShape( state.Dragged );
                                this.StopGdiOperations();
                                // ValidateMove may change the offset by ref. If it returns false,
                                // nothing is committed and the object only gets its action state
                                // reset, but the erased outline area is still repainted.
                                if ( state.Dragged.ValidateMove( ref restriction ) ) {
                                    diagram.UndoManager.StartGroup();
                                    state.Dragged.EndMove( ref restriction );
                                    state.Dragged.UpdateRectangles( dirtyRects );
                                    this.Modified = true;
                                    diagram.OnExecuted( state.Dragged, state.ExecutedAction );
                                    state.MoveBackRectangles( dirtyRects );

                                    // Deselect object, if it is no longer valid
                                    if ( !state.Dragged.IsValid( AlfaDiagramObjectCheck.ForUse ) ) {
                                        AlfaDiagramCommandSelect selectCommand = new AlfaDiagramCommandSelect( diagram, state.Dragged, false );
                                        diagram.UndoManager.AddCommand( selectCommand );
                                        selectCommand.Execute();
                                    }

                                    // This closes the group that holds the move and any deselect.
                                    diagram.UndoManager.CloseGroup();
                                } else {
                                    state.Dragged.SetActionState( true );
                                }
                                this.UpdateDiagramWindow( dirtyRects );
                            } else {
                                // A single-item move without real motion only resets the object's
                                // action state.
                                state.Dragged.SetActionState( true );
                            }
                        }
                        break;
                    }
            }
        } catch ( Exception ae ) {
            // Any exception from the action is shown to the user, and processing continues after
            // the graphics are released.
            AlfaGui.ShowError( this, ae );
        } finally {
            ReleaseControlGraphics();
        }
        // This runs after the graphics are released for every release outside show mode, including
        // one where the action threw.
        GetToolboxAction( logPoint );
        UpdateStatusPanel();
    }

    private void OnRightMouseDown( Point point ) {
        // The right-press point is converted and rounded the same way as the left release.
        AlfaDPoint logPoint = state.ToLogPoint( point );
        logPoint.Round();

        // Like the left release, the diagram is notified before the show-mode check.
        this.diagram.OnRightMouseDown( logPoint );

        if ( this.ShowMode ) {
            return;
        }

        // On right button during freehand creation: create one vertex
        if ( state.ActionType == AlfaDiagramActionType.Creating && state.ExecutedAction.Steps == AlfaDiagramObjectCreationSteps.Multiple ) {
            // Set end of one vertex and starting start for new one
            state.Dragged.EndCreateStep();
            // The next vertex starts at the same point where the previous one ended. shapeChanged
            // is cleared for the new segment, and no menu is shown.
            state.Dragged.StartCreateStep( logPoint );
            shapeChanged = false;
            return;
        }

        // A context menu appears only while the Select tool is active.
        if ( state.ExecutedAction != StandardDiagramPositionActions.Select ) {
            return;
        }

        ContextMenuStrip menu = new ContextMenuStrip();
        // The control's parent is passed to every menu item that is built here.
        object parentObject = this.Parent;

        // If the hit test finds no object, the diagram menu is built instead.
        AlfaDiagramObject hitObject = FindSelectionObject( logPoint );
        AlfaDesignMenuItem item = null;

        if ( hitObject != null ) {
            // Selecting the hit object needs control graphics, which the finally block always
            // releases.
            GetControlGraphics();
            try {
                SelectItem( hitObject );
            } finally {
                ReleaseControlGraphics();
            }

            string name = hitObject.DisplayName;
            // User items and links get their display name through TranslateMM, and all other
            // objects through Translate.
            if ( hitObject is AlfaDiagramUserItem || hitObject is AlfaDiagramUserLink ) {
                name = Tr.TranslateMM( name );
            } else {
                name = Tr.Translate( name );
            }
            // The first entry shows the object's name. It has no Click handler.
            item = new AlfaDesignMenuItem( "ItemName", name, parentObject );
            menu.Items.Add( item );
            menu.Items.Add( new AlfaDesignMenuSeparator() );

            item = new AlfaDesignMenuItem( "SendToBack", Tr.Translate( "Send to Back" ), parentObject );
            item.Click += CmSendToBack;
            // Ordering commands are enabled only while something is selected.
            item.Enabled = ( this.state.Selected.Count > 0 );
            menu.Items.Add( item );

            item = new AlfaDesignMenuItem( "MoveToFront", Tr.Translate( "Move to Front" ), parentObject );
            item.Click += CmMoveToFront;
            item.Enabled = ( this.state.Selected.Count > 0 );
            menu.Items.Add( item );

            // Special for bitmap
            if ( hitObject is AlfaDiagramBitmap ) {
                menu.Items.Add( new AlfaDesignMenuSeparator() );

                item = new AlfaDesignMenuItem( "SetImage", Tr.Translate( "Define Image" ) + "...", parentObject );
                item.Click += CmSetImage;
                // The Tag carries the bitmap, so the handler knows which object to change.
                item.Tag = hitObject;
                menu.Items.Add( item );
            }

            // Special for Link
            if ( hitObject is AlfaDiagramLink ) {
                AlfaDiagramLink link = (AlfaDiagramLink)hitObject;
                menu.Items.Add( new AlfaDesignMenuSeparator() );

                item = new AlfaDesignMenuItem( "CollapseSimilarLinks", Tr.Translate( "Collapse Similar Links" ), parentObject );
                item.Click += CmCollapseSimilarLinks;
                // Collapse and Expand each call HasSimilarLinks with the opposite pair of flags to
                // decide whether they are enabled.
                item.Enabled = link.HasSimilarLinks( false, true );
                menu.Items.Add( item );

                item = new AlfaDesignMenuItem( "ExpandSimilarLinks", Tr.Translate( "Expand Similar Links" ), parentObject );
                item.Click += CmExpandSimilarLinks;
                item.Enabled = link.HasSimilarLinks( true, false );
                menu.Items.Add( item );
            }

            // Let the selected object add items first, then the diagram add items for the diagram
            this.diagram.OnFillingPopupMenu( hitObject, menu );
        } else {
            // A click on empty space gets the diagram-level menu.
            FillDiagramPopupMenu( menu );
        }

        // The Properties entry is added only when the main diagram is not in design mode.
        if ( !mainDiagram.DesignMode ) {
            // Common properties item
            menu.Items.Add( new AlfaDesignMenuSeparator() );
            item = new AlfaDesignMenuItem( "Properties", Tr.Translate( "Properties" ), parentObject );
            item.Click += CmProperties;
            menu.Items.Add( item );
        }

        // show popup
        menu.Show( this, point );
    }

    /// <summary>
    /// The right release does nothing; all right-button work happens on press.
    /// </summary>
    private void OnRightMouseUp( Point point ) {

    }

    // -----------------------------------------------------------------------------
    // Object creation
    // -----------------------------------------------------------------------------

    protected bool OnCreatingAction( AlfaDiagramObject obj, AlfaDiagramObjectAction action ) {
        // Bitmaps go to SetBitmapImage instead of the diagram's OnCreating hook. The returned flag
        // decides whether OnLeftMouseUp keeps or cancels the new object.
        if ( obj is AlfaDiagramBitmap ) {
            return ( SetBitmapImage( (AlfaDiagramBitmap)obj ) );
        } else {
            return ( this.diagram.OnCreating( obj, action ) );
        }
    }


    /// <summary>
    /// This always returns true, so bitmap creation always goes ahead.
    /// </summary>
    protected bool SetBitmapImage( AlfaDiagramBitmap anObject ) {
        return ( true );
    }


    // -----------------------------------------------------------------------------
    // Component initialization
    // -----------------------------------------------------------------------------

    private void InitializeComponent() {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( AlfaDiagramControl ) );
        this.diagramToolbarImagelist = new System.Windows.Forms.ImageList( this.components );
        SuspendLayout();
        // 
        // diagramToolbarImagelist
        // 
        this.diagramToolbarImagelist.ImageStream = ( (System.Windows.Forms.ImageListStreamer)( resources.GetObject( "diagramToolbarImagelist.ImageStream" ) ) );
        this.diagramToolbarImagelist.TransparentColor = System.Drawing.Color.Magenta;
        this.diagramToolbarImagelist.Images.SetKeyName( 0, "" );
        this.diagramToolbarImagelist.Images.SetKeyName( 1, "ZoomIn.bmp" );
        this.diagramToolbarImagelist.Images.SetKeyName( 2, "ZoomOut.bmp" );
        this.diagramToolbarImagelist.Images.SetKeyName( 3, "" );
        this.diagramToolbarImagelist.Images.SetKeyName( 4, "" );
        //
        //DiagramControl
        //
        BackColor = System.Drawing.SystemColors.Window;
        this.Size = new System.Drawing.Size( 408, 328 );
        ResumeLayout( false );

    }

    // -----------------------------------------------------------------------------
    // Drawing
    // -----------------------------------------------------------------------------

    private void OnPaint( object sender, PaintEventArgs e ) {
        // Handle AutoScroll events here
        System.Drawing.Point scrollPosition = this.AutoScrollPosition;
        // Scrolling is detected during painting by comparing against the cached position.
        if ( scrollPosition != this.currScrollPosition ) {
            // Only the rulers along a changed axis are updated. Only X changed gives Horizontal,
            // only Y gives None | Vertical (Vertical), and both give Horizontal | Vertical.
            AlfaDiagramRuler rulerType;
            if ( scrollPosition.X != this.currScrollPosition.X ) {
                rulerType = AlfaDiagramRuler.Horizontal;
            } else {
                rulerType = AlfaDiagramRuler.None;
            }
            if ( scrollPosition.Y != this.currScrollPosition.Y ) {
                rulerType |= AlfaDiagramRuler.Vertical;
            }
            this.currScrollPosition = scrollPosition;
            // The coordinate origin is updated before any drawing, so every conversion below uses
            // the new scroll offset.
            state.CurrCS.Origin = new AlfaDPoint( this.currScrollPosition );
            this.UpdateRulers( rulerType );
        }

        // --- Draw the diagram ---

        AlfaGraphics ag = new AlfaGraphics( e.Graphics );
        state.SetGraphics( ag );  // Use PaintGraphics in this method

        Rectangle devClipRect = e.ClipRectangle;
        // The logical clip rectangle is widened by one unit on each side.
        AlfaDRect logClipRect = state.ToLogRect( devClipRect );
        logClipRect.Inflate( 1, 1 );

        // Draw the Page Rectangle (white on lightgray)
        DrawPageLayout( devClipRect );

        // Setup rendering hints
        e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
        // These hints apply to all drawing that follows in this paint.
        e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

        // This is a virtual hook that is empty here. It draws between the page background and the
        // objects.
        DrawBackgroundShape();

        // Paint all objects
        DrawObjects( logClipRect );

        // Draw the print layout (margins and page separators)
        if ( this.mainDiagram.Attributes.ViewPrintLayout && !( this.diagram is AlfaDiagramTitle ) ) {
            // Title diagrams never get the print layout overlay.
            DrawPrintLayout();
        }

        // Mark states for selected objects
        DrawMarkers();

        // Draw the grid lines if required
        if ( this.mainDiagram.Attributes.DrawGrid ) {
            // The grid is drawn last, over the objects and markers.
            DrawGrid( devClipRect );
        }

        // Restore the graphics object
        state.RestoreGraphics();
    }


    // -----------------------------------------------------------------------------
    // DrawDiagram (as a diagram without menues, sidebars etc)
    // -----------------------------------------------------------------------------

    protected virtual void DrawBackgroundShape() {

    }


    private void DrawObjects( AlfaDRect logClipRect ) {
        // Objects are drawn in list order, so later ones paint over earlier ones.
        for ( int i = 0; i < diagram.Objects.Count; i++ ) {
            diagram.Objects[i].Draw();
        }
    }

    /// <summary>
    /// Title diagrams use the paper layout size from the origin. Other diagrams use their own
    /// format rectangle.
    /// </summary>
    private void DrawPageLayout( Rectangle clipRect ) {
        Rectangle diagramRect = Rectangle.Empty;
        AlfaDSize formatSize = adp.GetPaperLayoutSize();
        if ( diagram is AlfaDiagramTitle ) {
            AlfaDRect logRect = new AlfaDRect( new AlfaDPoint( 0, 0 ), formatSize );
            diagramRect = state.ToDevRect( logRect );
        } else {
            diagramRect = GetDiagramDevRect();
        }

        // Only the part of the clip area outside the page is filled light gray. A null or empty
        // result means the clip lies fully on the page.
        Rectangle[] rects = AlfaDRect.SubtractDevRectangles( clipRect, diagramRect );
        if ( rects != null && rects.Length > 0 ) {
            System.Drawing.Brush underBrush = new System.Drawing.SolidBrush( Color.LightGray );
            for ( int i = 0; i < rects.Length; i++ ) {
                state.Graphics.FillRectangle( underBrush, rects[i] );
            }
            underBrush.Dispose();
        }

        System.Drawing.Brush paperBrush = new System.Drawing.SolidBrush( Color.White );
        // The page is filled white and then outlined with a one-pixel black border.
        state.Graphics.FillRectangle( paperBrush, diagramRect );

        System.Drawing.Pen borderPen = new System.Drawing.Pen( Color.Black, 1 );
        state.Graphics.DrawRectangle( borderPen, diagramRect.Left, diagramRect.Top, diagramRect.Width, diagramRect.Height );
        paperBrush.Dispose();
        borderPen.Dispose();

        // Separator between title page and first item page
        if ( diagram is AlfaDiagramTitle ) {
            // Title diagrams also get a dashed frame around the header or footer band on the
            // paper.
            borderPen = new System.Drawing.Pen( Color.Gray, 1 );
            borderPen.DashStyle = DashStyle.Dash;
            AlfaDRect logMargins = adp.GetPaperLayoutMargins();
            AlfaDRect logRect = AlfaDRect.Empty;
            if ( this.diagram == mainDiagram.Header ) {
                // For the header, the band runs between the side margins, from HeaderMargin down
                // by the header height. On 210 wide paper with 10 margins, HeaderMargin 5 and
                // height 20, that is (10,5) to (200,25).
                logRect = new AlfaDRect( new AlfaDPoint( logMargins.Left, mainDiagram.Attributes.HeaderMargin ), new AlfaDPoint( formatSize.Width - logMargins.Right, mainDiagram.Attributes.HeaderMargin + mainDiagram.Header.FormatSize.Height ) );
            }
            if ( this.diagram == mainDiagram.Footer ) {
                // For the footer, the band is measured up from the bottom of the paper, ending
                // FooterMargin above it.
                logRect = new AlfaDRect( new AlfaDPoint( logMargins.Left, formatSize.Height - ( mainDiagram.Attributes.FooterMargin + mainDiagram.Footer.FormatSize.Height ) ), new AlfaDPoint( formatSize.Width - logMargins.Right, formatSize.Height - mainDiagram.Attributes.FooterMargin ) );
            }
            // If this title diagram is neither the header nor the footer, logRect stays Empty.
            diagramRect = state.ToDevRect( logRect );
            state.Graphics.DrawRectangle( borderPen, diagramRect.Left, diagramRect.Top, diagramRect.Width, diagramRect.Height );
            borderPen.Dispose();
        }
    }

    private Rectangle GetDiagramDevRect() {
        Rectangle diagramRect = Rectangle.Empty;
        // In pixel units the rectangle starts at the device position of the origin and takes the
        // zoomed format size. Other units are converted to millimeters and mapped through state.
        if ( diagram.FormatSizeUnit == AlfaDiagramFormatSizeUnit.Pixel ) {
            Point pos = state.ToDevPoint( new AlfaDPoint( 0, 0 ) );
            System.Drawing.Size size = this.zoomState.GetZoomedSize( diagram.FormatSize );
            diagramRect = new Rectangle( pos, size );
        } else {
            diagramRect = state.ToDevRect( new AlfaDRect( 0, 0, AlfaDiagram.ConvertToMillimeter( diagram.Width, diagram.FormatSizeUnit ), AlfaDiagram.ConvertToMillimeter( diagram.Height, diagram.FormatSizeUnit ) ) );
        }
        return ( diagramRect );
    }

    private AlfaDRect GetDiagramLogRect() {
        AlfaDRect diagramRect = AlfaDRect.Empty;
        // This is the logical counterpart of GetDiagramDevRect. Pixel sizes are converted to
        // logical size, and millimeter values are used directly as coordinates.
        if ( diagram.FormatSizeUnit == AlfaDiagramFormatSizeUnit.Pixel ) {
            AlfaDPoint pos = new AlfaDPoint( 0, 0 );
            AlfaDSize size = state.ToLogSize( diagram.FormatSize );
            diagramRect = new AlfaDRect( pos, size );
        } else {
            diagramRect = new AlfaDRect( 0, 0, AlfaDiagram.ConvertToMillimeter( diagram.Width, diagram.FormatSizeUnit ), AlfaDiagram.ConvertToMillimeter( diagram.Height, diagram.FormatSizeUnit ) );
        }
        return ( diagramRect );
    }

    private void DrawPrintLayout() {
        // Without a printer no print layout is drawn.
        if ( !adp.HasPrinter ) {
            return;
        }

        if ( this.diagram is AlfaDiagramTitle ) {
            return;
        }

        // Collect some basic infromation from print setup
        AlfaDSize formatSize = adp.GetPaperLayoutSize();
        AlfaDRect margins = adp.GetPaperLayoutMargins();
        AlfaDRect logDiagramRect = GetDiagramLogRect();
        Rectangle devDiagramRect = GetDiagramDevRect();

        AlfaDSize margin1 = AlfaDSize.Empty;
        AlfaDSize margin2 = AlfaDSize.Empty;
        double repeatHeaderMargin1 = 0;
        double repeatHeaderMargin2 = 0;
        bool repeatHeaderDefined = false;
        bool repeatFooterDefined = false;
        if ( this.diagram.Header != null ) {
            // The top band is the larger of the paper top margin and HeaderMargin plus the header
            // height. With top 15, HeaderMargin 5 and height 20, it is 25.
            margin1.Height = Math.Max( margins.Top, this.diagram.Attributes.HeaderMargin + this.diagram.Header.FormatSize.Height );
            repeatHeaderMargin1 = this.diagram.Attributes.HeaderMargin;
            repeatHeaderDefined = true;
        } else {
            margin1.Height = margins.Top;
        }
        if ( this.diagram.Footer != null ) {
            // The bottom band is chosen the same way from the bottom margin, FooterMargin and the
            // footer height.
            margin2.Height = Math.Max( margins.Bottom, this.diagram.Attributes.FooterMargin + this.diagram.Footer.FormatSize.Height );
            repeatHeaderMargin2 = this.diagram.Attributes.FooterMargin;
            repeatFooterDefined = true;
        } else {
            margin2.Height = margins.Bottom;
        }
        // The side margins always come straight from the paper layout.
        margin1.Width = margins.Left;
        margin2.Width = margins.Right;

        // Draw print layout
        if ( diagram.Attributes.PhysicalMode ) {
            // Convert formats to Device Sizes
            this.state.ToDevSize( margin1 );
            this.state.ToDevSize( margin2 );
            // pageSize is one whole paper page in device units. The separator lines below step by
            // it.
            System.Drawing.Size pageSize = this.state.ToDevSize( formatSize );

            // Fill Print Margin Rectangles grey
            using var marginFillBrush = new SolidBrush( Color.LightGray );

            AlfaDRect logRect = AlfaDRect.Empty;
            Rectangle devRect = Rectangle.Empty;

            // Fill Left/Right Print Margin Rectangles grey
            double y = logDiagramRect.Left;
            // The loop walks page columns one paper width at a time, with y as the left edge of
            // the current column. A diagram 500 wide on 210 paper gives columns at 0, 210 and 420,
            // the last clipped at 500.
            while ( y < logDiagramRect.Right ) {
                logRect.Left = 0 + y;
                logRect.Top = logDiagramRect.Top;
                // The left band is margin1.Width wide, clipped to the diagram's right edge.
                logRect.Right = Math.Min( logDiagramRect.Right, margin1.Width + y );
                logRect.Bottom = logDiagramRect.Bottom;
                // left margin
                devRect = state.ToDevRect( logRect );
                // Inflate(-1,-1) followed by width and height +1 moves only the left and top edges
                // in by one pixel. The right and bottom edges stay where they were.
                devRect.Inflate( -1, -1 );
                devRect.Width += 1;
                devRect.Height += 1;
                state.Graphics.FillRectangle( marginFillBrush, devRect );

                // right margin
                logRect.Left = Math.Min( logDiagramRect.Right, formatSize.Width - margin2.Width + y );
                logRect.Top = logDiagramRect.Top;
                logRect.Right = Math.Min( logDiagramRect.Right, formatSize.Width + y );
                logRect.Bottom = logDiagramRect.Bottom;
                devRect = state.ToDevRect( logRect );
                // For the right band, only the top edge moves down one pixel.
                devRect.Y += 1;
                devRect.Height -= 1;

                state.Graphics.FillRectangle( marginFillBrush, devRect );

                y += formatSize.Width;
            }

            // Fill Top/Bottom Print Margin Rectangles grey
            double x = logDiagramRect.Top;
            // The same walk runs down page rows, with x as the top of the current row.
            while ( x < logDiagramRect.Bottom ) {
                logRect.Left = logDiagramRect.Left;
                logRect.Top = 0 + x;
                logRect.Right = logDiagramRect.Right;
                // The top band's height is the top band computed above, so it includes any header
                // space.
                logRect.Bottom = Math.Min( logDiagramRect.Bottom, margin1.Height + x );
                devRect = state.ToDevRect( logRect );
                devRect.Inflate( -1, -1 );
                devRect.Width += 1;
                devRect.Height += 1;
                state.Graphics.FillRectangle( marginFillBrush, devRect );

                logRect.Left = logDiagramRect.Left;
                // The bottom band spans from paper height minus the bottom band to the paper
                // height of this row.
                logRect.Top = Math.Min( logDiagramRect.Bottom, formatSize.Height - margin2.Height + x );
                logRect.Right = logDiagramRect.Right;
                logRect.Bottom = Math.Min( logDiagramRect.Bottom, formatSize.Height + x );
                devRect = state.ToDevRect( logRect );
                // For the bottom band, only the left edge moves in one pixel.
                devRect.X += 1;
                devRect.Width -= 1;
                state.Graphics.FillRectangle( marginFillBrush, devRect );

                x += formatSize.Height;
            }

            // Draw Separator Lines 
            using System.Drawing.Pen pen = new System.Drawing.Pen( Color.Gray, 1 );
            // Page boundaries are dotted gray lines.
            pen.DashStyle = DashStyle.Dot;
            System.Drawing.Point pt = System.Drawing.Point.Empty;
            System.Drawing.Point pt2 = System.Drawing.Point.Empty;

            // Vertical lines
            for ( int xx = devDiagramRect.Left; xx < ( devDiagramRect.Right - 1 ); xx += pageSize.Width ) {
                // A line is drawn at the right edge of each page, except one within a pixel of the
                // diagram border. With device width 500 and page 210, lines go at 210 and 420, and
                // 500 is skipped.
                pt.X = Math.Min( devDiagramRect.Right, ( pageSize.Width + xx ) );
                pt.Y = ( devDiagramRect.Top + 1 );
                pt2.X = pt.X;
                pt2.Y = ( devDiagramRect.Bottom - 1 );
                if ( (pt.X < ( devDiagramRect.Right - 1 ) ) ) {
                    state.Graphics.DrawLine( pen, pt, pt2 );
                }
            }

            // Horizontal lines
            for ( int yy = devDiagramRect.Top; yy < ( devDiagramRect.Bottom - 1 ); yy += pageSize.Height ) {
                pt.X = ( devDiagramRect.Left + 1 );
                // Horizontal separators follow the same rule against the bottom border.
                pt.Y = Math.Min( devDiagramRect.Bottom, ( pageSize.Height + yy ) );
                pt2.X = ( devDiagramRect.Right - 1 );
                pt2.Y = pt.Y;
                if ( pt.Y < ( devDiagramRect.Bottom - 1 ) ) {
                    state.Graphics.DrawLine( pen, pt, pt2 );
                }

            }

            // Header and footer areas of each page
            int page = 1;

            // Pages are visited row by row, left to right within a row, so page 1 is the top-left
            // page and numbering is row-major.
            x = logDiagramRect.Top;
            while ( x < logDiagramRect.Bottom ) {
                y = logDiagramRect.Left;
                while ( y < logDiagramRect.Right ) {
                    bool noShow;

                    // Header
                    noShow = true;
                    // The header frame lies between the side margins, from HeaderMargin below the
                    // page top down to the bottom of the top band, clipped to the diagram.
                    logRect.Left = Math.Min( logDiagramRect.Right, margin1.Width + y );
                    logRect.Top = Math.Min( logDiagramRect.Bottom, x + repeatHeaderMargin1 );
                    logRect.Right = Math.Min( logDiagramRect.Right, formatSize.Width + y - margin2.Width );
                    logRect.Bottom = Math.Min( logDiagramRect.Bottom, x + margin1.Height );

                    // EveryPage frames every page, ButFirstPage every page but page 1, and
                    // FirstPage only page 1. None, or no header, frames nothing.
                    if ( repeatHeaderDefined && ( this.diagram.Attributes.RepeatHeader != AlfaDiagramRepeatTitle.None ) ) {
                        if ( ( this.diagram.Attributes.RepeatHeader == AlfaDiagramRepeatTitle.EveryPage ) ||
                            ( ( this.diagram.Attributes.RepeatHeader == AlfaDiagramRepeatTitle.ButFirstPage ) && ( page != 1 ) ) ||
                            ( ( this.diagram.Attributes.RepeatHeader == AlfaDiagramRepeatTitle.FirstPage ) && ( page == 1 ) ) ) {
                            noShow = false;
                        }
                    }
                    if ( !noShow ) {
                        devRect = state.ToDevRect( logRect );
                        state.Graphics.DrawRectangle( pen, devRect.Left, devRect.Top, devRect.Width, devRect.Height );
                    }

                    // Footer
                    noShow = true;
                    // The footer frame runs from the top of the bottom band to FooterMargin above
                    // the page bottom. With paper height 297, band 30 and FooterMargin 10, the
                    // first row gives 267 to 287.
                    logRect.Top = Math.Min( logDiagramRect.Bottom, formatSize.Height - margin2.Height + x );
                    logRect.Bottom = Math.Min( logDiagramRect.Bottom, formatSize.Height - repeatHeaderMargin2 + x );
                    // Footer frames follow the same repeat rules as headers, using RepeatFooter.
                    if ( repeatFooterDefined && ( this.diagram.Attributes.RepeatFooter != AlfaDiagramRepeatTitle.None ) ) {
                        if ( ( this.diagram.Attributes.RepeatFooter == AlfaDiagramRepeatTitle.EveryPage ) ||
                            ( ( this.diagram.Attributes.RepeatFooter == AlfaDiagramRepeatTitle.ButFirstPage ) && ( page != 1 ) ) ||
                            ( ( this.diagram.Attributes.RepeatFooter == AlfaDiagramRepeatTitle.FirstPage ) && ( page == 1 ) ) ) {
                            noShow = false;
                        }
                    }
                    if ( !noShow ) {
                        devRect = state.ToDevRect( logRect );
                        state.Graphics.DrawRectangle( pen, devRect.Left, devRect.Top, devRect.Width, devRect.Height );
                    }
                    y += formatSize.Width;
                    page++;
                }
                x += formatSize.Height;
            }

            // Physical mode ends here. The code below handles the non-physical layout only.
            return;
        }

        AlfaDSize formatPrintSize = AlfaDSize.Empty;    // print area excluded margins
        // The printable area is the paper minus both margin bands. 210x297 paper with side margins
        // 10, a top band of 25 and a bottom band of 30 gives 190x242.
        formatPrintSize.Width = formatSize.Width - (margin1.Width + margin2.Width);
        formatPrintSize.Height = formatSize.Height - (margin1.Height + margin2.Height);
        Size dFormatSize = state.ToDevSize(formatPrintSize);

        // Vertical lines
        Pen separatorPen = new Pen(Color.Gray, 1);
        separatorPen.DashStyle = DashStyle.Dot;
        Point ptStart = Point.Empty;
        Point ptEnd = Point.Empty;
        // Lines repeat every printable width, starting one width from the diagram's left edge and
        // stopping before its right edge, so neither border gets a line.
        for (int x = devDiagramRect.Left + dFormatSize.Width; x < devDiagramRect.Right; x += dFormatSize.Width) {
            ptStart.X = x;
            ptStart.Y = (devDiagramRect.Top + 1);
            ptEnd.X = x;
            ptEnd.Y = (devDiagramRect.Bottom - 1);
            state.Graphics.DrawLine(separatorPen, ptStart, ptEnd);
        }

        // Horizontal lines
        for (int y = devDiagramRect.Top + dFormatSize.Height; y < devDiagramRect.Bottom; y += dFormatSize.Height) {
            // Horizontal separators repeat every printable height in the same way, inset one pixel
            // from the left and right borders.
            ptStart.X = (devDiagramRect.Left + 1);
            ptStart.Y = y;
            ptEnd.X = (devDiagramRect.Right - 1);
            ptEnd.Y = y;
            state.Graphics.DrawLine(separatorPen, ptStart, ptEnd);
        }
        // The pen is disposed by hand here, because this path does not use a using declaration.
        separatorPen.Dispose();
    }

}
