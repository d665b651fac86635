/*
 * Hides a form's redrawing behind a snapshot. Freeze copies the client area from the screen into a
 * bitmap, shows it in a PictureBox added to the form and brings that box to the front. Unfreeze
 * removes the box again. In a using block, the constructor can freeze and Dispose force-unfreezes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
namespace R3.Avalanche.Controls {
	
	
	public class FormFreezer : IDisposable { 

		Form form;
		PictureBox pictureBox;
		int FreezeCount;

		public FormFreezer(Form form, bool freezeIt) { 
			this.form = form;
			if (freezeIt)
				try {
					// Any error while freezing is swallowed here, and the form stays unfrozen.
					Freeze();
				} catch {
					;
				}
			// Otherwise pictureBox is null and does nothing.

		}

		public void Freeze() { 
			// Freeze increments the count only when it was 0, so FreezeCount never goes above 1.
			if (FreezeCount >= 1)
				return; // Already frozen

			bool succeeded = false;
			try {
				pictureBox = new PictureBox();
				pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
				System.Drawing.Graphics g = form.CreateGraphics();
				Rectangle rect = form.ClientRectangle;
				pictureBox.Image = new System.Drawing.Bitmap(rect.Width,rect.Height, g);
				g.Dispose();
				System.Drawing.Graphics imageGraphics = System.Drawing.Graphics.FromImage(pictureBox.Image);
				try {
					imageGraphics.CopyFromScreen(form.PointToScreen(new Point(rect.Left, rect.Top)), new Point(0, 0),
						new Size(rect.Width, rect.Height));
				} catch (System.ComponentModel.Win32Exception) {
					// Arbitrary control color
					imageGraphics.FillRectangle(Brushes.CornflowerBlue, 0, 0, rect.Width, rect.Height);
				}
				imageGraphics.Dispose();
				succeeded = true;
			} catch { 
				// On failure the PictureBox is dropped before it is added to the form, and the
				// count stays unchanged.
				succeeded = false;
				if (pictureBox != null)
					pictureBox = null;
			}
			if (succeeded) { 
				form.Controls.Add(pictureBox);
				pictureBox.BringToFront();
				FreezeCount++;
			}

		}

		public void Unfreeze(bool force) { 
			if (FreezeCount == 0)
				return;

			FreezeCount--;

			if(force)
				FreezeCount = 0;
		
			if (FreezeCount > 0)
				return;

			pictureBox.Controls.Remove(pictureBox);
			pictureBox.Dispose();
			pictureBox = null;
		}

		public bool IsFrozen {
			get { return FreezeCount > 0; }
		}

		void IDisposable.Dispose() {
			Unfreeze(true);
		}
		
	}

}
