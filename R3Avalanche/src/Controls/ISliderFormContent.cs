using System;
using System.Drawing;
using System.Linq;
using R3.Avalanche.Types;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// Values rise from Hidden to FullSize. Changing them changes any metric computed from them.
	/// </summary>
	public enum SliderProfile	// Values used as dock constraint metrics
	{
		Hidden = 0,
		Compact = 1,
		FullSize = 2,
		// The first profile, before the content has slid in from the edge.
		Starting = 3,
	}
	/// <summary>
	/// Explicit values run clockwise from Left to Bottom.
	/// </summary>
	public enum SliderEdge
	{
		Left = 0,
		Top = 1,
		Right = 2,
		Bottom = 3,
	}
	/// <summary>
	/// SliderMaximumSize caps the slider at any time, so the full and compact sizes are expected
	/// within it. CurrentSliderProfile is set-only, so the host pushes the profile in and the
	/// content cannot be asked for it back.
	/// </summary>
	public interface ISliderFormContent : IGuiControl
	{

		/// <summary>
		/// Called when the content of the form is ready to be seen ...the content should be ready to interact with now
		/// </summary>
		event EventHandler OnSliderRequirementsChanged;
		/// <summary>
		/// Called when the content of the form wants to shirk itself to its compact size
		/// </summary>
		event EventHandler OnSliderShrinkRequest;
		/// <summary>
		/// Called when the content of the form wants to expand itself to a size greater than its compact size
		/// </summary>
		event EventHandler OnSliderExpandRequest;

		/// <summary>
		/// The maximum size of the slider at any time
		/// </summary>
		Size SliderMaximumSize { get; }
		/// <summary>
		/// The size of the slider when it is considered to be showing in full size mode
		/// </summary>
		Size SliderFullSize { get; }
		/// <summary>
		/// The size of the slider when it is considered to be showing in compact mode
		/// </summary>
		Size SliderCompactSize { get; }
		/// <summary>
		/// The edge of the screen that this slider will be docked to
		/// </summary>
		SliderEdge SliderEdge { get; }
		/// <summary>
		/// The display index of the screen (used by multi-monitor systems that can report display numbers) that this slider will be using
		/// </summary>
		int SliderScreen { get; }
		/// <summary>
		/// The number of pixels from the edge of the screen that this slider will occupy
		/// </summary>
		int SliderEdgeOffsetPixels { get; }
		/// <summary>
		/// Whether a slider compacting operation is reasonable
		/// </summary>
		bool SliderAllowsCompacting { get; }
		/// <summary>
		/// The current profile that this Slider is being shown in
		/// </summary>
		SliderProfile CurrentSliderProfile { set; }

	}
}
