using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using R3.Avalanche.Types;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// Two outcomes, success and failure, each in a silent and a non-silent form.
	/// </summary>
	public enum ProgressActionResultType
	{
		SilentSuccess,
		SilentFailure,
		Success,
		Failure
	}

	/// <summary>
	/// Receives the display so it can report progress, update the message and check IsCancelled. It
	/// returns its own outcome.
	/// </summary>
	public delegate ProgressActionResult ProgressAction(IProgressActionDisplay progressDisplay);

	#region Search Suggestion Types
	public interface ISearchSuggestionProvider
	{
		List<ISearchSuggestion> GetSuggestions(string searchCategory, string searchText);
	}
	public interface ISearchSuggestion
	{
		/// <summary>
		/// Displayed as the first line of the secondary search display control
		/// </summary>
		string SearchSuggestionTitle { get; }
		/// <summary>
		/// Displayed as the second line of the secondary search display control
		/// </summary>
		string SearchSuggestionSubtitle { get; }
		/// <summary>
		/// Displayed at the left of the secondary search display control at 32x32 pixels. Provide null to avoid being displayed
		/// </summary>
		Image SearchSuggestionIcon { get; }
	}
	#endregion

	#region Progress Action Handler Types
	/// <summary>
	/// Progress runs from 0 to 1. For example, 3 of 4 steps done is 0.75.
	/// </summary>
	public interface IProgressActionDisplay
	{
		/// <summary>
		/// Whether the progress action has been cancelled
		/// </summary>
		bool IsCancelled { get; }

		/// <summary>
		/// Updates the display to show progress ... progress should be between 0
		/// and 1.
		/// </summary>
		void SetProgress(float progress);

		/// <summary>
		/// Update the spinner message text
		/// </summary>
		void SetMessageText(string text);
	}
	#endregion

	#region Spinner Style Types
	public enum SpinnerStyle
	{
		SpinningCircle,
		CyclingArrows
	}
	#endregion

	#region InputQueryPreselectionBehaviour Type
	   public enum InputQueryPreselectionBehaviour { SelectAllExistingText, JumpToStartOfExistingText, JumpToEndOfExistingText }
	#endregion

	#region Shape Style Types
	public enum ShapeStyle
	{
		LeftLine,
		RightLine,
		VertLine,
		HorizLine,
		TopLine,
		BottomLine,
		Rectangle,
		Circle
	}
	#endregion

	#region Glyph Alignment Types
	public enum GlyphAlignment
	{
		FlushLeft, TextLeft, FlushRight, TextRight, Center
	}
	#endregion
}
