/*
 * Cuts one source image into a three-by-three grid of pieces using four border widths, then draws
 * those pieces scaled into any target rectangle. rebuild_skin re-cuts and caches the pieces
 * whenever the image or a border changes, and PaintTo and PaintInverseTo read the cache. PaintTo
 * keeps border bands at their source thickness and stretches the edges and centre to fill.
 * PaintInverseTo keeps the centre at its source size and spreads the extra space over the borders.
 * The two GetCenterRegion methods report where each paint mode puts the centre piece, measured
 * from 0,0.
 */
namespace R3.Avalanche.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    [DesignerCategory("Code")]
    public class Skin : System.ComponentModel.Component {
        /// <summary>
        /// Source image. While it is null, nothing is cut and both paint methods draw nothing.
        /// </summary>
        private System.Drawing.Image mainImg;
        /// <summary>
        /// One of the nine cached pieces cut by rebuild_skin. Each piece is null when its region
        /// has zero or negative width or height, and the paint methods skip null pieces.
        /// </summary>
        private System.Drawing.Image topLeftImg;
        private System.Drawing.Image topImg;
        private System.Drawing.Image topRightImg;
        private System.Drawing.Image leftImg;
        private System.Drawing.Image centreImg;
        private System.Drawing.Image rightImg;
        private System.Drawing.Image bottomLeftImg;
        private System.Drawing.Image bottomImg;
        private System.Drawing.Image bottomRightImg;

        /// <summary>
        /// Border band width in source pixels. PaintTo also draws this band at exactly this
        /// thickness.
        /// </summary>
        private int leftBorder = 10;
        private int rightBorder = 10;
        private int topBorder = 10;
        private int bottomBorder = 10;

        /// <summary>
        /// All pieces stay null until MainImage is set.
        /// </summary>
        public Skin() {
        }

        /// <summary>
        /// Sets all four borders before cutting, so the single rebuild_skin call sees the final
        /// values. The property setters instead re-cut after each individual change.
        /// </summary>
        public Skin(System.Drawing.Image image, int leftBorder, int topBorder, int rightBorder, int bottomBorder) {
            this.mainImg = image;

            this.leftBorder = leftBorder;
            this.topBorder = topBorder;
            this.rightBorder = rightBorder;
            this.bottomBorder = bottomBorder;

            this.rebuild_skin();
        }

        [System.ComponentModel.DefaultValue("10")]
        public int TopBorder {
            set {
                this.topBorder = value;
                this.rebuild_skin();
            }
            get {
                return this.topBorder;
            }
        }

        [System.ComponentModel.DefaultValue("10")]
        public int BottomBorder {
            get {
                return this.bottomBorder;
            }
            set {
                this.bottomBorder = value;
                this.rebuild_skin();
            }
        }

        [System.ComponentModel.DefaultValue("10")]
        public int LeftBorder {
            get {
                return this.leftBorder;
            }
            set {
                this.leftBorder = value;
                this.rebuild_skin();
            }
        }

        [System.ComponentModel.DefaultValue("10")]
        public int RightBorder {
            get {
                return this.rightBorder;
            }
            set {
                this.rightBorder = value;
                this.rebuild_skin();
            }
        }

        /// <summary>
        /// Returns the source image size, or 24 by 24 when no image is set.
        /// </summary>
        public System.Drawing.Size Size { get { if (mainImg != null) return new Size(mainImg.Width,mainImg.Height); else return new Size(24,24);} }

        public System.Drawing.Image MainImage {
            get { return this.mainImg; }
            set {
                // Setting null leaves the previous pieces in their fields, because rebuild_skin
                // returns early. They are not drawn, since both paint methods check mainImg first.
                this.mainImg = value;
                this.rebuild_skin();
            }
        }

        public void PaintTo(Graphics g, int x, int y, int w, int h) {
            if (mainImg != null) {
                // These Graphics settings stay on g after the call returns. Nearest-neighbour
                // interpolation makes stretched pieces repeat whole source pixels rather than
                // blending them.
                g.PageUnit = GraphicsUnit.Pixel;
                g.CompositingMode = CompositingMode.SourceOver;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.InterpolationMode = InterpolationMode.NearestNeighbor;

                // Example: a 30 by 30 image with all borders 10, painted at w 100 and h 60, gives
                // cw 80 and ch 40. The top edge piece, 10 wide in the source, is stretched to 80,
                // and the right column starts at x + 90.
                int cw = w - leftBorder - rightBorder;
                int ch = h - topBorder - bottomBorder;

                if (topLeftImg != null) {
                    g.DrawImage(topLeftImg, x, y, leftBorder, topBorder);
                }

                if (topImg != null) {
                    g.DrawImage(topImg, x + leftBorder, y, cw, topBorder);
                }

                if (topRightImg != null) {
                    g.DrawImage(topRightImg, x + w - rightBorder, y, rightBorder, topBorder);
                }

                if (leftImg != null) {
                    g.DrawImage(leftImg, x, y + topBorder, leftBorder, ch);
                }

                if (centreImg != null) {
                    g.DrawImage(centreImg, x + leftBorder, y + topBorder, cw, ch);
                }

                if (rightImg != null) {
                    g.DrawImage(rightImg, x + w - rightBorder, y + topBorder, rightBorder, ch);
                }

                if (bottomLeftImg != null) {
                    g.DrawImage(bottomLeftImg, x, y + h - bottomBorder, leftBorder, bottomBorder);
                }

                if (bottomImg != null) {
                    g.DrawImage(bottomImg, x + leftBorder, y + h - bottomBorder, cw, bottomBorder);
                }

                if (bottomRightImg != null) {
                    g.DrawImage(bottomRightImg, x + w - rightBorder, y + h - bottomBorder, rightBorder, bottomBorder);
                }
            }
        }

        public void PaintInverseTo(Graphics g, int x, int y, int w, int h) {
            if (mainImg != null) {
                g.PageUnit = GraphicsUnit.Pixel;
                g.CompositingMode = CompositingMode.SourceOver;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.InterpolationMode = InterpolationMode.NearestNeighbor;

                // The centre size comes from the source image, not from w and h. The centre is
                // therefore drawn unscaled, and only the border bands grow or shrink.
                int cw = mainImg.Width - leftBorder - rightBorder;
                int ch = mainImg.Height - topBorder - bottomBorder;

                int diffw = w - cw;
                int diffh = h - ch;

                double totalx = (double)(leftBorder + rightBorder);
                double totaly = (double)(topBorder + bottomBorder);

                // Floor on the left and top share, with ceiling on the right and bottom share,
                // keeps each pair summing to the difference. Example: an image 30 wide with left 5
                // and right 10 gives cw 15. At w 100, diffw is 85, tlw = floor(28.33) = 28 and brw
                // = ceil(56.67) = 57, and 28 + 15 + 57 = 100.
                int tlw = (int)(Math.Floor((double)diffw * ((double)leftBorder / totalx)));
                int tlh = (int)(Math.Floor((double)diffh * ((double)topBorder / totaly)));

                int brw = (int)(Math.Ceiling((double)diffw * ((double)rightBorder / totalx)));
                int brh = (int)(Math.Ceiling((double)diffh * ((double)bottomBorder / totaly)));

                if (topLeftImg != null) {
                    g.DrawImage(topLeftImg, x, y, tlw, tlh);
                }

                if (topImg != null) {
                    // Top and bottom edges keep the source centre width cw and change only in
                    // height.
                    g.DrawImage(topImg, x + tlw, y, cw, tlh);
                }

                if (topRightImg != null) {
                    g.DrawImage(topRightImg, x + w - brw, y, brw, tlh);
                }

                if (leftImg != null) {
                    g.DrawImage(leftImg, x, y + tlh, tlw, ch);
                }

                if (centreImg != null) {
                    g.DrawImage(centreImg, x + tlw, y + tlh, cw, ch);
                }

                if (rightImg != null) {
                    g.DrawImage(rightImg, x + w - brw, y + tlh, brw, ch);
                }

                if (bottomLeftImg != null) {
                    g.DrawImage(bottomLeftImg, x, y + h - brh, tlw, brh);
                }

                if (bottomImg != null) {
                    g.DrawImage(bottomImg, x + tlw, y + h - brh, cw, brh);
                }

                if (bottomRightImg != null) {
                    g.DrawImage(bottomRightImg, x + w - brw, y + h - brh, brw, brh);
                }
            }
        }

        public System.Drawing.Rectangle GetCenterRegionForNormalStyle(int w, int h) {
            if (mainImg != null) {
                // Matches the centre placement of PaintTo, but relative to 0,0 rather than the x
                // and y passed to PaintTo, so callers add their own offset.
                int cw = w - leftBorder - rightBorder;
                int ch = h - topBorder - bottomBorder;

                return new System.Drawing.Rectangle(leftBorder, topBorder, cw, ch);
            }
            else return Rectangle.Empty;
        }

        public System.Drawing.Rectangle GetCenterRegionForInverseStyle(int w, int h) {
            if (mainImg != null) {
                // Repeats the tlw and tlh arithmetic of PaintInverseTo, so the rectangle lines up
                // with the centre piece it draws. Width and height are the unscaled source centre
                // size.
                int cw = mainImg.Width - leftBorder - rightBorder;
                int ch = mainImg.Height - topBorder - bottomBorder;

                int diffw = w - cw;
                int diffh = h - ch;

                double totalx = (double)(leftBorder + rightBorder);
                double totaly = (double)(topBorder + bottomBorder);

                int tlw = (int)(Math.Floor((double)diffw*((double)leftBorder/totalx)));
                int tlh = (int)(Math.Floor((double)diffh*((double)topBorder/totaly)));

                return new System.Drawing.Rectangle(tlw,tlh,cw,ch);
            }
            else return Rectangle.Empty;
        }

        public override string ToString() {
            return "LB="+this.leftBorder +" RB=" + this.rightBorder + " TB=" + this.topBorder+ " BB=" + this.bottomBorder;
        }

        /// <summary>
        /// Cuts using the current values of all four borders, so changing one border re-slices
        /// every piece.
        /// </summary>
        protected void rebuild_skin() {
            if (this.mainImg == null) return;

            // Example: a 30 by 30 image with left and right 10 and top and bottom 5 gives a centre
            // of 10 by 20. The right column starts at x 20 and the bottom row at y 25.
            int centrewidth = this.mainImg.Width - this.leftBorder - this.rightBorder;
            // Borders larger than the image make these values negative. The top, centre and bottom
            // pieces, or the left, centre and right pieces, then come back null from
            // createSegment.
            int centreheight = this.mainImg.Height - this.topBorder - this.bottomBorder;

            System.Drawing.Rectangle topLeftReg = new System.Drawing.Rectangle(0, 0, this.leftBorder, this.topBorder);
            System.Drawing.Rectangle topReg = new System.Drawing.Rectangle(this.leftBorder, 0, centrewidth, this.topBorder);
            System.Drawing.Rectangle topRightReg = new System.Drawing.Rectangle(this.leftBorder + centrewidth, 0, this.rightBorder, this.topBorder);
            System.Drawing.Rectangle leftReg = new System.Drawing.Rectangle(0, this.topBorder, this.leftBorder, centreheight);
            System.Drawing.Rectangle centreReg = new System.Drawing.Rectangle(this.leftBorder, this.topBorder, centrewidth, centreheight);
            System.Drawing.Rectangle rightReg = new System.Drawing.Rectangle(this.leftBorder + centrewidth, this.topBorder, this.rightBorder, centreheight);
            System.Drawing.Rectangle bottomLeftReg = new System.Drawing.Rectangle(0, this.topBorder + centreheight, this.leftBorder, this.bottomBorder);
            System.Drawing.Rectangle bottomReg = new System.Drawing.Rectangle(this.leftBorder, this.topBorder + centreheight, centrewidth, this.bottomBorder);
            System.Drawing.Rectangle bottomRightReg = new System.Drawing.Rectangle(this.leftBorder + centrewidth, this.topBorder + centreheight, this.rightBorder, this.bottomBorder);

            createSegment(this.mainImg, topLeftReg, out this.topLeftImg);
            createSegment(this.mainImg, topReg, out this.topImg);
            createSegment(this.mainImg, topRightReg, out this.topRightImg);
            createSegment(this.mainImg, leftReg, out this.leftImg);
            createSegment(this.mainImg, centreReg, out this.centreImg);
            createSegment(this.mainImg, rightReg, out this.rightImg);
            createSegment(this.mainImg, bottomLeftReg, out this.bottomLeftImg);
            createSegment(this.mainImg, bottomReg, out this.bottomImg);
            createSegment(this.mainImg, bottomRightReg, out this.bottomRightImg);
        }

        /// <summary>
        /// Copies the region of the source one-to-one into a new bitmap of the region's size.
        /// GraphicsUnit.Pixel makes the source rectangle count in image pixels. A region with zero
        /// or negative width or height yields null.
        /// </summary>
        private static void createSegment(System.Drawing.Image source, System.Drawing.Rectangle region, out System.Drawing.Image dest) {
            if (region.Width > 0 && region.Height > 0) {
                dest = new Bitmap(region.Width, region.Height);
                Graphics dg = System.Drawing.Graphics.FromImage(dest);
                dg.PixelOffsetMode = PixelOffsetMode.Half;
                Rectangle destRegion = new Rectangle(0, 0, region.Width, region.Height);
                dg.DrawImage(source, destRegion, region.X, region.Y, region.Width, region.Height, GraphicsUnit.Pixel);
            } else dest = null;
        }
    }
}
