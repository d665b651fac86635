/*
 * Shapes typed text to a license key pattern in which each '#' is a slot for one of
 * ValidCharacters and each '-' is a separator. OnKeyPress uppercases characters when AutoUppercase
 * is set, rejects characters not allowed at the caret position, and inserts a separator itself
 * when a valid character is typed where the pattern expects '-'. Enter raises
 * SubmitLicenseKeyRequested once the text is as long as the pattern.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace R3.Avalanche.Controls
{
  public class LicenseKeyTextBox : KryptonTextBox
  {
    private string _licenseKeyPattern = "####-####-####-####-####-####";

    public string ValidCharacters { get; set; } = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

    public bool AutoUppercase { get; set; } = true;

    public string LicenseKeyPattern
    {
      get
      {
        return _licenseKeyPattern;
      }
      set
      {
        // A null pattern is accepted; OnKeyPress then returns before checking characters, so input
        // is unfiltered.
        if ( value == null || value.All(c => c == '-' || c == '#') )
        {
          _licenseKeyPattern = value;
        }
        else
        {
          throw new ArgumentException( $"LicenseKeyPattern property of this textbox should be null or contain only # and - characters. Actual: {value ?? "null"}" );
        }
      }
    }

    protected override void OnKeyPress( KeyPressEventArgs e )
    {
      base.OnKeyPress( e );

      if ( e.KeyChar == '\r' )
      {
        if ( _licenseKeyPattern == null || _licenseKeyPattern.Length == this.Text.Length )
        {
          e.Handled = true;
          this.SubmitLicenseKeyRequested?.Invoke( this, null );
          return;
        }
      }

      if ( char.IsControl( e.KeyChar ) ) return;

      if ( string.IsNullOrWhiteSpace( LicenseKeyPattern ) ) return;
      if ( string.IsNullOrWhiteSpace( ValidCharacters ) ) return;

      int selectionStart = base.SelectionStart;

      // With the default ValidCharacters, setting KeyChar to '\0' makes every later check fall
      // through to the rejecting branch. A full box therefore takes no more input unless selected
      // text is being replaced.
      if ( (this.Text.Length >= this._licenseKeyPattern.Length) && base.SelectionLength < 1 )
      {
        e.KeyChar = '\0';
        e.Handled = true;
      }

      char processedCharacter = AutoUppercase ? char.ToUpper( e.KeyChar ) : e.KeyChar;
      e.KeyChar = processedCharacter;
      bool currentlyAtSeparator = selectionStart < _licenseKeyPattern.Length && _licenseKeyPattern[ selectionStart ] == '-';

      if ( !currentlyAtSeparator && ValidCharacters.Contains( processedCharacter ) )
      {
        e.Handled = false;
      }
      else if ( currentlyAtSeparator && ValidCharacters.Contains( processedCharacter ) )
      {
        // With pattern "####-####" and the caret at 4, typing 'a' inserts "-" at 4, moves the
        // caret to 5, and lets 'A' land after the separator.
        this.Text = this.Text.Insert( selectionStart, "-" );
        this.SelectionStart = selectionStart + 1;
        e.Handled = false;
      }
      else if ( currentlyAtSeparator && processedCharacter == '-' )
      {
        e.Handled = false;
      }
      else
      {
        e.KeyChar = '\0';
        e.Handled = true;
      }
    }

    public event EventHandler SubmitLicenseKeyRequested;
  }
}
