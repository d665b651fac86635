using System;
using System.Drawing;
using System.Windows.Forms;
using R3.Avalanche.Types;

namespace R3.Avalanche.Apps
{
	/// <summary>
	/// The volume control that drops down from the simulated taskbar's volume icon: playback,
	/// phone and recording levels, each from 0 to 100 %, set through the player experience
	/// controller.
	/// </summary>
	public class VolumeControlForm : Form
	{
		private readonly TrackBar playbackVolume = createTrackBar();
		private readonly TrackBar phoneVolume = createTrackBar();
		private readonly TrackBar recordingSensitivity = createTrackBar();
		private IPlayerExperienceController playerExperienceController;

		public VolumeControlForm()
		{
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Text = "Volume";
			// DefaultOSHub shows it at 100x285: each level's caption above its slider.
			Size = new Size(100, 285);

			var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 6 };
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			addRow(layout, "Playback", playbackVolume, 0);
			addRow(layout, "Phone", phoneVolume, 1);
			addRow(layout, "Microphone", recordingSensitivity, 2);
			Controls.Add(layout);

			playbackVolume.ValueChanged += (sender, e) =>
			{
				if (playerExperienceController != null) playerExperienceController.MasterPlaybackVolume = playbackVolume.Value / 100f;
			};
			phoneVolume.ValueChanged += (sender, e) =>
			{
				if (playerExperienceController != null) playerExperienceController.SetPhonePlaybackVolume(phoneVolume.Value / 100f);
			};
			recordingSensitivity.ValueChanged += (sender, e) =>
			{
				if (playerExperienceController != null) playerExperienceController.RecordingSensitivity = recordingSensitivity.Value / 100f;
			};
		}

		/// <summary>
		/// The sliders show the controller's levels when it is set. The phone volume cannot be read
		/// back, so its slider starts at the playback level.
		/// </summary>
		public IPlayerExperienceController PlayerExperienceController
		{
			get { return playerExperienceController; }
			set
			{
				playerExperienceController = null;
				if (value != null)
				{
					playbackVolume.Value = toPercent(value.MasterPlaybackVolume);
					phoneVolume.Value = playbackVolume.Value;
					recordingSensitivity.Value = toPercent(value.RecordingSensitivity);
				}
				playerExperienceController = value;
			}
		}

		private static int toPercent(float level)
		{
			return Math.Max(0, Math.Min(100, (int)Math.Round(level * 100)));
		}

		private static TrackBar createTrackBar()
		{
			return new TrackBar { Minimum = 0, Maximum = 100, TickFrequency = 10, Dock = DockStyle.Fill };
		}

		private static void addRow(TableLayoutPanel layout, string caption, TrackBar trackBar, int row)
		{
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 33));
			layout.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2 * row);
			layout.Controls.Add(trackBar, 0, 2 * row + 1);
		}
	}
}
