/*
 * Holds per-track popup hints behind a dictionary keyed by TrackReference and raises OnChanged,
 * with null event args, after every clear or set. SetPopupHint empties the dictionary before
 * storing, so at most one track ever has a hint.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;

namespace R3.Avalanche.Timeline
{
	public class PopupHintsModel
	{
		private Dictionary<TrackReference, TrackPopupHint> popupHintsPerTrack;

		public event EventHandler OnChanged;


		public PopupHintsModel()
		{
			popupHintsPerTrack = new Dictionary<TrackReference, TrackPopupHint>();
		}


		public void ClearPopupHints()
		{
			popupHintsPerTrack.Clear();
			fireChanged();
		}


		public void SetPopupHint(TrackReference track, TrackPopupHint popupHint)
		{
			// only allow a single hint, for simplicity
			popupHintsPerTrack.Clear();

			popupHintsPerTrack[track] = popupHint;  // hack: just allow a single controlled hint for now
			fireChanged();
		}


		/// <summary>
		/// Returns null when the track has no hint, so callers must check for it.
		/// </summary>
		public TrackPopupHint GetPopupHintFor(TrackReference track)
		{
			if (popupHintsPerTrack.ContainsKey(track)) {
				return popupHintsPerTrack[track];
			}

			return null;
		}



		private void fireChanged()
		{
			if (OnChanged != null) {
				OnChanged(this, null);
			}
		}
	}
}
