/*
 * Paints a panel background from a Skin, chosen by id through SkinBank or assigned directly, and
 * reports the inner area left by the skin's borders. Each background paint draws the skin over the
 * client area in normal or inverse style and asks the skin for the matching centre rectangle. When
 * that rectangle differs from the stored one, it raises CenterRegionChanged. CenterRegion
 * therefore reflects the last skinned paint and stays Empty until one happens. Without a skin, the
 * base background is painted.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace R3.Avalanche.Controls
{
	[ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class SkinPanel : AwarePanel
	{
		private bool inverseStretchStyle;
		private Skin skin;
		private string skinID;

        public event EventHandler CenterRegionChanged;
        private System.Drawing.Rectangle centerRegion = System.Drawing.Rectangle.Empty;



        public SkinPanel()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);

            // If "DefaultPanel" is missing from resources, skin and skinID stay null and the base
            // background is drawn.
            SkinID = "DefaultPanel";
        }

        protected override void OnPaintBackground(PaintEventArgs pe)
        {
            if (skin != null)
            {
                Rectangle rectTmp;

                if (this.inverseStretchStyle)
                {
                    skin.PaintInverseTo( pe.Graphics, 0, 0, ClientSize.Width, ClientSize.Height );
                    rectTmp = this.skin.GetCenterRegionForInverseStyle( ClientSize.Width, ClientSize.Height );
                }
                else
                {
                    skin.PaintTo( pe.Graphics, 0, 0, ClientSize.Width, ClientSize.Height );
                    rectTmp = this.skin.GetCenterRegionForNormalStyle( ClientSize.Width, ClientSize.Height );
                }

                // Comparing with the last reported region means handlers run only on real changes,
                // such as after a resize triggers a repaint. The event is raised with null
                // arguments.
                if(rectTmp != this.centerRegion)
                {
                    this.centerRegion = rectTmp;
                    if(CenterRegionChanged != null) CenterRegionChanged(this, null);
                }
            }
            else
            {
                base.OnPaintBackground(pe);
            }
        }

        /// <summary>
        /// A designer change to the current skin triggers a repaint; its removal clears the
        /// reference so the base background is painted.
        /// </summary>
        protected override void OnComponentChanged(object sender, ComponentChangedEventArgs ce)
        {
            if (ce.Component == skin)
            {
                this.Invalidate();
            }

        }

        protected override void OnComponentRemoved(object sender, ComponentEventArgs ce)
        {
            if (ce.Component == skin)
            {
                skin = null;
                this.Invalidate();
            }
        }

        [Category("Appearance"), Description("The skin with which to decorate this panel")]
        public Skin Skin
        {
            get
            {
                return skin;
            }

            // Keeps SkinID consistent with a direct assignment: an empty id for a non-null skin,
            // and "None" for null, which the SkinID setter also treats as no skin.
            set
            {
                skin = value;
                if (skin != null)
                {
                    skinID = "";
                }
                else
                {
                    skinID = "None";
                }
                this.Invalidate();
            }

        }

        [DefaultValue(false), Description("If false, the centre is stretched and the borders stay the same. If true, the centre stays fixed and the borders grow")]
        public bool InverseStretchStyle
        {
            get
            {
                return this.inverseStretchStyle;
            }

            set
            {
                if (this.inverseStretchStyle != value)
                {
                    this.inverseStretchStyle = value;
                    this.Invalidate();
                }
            }

        }

        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public bool AutoSizeToSkinNow
        {
            get
            {
                return false;
            }

            // Acts as a one-shot command: the getter always returns false, and assigning any value
            // sizes the panel to the skin, or does nothing without one.
            set
            {
                if (this.skin != null)
                {
                    this.Size = this.skin.Size;
                }
            }

        }

        /// <summary>
        /// Updated only inside OnPaintBackground, so after a resize it holds the old value until
        /// the next paint.
        /// </summary>
        public Rectangle CenterRegion
        {
            get
            {
                return this.centerRegion;
            }

        }

        [DefaultValue("DefaultPanel")]
        public string SkinID
        {
            get
            {
                return skinID;
            }

            // Besides bank ids, "None" clears the skin. Any other id not found in SkinBank is
            // ignored and leaves both skinID and skin as they were.
            set
            {
                Skin new_skin = skin;

                if (value == "None")
                {
                    skinID = value;
                    skin = null;
                    this.Invalidate();
                }
                else if (SkinBank.RetrieveSkinByID(value, ref new_skin))
                {
                    skinID = value;
                    skin = new_skin;
                    this.Invalidate();
                }
            }
        }


    }
}
