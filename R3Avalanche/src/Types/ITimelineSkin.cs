/*
 * Defines the visual resources a timeline control draws with: background skins for each row kind,
 * corner and separator skins, text brushes, foreground colours, track and marking icons, icon
 * lists and zoom slider pieces. Most resources can be both read and set, so an implementation can
 * be reskinned. The text brushes and the two maximum icon sizes are read-only, so callers cannot
 * replace them through this interface. Three methods let the skin choose a row's height, paint a
 * row's background and pick a row-header icon, so row layout and row painting both go through the
 * same skin object.
 */
using System.Drawing;
using R3.Avalanche.Controls;
using R3.Avalanche.Timeline;

namespace R3.Avalanche.Types
{
	public interface ITimelineSkin
	{
		Skin BackSkinGlobal
		{
			get;
			set;
		}

		Skin BackSkinEnvironment
		{
			get;
			set;
		}

		Skin BackSkinRole
		{
			get;
			set;
		}

		Skin BackSkinPerson
		{
			get;
			set;
		}

		Skin BackSkinGeneral
		{
			get;
			set;
		}

		Skin BackSkinSeparatorThin
		{
			get;
			set;
		}

		Skin BackSkinSeparatorThick
		{
			get;
			set;
		}

		Skin TopLeftCorner
		{
			get;
			set;
		}

		Skin TopRightCorner
		{
			get;
			set;
		}

		Skin BottomLeftCorner
		{
			get;
			set;
		}

		Skin BottomRightCorner
		{
			get;
			set;
		}

		Brush TextBrushGlobal
		{
			get;
		}

		Brush TextBrushEnvironment
		{
			get;
		}

		Brush TextBrushRole
		{
			get;
		}

		Brush TextBrushPerson
		{
			get;
		}

        Brush TextBrushPersonRole
        {
            get;
        }

		Brush TextBrushGeneral
		{
			get;
		}

        Brush TextBrushSeparator
        {
            get;
        }

		Image PlaceTakenIcon
		{
			get;
			set;
		}

		Image GlobalTrackIcon
		{
			get;
			set;
		}

		Image PersonTrackIcon
		{
			get;
			set;
		}

		Image ProjectorTrackIcon
		{
			get;
			set;
		}

        Image ComputerTrackIcon
        {
            get;
            set;
        }

        Image LocationTrackIcon
        {
            get;
            set;
        }

		Size ItemIconsMaximumSize
		{
			get;
		}

		Size MarkingIconsMaximumSize
		{
			get;
		}

		Skin ZoomSliderBackground
		{
            get;
            set;
		}

		Image ZoomSliderButtonUp
		{
            get;
            set;
		}

		Image ZoomSliderButtonOver
		{
            get;
            set;
		}

		Color ForeColorGlobal
		{
			get;
			set;
		}

		Color ForeColorEnvironment
		{
			get;
			set;
		}

		Color ForeColorRole
		{
			get;
			set;
		}

		Color ForeColorPerson
		{
			get;
			set;
		}

		ImagesList ItemIcons
		{
			get;
			set;
		}

		ImagesList SelectedItemIcons
		{
			get;
			set;
		}

		ImagesList GhostItemIcons
		{
			get;
			set;
		}

		ImagesList MarkingIcons
		{
			get;
			set;
		}

		ImagesList SelectedMarkingIcons
		{
			get;
			set;
		}

        ImagesList TreatmentOverlays
        {
            get;
            set;
        }

        /// <summary>
        /// Height is chosen from the editor mode, scenario type, track and row together, so callers
        /// cannot assume one fixed height per row.
        /// </summary>
        int GetTrackRowHeight(TimelineEditorMode mode, ScenarioType scenarioType, TrackModel track, TrackRowId rowId);
        void PaintRowBackground(Graphics g, TrackModel trackModel, TrackRowId rowId, TimelineEditorMode editorMode, Rectangle b);
        Image GetRowHeaderIcon(TrackRowId rowId);
	}
}
