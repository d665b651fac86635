/*
 * Draws a label whose text colour follows the control's state and is underlined while the pointer
 * is over it, and raises LinkClicked on a mouse click. The mouse handlers set two flags, mouseOver
 * and mouseDown, and invalidate the control. OnPaint reads those flags to choose the colour:
 * ColorDisabled when disabled, then ColorClicked while pressed, then ColorHilighted while hovered,
 * otherwise ForeColor. The underlined copy of Font is rebuilt whenever Font is set, and built on
 * first paint if it is still missing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls {
  /// <summary>
  /// Represents an MS-Word-style Hyperlink label. 
  /// </summary>
  [DesignerCategory("Code")]
  [ToolboxItem(true)]
  public class HyperlinkLabel : Control {
    public event EventHandler LinkClicked;

    #region Private Fields
    
    private ContentAlignment textAlign = ContentAlignment.TopLeft;
    private bool mouseOver, mouseDown;
    private Font underlinedFont;
    private Color colorHilighted = Color.Blue;
    private Color colorClicked=Color.CornflowerBlue;
    private Color colorDisabled = Color.Silver;
    private bool wordWrap;
    
    #endregion

    #region Interaction Support

    /// <summary>
    /// Double buffering avoids flicker from the frequent hover repaints. ResizeRedraw repaints on
    /// resize because the text is laid out across the whole control, and a transparent BackColor is
    /// allowed.
    /// </summary>
    public HyperlinkLabel() {
      SetStyle(ControlStyles.Opaque, false);
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      SetStyle(ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.SupportsTransparentBackColor, true);
    }
    
    protected override void OnMouseClick(MouseEventArgs e) {
      base.OnMouseClick(e);
      // Runs after the base call has raised MouseClick, so MouseClick handlers see the click
      // before LinkClicked handlers.
      if (LinkClicked != null) {
        LinkClicked(this, e);
      }
    }
    
    protected override void OnMouseEnter(EventArgs e) {
      base.OnMouseEnter(e);
      mouseOver = true;
      Invalidate();      
    }

    protected override void OnMouseLeave(EventArgs e) {
      base.OnMouseLeave(e);
      mouseOver = false;
      Invalidate();
    }

    /// <summary>
    /// mouseDown outranks mouseOver in OnPaint, so the clicked colour shows while a button is held
    /// even though the pointer is also hovering.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e) {
      base.OnMouseDown(e);
      mouseDown = true;
      Invalidate();
    }
    
    protected override void OnMouseUp(MouseEventArgs e) {
      base.OnMouseUp(e);
      mouseDown = false;
      Invalidate();
    }    

    #endregion
    #region Get/Set

    public override string Text {
      get { return base.Text; }
      set {
        base.Text = value;
        Invalidate();
      }
    }

    [Editor("System.Windows.Forms.Design.StringArrayEditor", "System.Windows.Forms.Design.StringArrayEditor")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden )]
    public string[] Lines {
      get { 
        // Splits only on the two-character sequence "\n\r" in that order, the same separator the
        // setter writes.
        return Text.Split(new string[] { "\n\r" }, StringSplitOptions.None); 
      }
      set {
        string s = "";
        // A null or empty array gives empty Text; otherwise the elements are joined with "\n\r",
        // so {"a", "b"} becomes "a\n\rb".
        if (value != null && value.Length >= 1) {
          s = value[0];
          for (int i = 1; i < value.Length; i++) {
            s = String.Format("{0}\n\r{1}", s, value[i]);
          }
        }
        this.Text = s;
      }
    }

    public ContentAlignment TextAlign {
      get { return textAlign; }
      set {
        textAlign = value;
        Invalidate();
      }
    }

    public override Font Font {
      get {
        return base.Font;
      }
      set {
        base.Font = value;
        updateUnderlinedFont();
      }
    }

    public Color ColorHilighted {
      get { return colorHilighted; }
      set {
        colorHilighted = value;
        Invalidate();
      }
    }
    
    public Color ColorClicked {
      get { return colorClicked; }
      set {
        colorClicked = value;
        Invalidate();
      }
    }
    
    public Color ColorDisabled {
      get { return colorDisabled; }
      set {
        colorDisabled = value;
        Invalidate();
      }
    }            
    
    /// <summary>
    /// Adds Underline to the style Font already has, so a bold font becomes bold and underlined.
    /// </summary>
    private void updateUnderlinedFont() {
      underlinedFont = new Font(Font, Font.Style | FontStyle.Underline);                  
    }
    
    public bool WordWrap {
      get {
        return wordWrap;
      }
      set {
        wordWrap = value;
        Invalidate();
      }
    }
    
    #endregion

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      
      // Covers a control whose Font was never set, since the Font setter is the only other place
      // the underlined font is built.
      if (underlinedFont == null) {
        updateUnderlinedFont();
      }
      
      Brush brush = BrushCache.GetBrushForColor(
        Enabled ?          
          (mouseDown ?
            colorClicked :
            (mouseOver ?
              colorHilighted :
              this.ForeColor)):
          colorDisabled
      );
      Font font = mouseOver ? underlinedFont : this.Font;
      StringAlignment anchorX = ControlUtils.ContentAlignmentToHorizontalAlignment(textAlign);
      StringAlignment anchorY = ControlUtils.ContentAlignmentToVerticalAlignment(textAlign);
      StringFormat format = new StringFormat();
      format.Alignment = anchorX;
      format.LineAlignment = anchorY;
      format.Trimming = StringTrimming.None;
      // MeasureTrailingSpaces counts trailing spaces when right- or centre-aligned text is placed.
      // NoWrap is added unless WordWrap is set, so long text runs past the edge instead of
      // breaking onto a new line.
      format.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
      if (!wordWrap) {
        format.FormatFlags |= StringFormatFlags.NoWrap;
      }

      e.Graphics.DrawString(
        this.Text,
        font,
        brush, 
        new RectangleF(0,0,this.Width, this.Height),
        format
      );
    }
  }
}
