/*
 * Edits a float through a text box and a small button panel that changes the value when dragged up
 * or down, or steps it when clicked in its upper or lower half. currentValue holds the working
 * value. enforceLimitsAndPrecision wraps or clamps it into Minimum to Maximum and rounds it to
 * DecimalPlaces, and updateTextBoxFromValue writes it back as text. Typing raises ValueChanged
 * whenever the text parses in range. Enter, leaving the box and releasing the button each raise
 * ValueAccepted only if the value differs from the one last assigned through Value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls {
  /// <summary>
  /// A control for editing simple floating point number values.
  /// </summary>
  public class NumberEditor : UserControl, ISupportInitialize {

    #region Events

    public event EventHandler ValueChanged;
    public event EventHandler ValueAccepted;

    #endregion

    public NumberEditor() {
      InitializeComponent();
    }

    #region Public Properties

    /// <summary>
    /// The number currently being edited by the control.
    /// </summary>
    public float Value {
      get { return currentValue; }
      set {
        currentValue = value;
        // This is the only place lastAcceptedValue is updated, so ValueAccepted compares every
        // later edit against the value assigned here.
        lastAcceptedValue = value;
        enforceLimitsAndPrecision();
        updateTextBoxFromValue();
      }
    }
    
    public void ClearValue() {
      textBox.Text = "";
    }

    /// <summary>
    /// The number of decimal places to accept and display as part of the value.
    /// </summary>
    [DefaultValue(0)]
    public int DecimalPlaces {
      get { return decimalPlaces; }
      set {
        decimalPlaces = value;
        enforceLimitsAndPrecision();
        updateTextBoxFromValue();
      }
    }
    
    [DefaultValue(5)]
    public int PixelsPerIncrement {
      get {
        return pixelsPerIncrement;
      }
      set {
        // Clamped to 1 through 100, so 0 becomes 1 and the drag formula never divides by zero.
        pixelsPerIncrement = Math.Min(Math.Max(1, value), 100);
      }
    }

    /// <summary>
    /// If cyclical is true, values exceeding minimum and maximum automatically cycle in their range
    /// (i.e. if Cyclical is true and you have minimum set to 5 and maximum set to 15, the value 5
    /// would be the same as the value 15, and 4.9999 the same as 15.9999, etc.).
    /// </summary>
    public bool Cyclical {
      get { return cyclical; }
      set { cyclical = value; }
    }    

    /// <summary>
    /// The minimum value allowed by the control. 
    /// </summary>
    public float Minimum {
      get { return minimum; }
      set {
        // Minimum must stay strictly below the current Maximum, so raising both, for example from
        // 0..100 to 200..300, needs Maximum set first.
        if (value < maximum) {
          minimum = value;
          enforceLimitsAndPrecision();
        } else {
          throw new ArgumentException("Minimum value must be less than the maximum value");
        }
      }
    }

    /// <summary>
    /// The maximum value allowed by the control.
    /// </summary>
    public float Maximum {
      get { return maximum; }
      set {
        if (value >= minimum) {
          maximum = value;          
          enforceLimitsAndPrecision();
        } else {
          throw new ArgumentException("Maximum value must be greater than the minimum value");
        }
      }
    }

    #endregion
    #region Private Methods    
    
    private void enforceLimitsAndPrecision() {
      // With Minimum 5, Maximum 15 and a value of 17, one subtraction of 10 gives 7. The maximum >
      // minimum test keeps the loops from running forever when both bounds are equal and each step
      // would be zero.
      if (cyclical && maximum > minimum) {
        while (currentValue > maximum) {
          currentValue -= (maximum - minimum);
        }
        while (currentValue < minimum) {
          currentValue += (maximum - minimum);
        }
      }
      currentValue = Math.Max(minimum, Math.Min(maximum, currentValue));
      // Math.Round rounds midpoints to even by default; with DecimalPlaces 1, 3.14 becomes 3.1.
      currentValue = (float)Math.Round(currentValue, decimalPlaces);
    }

    /// <summary>
    /// Based on the decimal places, builds a format string to show the value with properly
    /// clipped precision.
    /// </summary>
    private void updateTextBoxFromValue() {
      // With DecimalPlaces 2 the format is "{0:0.00}", so 3.5 shows as "3.50"; with 0 it is
      // "{0:0}".
      string toStringFormat = "{0:0";
      if (decimalPlaces > 0) {
        toStringFormat += ".";
      }
      for (int i = 0; i < decimalPlaces; i++) {
        toStringFormat += "0";
      }
      toStringFormat += "}";
      textBox.Text = string.Format(toStringFormat, currentValue);      
    }    
    
    #endregion
    #region UI Behavior (Embedder/Custom)
    private void InitializeComponent() {
      textBox = new System.Windows.Forms.TextBox();
      this.scrollButton = new System.Windows.Forms.Panel();
      this.SuspendLayout();
      // 
      // textBox
      // 
      textBox.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
      textBox.Location = new System.Drawing.Point(0, 0);
      textBox.Name = "textBox";
      textBox.Size = new System.Drawing.Size(87, 20);
      textBox.TabIndex = 1;
      textBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
      textBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
      textBox.Leave += new System.EventHandler(this.textBox_Leave);
      textBox.Resize += textBox_Resize;
      // 
      // scrollButton
      // 
      this.scrollButton.Anchor = ((AnchorStyles.Top | AnchorStyles.Right));
      this.scrollButton.BackgroundImage = ControlsResources.NumberEditorButtonUp;
      this.scrollButton.BackgroundImageLayout = ImageLayout.Stretch;
      this.scrollButton.Location = new System.Drawing.Point(86, 0);
      this.scrollButton.Name = "scrollButton";
      this.scrollButton.Size = new System.Drawing.Size(14, 20);
      this.scrollButton.TabIndex = 2;
      this.scrollButton.MouseMove += new System.Windows.Forms.MouseEventHandler(this.scrollButton_MouseMove);
      this.scrollButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.scrollButton_MouseDown);
      this.scrollButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.scrollButton_MouseUp);
      // 
      // NumberEditor
      // 
      this.BackColor = System.Drawing.Color.Transparent;
      this.Controls.Add(textBox);
      this.Controls.Add(this.scrollButton);
      this.MinimumSize = new System.Drawing.Size(30, 20);
      this.Name = "NumberEditor";
      this.Size = new System.Drawing.Size(101, 32);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// Text written by updateTextBoxFromValue also arrives here, so programmatic updates raise
    /// ValueChanged when the new text parses in range.
    /// </summary>
    private void textBox_TextChanged(object sender, System.EventArgs e) {
      float newValue;
      if (isTextBoxValueValid(out newValue)) {
        currentValue = newValue;
        if (this.ValueChanged != null) {
          ValueChanged(this, null);
        }
      }
    }

    private bool isTextBoxValueValid(out float result) {
      // float.TryParse uses the current culture, and the range check runs on the unrounded value
      // before rounding.
      bool success = float.TryParse(textBox.Text, out result) &&
        MathUtils.IsInRange(result, minimum, maximum);
      if (success) {
        result = (float)Math.Round(result, decimalPlaces);
      }
      return success;
    }

    private void textBox_KeyDown(Object sender, System.Windows.Forms.KeyEventArgs e) {
      if (e.KeyCode == Keys.Return) {
        float newValue;
        if (isTextBoxValueValid(out newValue)) {
          currentValue = newValue;
          fireValueAccepted();
          updateTextBoxFromValue();
        } else {
          Console.Beep();
        }
      }
    }

    private void fireValueAccepted() {
      if (lastAcceptedValue != currentValue && ValueAccepted != null) {
        ValueAccepted(this, null);
      }
    }

    private void textBox_Leave(object sender, System.EventArgs e) {
      float newValue;
      if (isTextBoxValueValid(out newValue)) {
        float clippedValue = MathUtils.ClipToRange(newValue, minimum, maximum);
        currentValue = clippedValue;
        fireValueAccepted();
      }
      // Runs even when the text was invalid, replacing it with the last valid value.
      updateTextBoxFromValue();
    }

    private void scrollButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
      if (!dragging) {
        // Capture keeps MouseMove and MouseUp coming to the button while the pointer is dragged
        // outside it.
        scrollButton.Capture = true;
        dragStartY = e.Y;
        dragging = true;
        valueBeforeDrag = currentValue;
        scrollButton.BackgroundImage = ControlsResources.NumberEditorButtonDown;
      }
    }

    private void scrollButton_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
      if (dragging) {
        float distanceDraggedInPixels = dragStartY - e.Y;
        if ((Control.ModifierKeys & Keys.Control) != 0) {
          distanceDraggedInPixels *= 10f;
        }
        // Dragging upward raises the value. With DecimalPlaces 2 and PixelsPerIncrement 5,
        // dragging up 10 pixels adds 10 × 0.01 / 5 = 0.02, or 0.2 with Ctrl held.
        currentValue = valueBeforeDrag + distanceDraggedInPixels * getSingleIncrement() / pixelsPerIncrement;
        // In cyclical mode, crossing a bound restarts the drag from this pointer position and this
        // unwrapped value, so further movement builds on the value reached here.
        if (cyclical && (currentValue > maximum || currentValue < minimum)) {
          dragStartY = e.Y;
          valueBeforeDrag = currentValue;
        }
        enforceLimitsAndPrecision();
        updateTextBoxFromValue();
      }
    }

    private float getSingleIncrement() {
      return (float)Math.Pow(10, -decimalPlaces);
    }

    private void scrollButton_MouseUp(object sender, MouseEventArgs e) {
      if (dragging) {
        // A release close to the press becomes a single step. ValueAccepted then fires if the drag
        // or step left the value different from the last assigned one.
        handleClickUpOrDown(e);
        dragging = false;
        scrollButton.BackgroundImage = ControlsResources.NumberEditorButtonUp;
        scrollButton.Capture = false;
        fireValueAccepted();
      }
    }

    int dragStartY;
    private void handleClickUpOrDown(MouseEventArgs e) {
      // A release within 2 px of the press counts as a click: a press above half of the button's
      // height steps up by one increment, below it steps down. With the default button height of 20,
      // presses above y = 10 step up.
      if (Math.Abs(dragStartY - e.Y) <= 2) {
        float direction = dragStartY < scrollButton.Height / 2 ? 1 : -1;
        currentValue = valueBeforeDrag + direction * getSingleIncrement();
        enforceLimitsAndPrecision();
        updateTextBoxFromValue();
      }
    }

    public void BeginInit() {
    }

    public void EndInit() {
    }
    
    private void textBox_Resize(object sender, EventArgs e) {
      // Keeps the button exactly as tall as the text box whenever the text box is resized.
      this.scrollButton.Height = textBox.Height;
    }    
    #endregion
    #region Private Fields

    TextBox textBox;
    int decimalPlaces = 0;
    float currentValue = 0;
    float lastAcceptedValue = 0;
    float maximum = 100;
    float minimum = 0;
    private int pixelsPerIncrement = 5;
    Panel scrollButton;
    bool cyclical, dragging;
    float valueBeforeDrag;

    #endregion
  }
}
