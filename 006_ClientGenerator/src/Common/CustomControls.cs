/*
 * Provides three owner-drawn WinForms controls. Two are layout panels that clip themselves to a
 * rounded region and paint their own background image, soft shadow, fill and border. The third is
 * a button that paints a themed gradient or hover fill inside a rounded, elliptical or partly
 * square outline. Each control turns on user painting with double buffering, and the panels also
 * drop WM_ERASEBKGND so that OnPaint does the drawing. Radii, border widths and the 2-pixel shadow
 * offset pass through HighDpiHelper.Convert before use. Property setters store a value and call
 * Invalidate, so each paint reads the current fields.
 */
using Common.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Common
{
	/// <summary>
	/// A TableLayoutPanel whose Region is cut to a rounded rectangle, so painting and child
	/// controls outside the curved corners are clipped. UpdateRegion rebuilds that region whenever
	/// BorderRadius or the size changes.
	/// </summary>
	public class RoundPanel : TableLayoutPanel
	{
		/// <summary>
		/// Radius in unscaled pixels, which GetRoundedPath scales before use. The property raises
		/// negative values to 0, and 0 gives square corners.
		/// </summary>
		int borderRadius = 10;
		int borderSize = 1;

		public int BorderRadius
		{
			get { return borderRadius; }
			set
			{
				// The region depends on the radius, so it is rebuilt here as well as repainted.
				// BorderSize only affects the pen, so its setter just invalidates.
				borderRadius = Math.Max(0, value);
				Invalidate();
				UpdateRegion();
			}
		}

		public int BorderSize
		{
			get { return borderSize; }
			set
			{
				borderSize = Math.Max(0, value);
				Invalidate();
			}
		}

		public RoundPanel()
		{
			// Double-buffering to avoid flicker during redraw
			DoubleBuffered = true;
			// UserPaint with AllPaintingInWmPaint routes all drawing through OnPaint, which paints
			// the shadow, fill and border itself.
			SetStyle(
				ControlStyles.UserPaint |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer,
				true);
			UpdateStyles();

			// With a transparent BackColor, OnPaint skips the shadow and fill and strokes only the
			// border.
			BackColor = Color.Transparent;
		}
		/// <summary>
		/// Builds a clockwise path of four quarter arcs, each in a box of twice the radius scaled to
		/// the screen. For radius 10 on a 100x40 rect at 96 dpi, the boxes sit at (0,0), (80,0),
		/// (80,20) and (0,20).
		/// </summary>
		private GraphicsPath GetRoundedPath(Rectangle rect, int radius)
		{
			int diameter = HighDpiHelper.Convert(radius) * 2;
			var path = new GraphicsPath();

			if (radius > 0)
			{
				path.StartFigure();
				path.AddArc(rect.Left, rect.Top, diameter, diameter, 180, 90);
				path.AddArc(rect.Right - diameter, rect.Top, diameter, diameter, 270, 90);
				path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0, 90);
				path.AddArc(rect.Left, rect.Bottom - diameter, diameter, diameter, 90, 90);
				path.CloseFigure();
			}
			else
			{
				path.AddRectangle(rect);
			}

			return path;
		}

		private void UpdateRegion()
		{
			// With a background image, the region is trimmed by the scaled 2 pixels on the right
			// and bottom; otherwise it spans the whole control. For a 100x40 panel where
			// Convert(2) is 2, the image case gives a 98x38 region.
			int CheckboxCorrector = 0;
			if(BackgroundImage != null)
			{
				CheckboxCorrector = HighDpiHelper.Convert(2);
			}
			using (var path = GetRoundedPath(new Rectangle(0, 0, Width - CheckboxCorrector, Height - CheckboxCorrector), borderRadius))
			{
				// Setting Region clips both this control's painting and its children to the
				// rounded shape.
				this.Region = new Region(path);
			}
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint(pevent);
			pevent.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			if (this.BackgroundImage != null)
			{
				// OnPaintBackground clears instead of drawing the image, so the image is drawn
				// here. The layout chooses stretch, zoom, center or tile, and any other layout
				// draws the image at native size from the top-left corner.
				switch (this.BackgroundImageLayout)
				{
					case ImageLayout.Stretch:
						pevent.Graphics.DrawImage(this.BackgroundImage, this.ClientRectangle);
						break;

					case ImageLayout.Zoom:
						DrawZoomedImage(pevent.Graphics, this.BackgroundImage, this.ClientRectangle);
						break;

					case ImageLayout.Center:
						DrawCenteredImage(pevent.Graphics, this.BackgroundImage, this.ClientRectangle);
						break;

					case ImageLayout.Tile:
						using (TextureBrush tb = new TextureBrush(this.BackgroundImage))
						{
							pevent.Graphics.FillRectangle(tb, this.ClientRectangle);
						}
						break;
					default:
						pevent.Graphics.DrawImage(this.BackgroundImage, 0, 0);
						break;
				}
			}

			// Offset for the shadow and the fill: the scaled 2 pixels with an opaque BackColor,
			// otherwise 1. The fill path spans (0,0) to (Width - c, Height - c). The shadow path
			// is the same shape shifted c right and down, so the part of the shadow left uncovered
			// is a band along the right and bottom edges.
			int CheckboxCorrector = this.BackColor != Color.Transparent ? HighDpiHelper.Convert(2): 1;

			using (var path = GetRoundedPath(new Rectangle(0, 0, Width - CheckboxCorrector, Height - CheckboxCorrector), borderRadius))
			{
				using (var path2 = GetRoundedPath(new Rectangle(CheckboxCorrector , CheckboxCorrector, Width, Height), borderRadius))
				{
					// Inset alignment keeps the scaled stroke inside the path, so the border lies
					// within the outline rather than straddling it.
					using (var p = new Pen(ForeColor, HighDpiHelper.Convert(borderSize)) { Alignment = PenAlignment.Inset })
					using (var b = new SolidBrush(BackColor))
					using (var b2 = new SolidBrush(Color.FromArgb(15, 0, 0, 0)))
					{
						// Cast a shadow of the shape by filling in the shape slightly larger than the shape's original extents and making the color almost transparent
						if (this.BackColor != Color.Transparent)
						{
							pevent.Graphics.FillPath(b2, path2);
						}
						if (this.BackColor != Color.Transparent)
						{
							// Painted after the shadow so it covers the overlapping part and
							// leaves only the offset band visible.
							pevent.Graphics.FillPath(b, path);
						}
						// The border is always stroked in ForeColor, even when BackColor is
						// transparent and nothing is filled.
						pevent.Graphics.DrawPath(p, path);
					}
				}
			}
			pevent.Dispose();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// The old region no longer matches the new width and height, so it is rebuilt.
			UpdateRegion();
		}

		private void DrawCenteredImage(Graphics g, Image img, Rectangle bounds)
		{
			// Integer halves of the spare space. If the image is larger than the bounds, x or y
			// goes negative and the image overflows on both sides. For a 100x40 area and a 60x20
			// image, it is drawn at (20,10).
			int x = (bounds.Width - img.Width) / 2;
			int y = (bounds.Height - img.Height) / 2;
			g.DrawImage(img, x, y, img.Width, img.Height);
		}

		private void DrawZoomedImage(Graphics g, Image img, Rectangle bounds)
		{
			// Scales by the smaller ratio so the whole image fits and keeps its aspect ratio. For
			// a 200x100 area and a 100x100 image, ratioX is 2 and ratioY is 1, so the image is
			// drawn 100x100 at (50,0).
			float ratioX = (float)bounds.Width / img.Width;
			float ratioY = (float)bounds.Height / img.Height;
			float ratio = Math.Min(ratioX, ratioY);

			int width = (int)(img.Width * ratio);
			int height = (int)(img.Height * ratio);

			int x = (bounds.Width - width) / 2;
			int y = (bounds.Height - height) / 2;

			g.DrawImage(img, x, y, width, height);
		}
		protected override void WndProc(ref Message m)
		{
			const int WM_ERASEBKGND = 0x14; // Windows message to erase the background

			// Ignore WM_ERASEBKGND, otherwise the background will flicker
			if (m.Msg == WM_ERASEBKGND)
			{
				return;
			}
			base.WndProc(ref m);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Without an image, the base background painting runs. With one, the surface is
			// cleared to BackColor and OnPaint then draws the image on top.
			if (this.BackgroundImage == null)
			{
				base.OnPaintBackground(e);
			}
			else
			{
				e.Graphics.Clear(this.BackColor);
			}
		}
	}
	/// <summary>
	/// The same rounded-region panel as RoundPanel, built on FlowLayoutPanel. Its members mirror
	/// RoundPanel's, except that OnPaint always uses the scaled 2-pixel offset, whatever the
	/// BackColor.
	/// </summary>
	public class FlowRoundPanel : FlowLayoutPanel
	{
		int borderRadius = 10;
		int borderSize = 1;

		public int BorderRadius
		{
			get { return borderRadius; }
			set
			{
				borderRadius = Math.Max(0, value);
				Invalidate();
				UpdateRegion();
			}
		}

		public int BorderSize
		{
			get { return borderSize; }
			set
			{
				borderSize = Math.Max(0, value);
				Invalidate();
			}
		}

		public FlowRoundPanel()
		{
			// Double-buffering to avoid flicker during redraw
			DoubleBuffered = true;
			SetStyle(
				ControlStyles.UserPaint |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer,
				true);
			UpdateStyles();

			BackColor = Color.Transparent;
		}
		/// <summary>
		/// Builds the same clockwise path of four quarter arcs as in RoundPanel, with each arc box
		/// twice the scaled radius.
		/// </summary>
		private GraphicsPath GetRoundedPath(Rectangle rect, int radius)
		{
			int diameter = HighDpiHelper.Convert(radius) * 2;
			var path = new GraphicsPath();

			if (radius > 0)
			{
				path.StartFigure();
				path.AddArc(rect.Left, rect.Top, diameter, diameter, 180, 90);
				path.AddArc(rect.Right - diameter, rect.Top, diameter, diameter, 270, 90);
				path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0, 90);
				path.AddArc(rect.Left, rect.Bottom - diameter, diameter, diameter, 90, 90);
				path.CloseFigure();
			}
			else
			{
				path.AddRectangle(rect);
			}

			return path;
		}

		private void UpdateRegion()
		{

			// Trims the region by the scaled 2 pixels only when a background image is set, as
			// RoundPanel does.
			int CheckboxCorrector = 0;
			if (BackgroundImage != null)
			{
				CheckboxCorrector = HighDpiHelper.Convert(2);
			}
			using (var path = GetRoundedPath(new Rectangle(0, 0, Width - CheckboxCorrector, Height - CheckboxCorrector), borderRadius))
			{
				this.Region = new Region(path);
			}
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint(pevent);
			pevent.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			if (this.BackgroundImage != null)
			{
				// The image is drawn here because OnPaintBackground only clears to BackColor when
				// an image is set.
				switch (this.BackgroundImageLayout)
				{
					case ImageLayout.Stretch:
						pevent.Graphics.DrawImage(this.BackgroundImage, this.ClientRectangle);
						break;

					case ImageLayout.Zoom:
						DrawZoomedImage(pevent.Graphics, this.BackgroundImage, this.ClientRectangle);
						break;

					case ImageLayout.Center:
						DrawCenteredImage(pevent.Graphics, this.BackgroundImage, this.ClientRectangle);
						break;

					case ImageLayout.Tile:
						using (TextureBrush tb = new TextureBrush(this.BackgroundImage))
						{
							pevent.Graphics.FillRectangle(tb, this.ClientRectangle);
						}
						break;
					default:
						pevent.Graphics.DrawImage(this.BackgroundImage, 0, 0);
						break;
				}
			}

			// Unlike RoundPanel, the offset stays at the scaled 2 pixels even for a transparent
			// BackColor. In that case only the border is drawn, ending the offset short of the
			// right and bottom edges.
			int CheckboxCorrector = HighDpiHelper.Convert(2);
			 

			using (var path = GetRoundedPath(new Rectangle(0, 0, Width - CheckboxCorrector, Height - CheckboxCorrector), borderRadius))
			{
				using (var path2 = GetRoundedPath(new Rectangle(CheckboxCorrector, CheckboxCorrector, Width, Height), borderRadius))
				{
					using (var p = new Pen(ForeColor, HighDpiHelper.Convert(borderSize)) { Alignment = PenAlignment.Inset })
					using (var b = new SolidBrush(BackColor))
					using (var b2 = new SolidBrush(Color.FromArgb(15, 0, 0, 0)))
					{
						// Cast a shadow of the shape by filling in the shape slightly larger than the shape's original extents and making the color almost transparent
						if (this.BackColor != Color.Transparent)
						{
							pevent.Graphics.FillPath(b2, path2);
						}
						if (this.BackColor != Color.Transparent)
						{
							pevent.Graphics.FillPath(b, path);
						}
						pevent.Graphics.DrawPath(p, path);
					}
				}
			}
			pevent.Dispose();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			UpdateRegion();
		}

		private void DrawCenteredImage(Graphics g, Image img, Rectangle bounds)
		{
			int x = (bounds.Width - img.Width) / 2;
			int y = (bounds.Height - img.Height) / 2;
			g.DrawImage(img, x, y, img.Width, img.Height);
		}

		private void DrawZoomedImage(Graphics g, Image img, Rectangle bounds)
		{
			float ratioX = (float)bounds.Width / img.Width;
			float ratioY = (float)bounds.Height / img.Height;
			float ratio = Math.Min(ratioX, ratioY);

			int width = (int)(img.Width * ratio);
			int height = (int)(img.Height * ratio);

			int x = (bounds.Width - width) / 2;
			int y = (bounds.Height - height) / 2;

			g.DrawImage(img, x, y, width, height);
		}
		protected override void WndProc(ref Message m)
		{
			const int WM_ERASEBKGND = 0x14; // Windows message to erase the background

			// Ignore WM_ERASEBKGND, otherwise the background will flicker
			if (m.Msg == WM_ERASEBKGND)
			{
				return;
			}
			base.WndProc(ref m);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (this.BackgroundImage == null)
			{
				base.OnPaintBackground(e);
			}
			else
			{
				e.Graphics.Clear(this.BackColor);
			}
		}
	}
	/// <summary>
	/// A flat Button drawn entirely in OnPaint. It shows a themed vertical gradient when idle, a
	/// solid hover color while the mouse is inside and the cursor is not the default arrow, or gray
	/// when disabled. The shape is rounded, elliptical or partly square, and DrawImageAndText then
	/// centers the text and image on it.
	/// </summary>
	public class RoundButton : Button
	{
		/// <summary>
		/// Chooses which corners GetFigurePath draws square instead of arced; None rounds all four.
		/// </summary>
		public enum SquareSideOption { None, Left, Right, Bottom }
		public enum ThemeType { MelvoVoOrange, MelvoVoBlue, Silver }

		/// <summary>
		/// Each theme holds a hover color and five gradient colors. Every array must keep five
		/// entries to match the five positions OnPaint assigns to the ColorBlend.
		/// </summary>
		private static readonly Dictionary<RoundButton.ThemeType, ThemeDefinition> ThemesDefinitions = new Dictionary<ThemeType, ThemeDefinition>()
		{
			{
				RoundButton.ThemeType.MelvoVoOrange,
				new ThemeDefinition(Color.FromArgb(252, 129, 58), new Color[] { Color.FromArgb(255, 164, 48), Color.FromArgb(255, 175, 72), Color.FromArgb(255, 150, 90), Color.FromArgb(254, 129, 58), Color.FromArgb(255, 144, 77) })
			},
			{
				RoundButton.ThemeType.MelvoVoBlue,
				new ThemeDefinition(Color.FromArgb(36, 50, 69), new Color[] { Color.FromArgb(63, 87, 120),  Color.FromArgb(56, 78, 107), Color.FromArgb(53, 73, 101), Color.FromArgb(49, 68, 95), Color.FromArgb(36, 50, 69) })
			},
			{
				RoundButton.ThemeType.Silver,
				new ThemeDefinition(Color.Silver, new Color[] { Color.FromArgb(132, 132, 132), Color.FromArgb(150, 150, 150), Color.FromArgb(164, 164, 164), Color.FromArgb(138, 138, 138), Color.FromArgb(153, 153, 153) })
			},
		};

		struct ThemeDefinition
		{
			public Color HoverColor;
			public Color[] gradient;

			public ThemeDefinition(Color HoverColor, Color[] gradient)
			{
				this.HoverColor = HoverColor;
				this.gradient = gradient;
			}
		}

		/// <summary>
		/// Falls back to the orange theme for any Theme value that has no entry, such as an integer
		/// cast to ThemeType outside the three members.
		/// </summary>
		private ThemeDefinition GetCurrentTheme()
		{
			if (ThemesDefinitions.ContainsKey(Theme))
				return ThemesDefinitions[Theme];

			return ThemesDefinitions[RoundButton.ThemeType.MelvoVoOrange];
		}
		#region " Attributes "

		/// <summary>
		/// Unscaled width of the white inner border. Focus changes overwrite it with 1 or 0, so the
		/// border shows only while the button has focus.
		/// </summary>
		private int borderSize;
		private int borderRadius = 10;
		/// <summary>
		/// When true, the button is drawn as an ellipse, and BorderRadius and SquareSide do not
		/// affect the shape.
		/// </summary>
		private bool isCompletelyRound;
		private SquareSideOption squareSide;
		private ThemeType Theme_;
		#endregion

		#region " Properties "

		[Category("Appearance")]
		public int BorderSize
		{
			get { return borderSize; }
			set
			{
				borderSize = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		public int BorderRadius
		{
			get { return borderRadius; }
			set
			{
				borderRadius = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		public bool IsCompletelyRound
		{
			get { return isCompletelyRound; }
			set
			{
				isCompletelyRound = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		public SquareSideOption SquareSide
		{
			get { return squareSide; }
			set
			{
				squareSide = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public ThemeType Theme
		{
			get { return Theme_; }
			set
			{
				Theme_ = value;
				Invalidate();
			}
		}
		#endregion

		public RoundButton()
		{
			// Defaults
			FlatStyle = FlatStyle.Flat;
			// A flat style with no flat border leaves the whole look to OnPaint.
			FlatAppearance.BorderSize = 0;
			ForeColor = Color.White;
			Cursor = Cursors.Hand;
			DoubleBuffered = true;


			SetStyle(
			ControlStyles.UserPaint |
			ControlStyles.AllPaintingInWmPaint |
			ControlStyles.OptimizedDoubleBuffer,
			true);
			UpdateStyles();
		}

		#region " Private Functions "

		/// <summary>
		/// Unlike the panels, radius here is the size of each arc's bounding box, so it acts as a
		/// diameter. The right and bottom edges are rect.Width and rect.Height used as coordinates,
		/// so a rect starting at (2,2) with width 100 still ends at x=100. A radius of 0 or less
		/// gives that rectangle with square corners.
		/// </summary>
		private GraphicsPath GetFigurePath(RectangleF rect, float radius)
		{
			GraphicsPath path = new GraphicsPath();
			if (radius <= 0)
			{
				path.AddRectangle(RectangleF.FromLTRB(rect.X, rect.Y, rect.Width, rect.Height));
				return path;
			}
			path.StartFigure();
			// Left squares the top-left and bottom-left corners, Right squares top-right and
			// bottom-right, and Bottom squares bottom-right and bottom-left.
			if (SquareSide == SquareSideOption.Left)
			{
				path.AddLine(rect.X, rect.Y, rect.X + radius, rect.Y);
			}
			else
			{
				path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
			}

			if (SquareSide == SquareSideOption.Right)
			{
				path.AddLine(rect.Width - radius, rect.Y, rect.Width, rect.Y);
			}
			else
			{
				path.AddArc(rect.Width - radius, rect.Y, radius, radius, 270, 90);
			}

			// Both Right and Bottom square the bottom-right corner, so both skip its arc.
			if (SquareSide == SquareSideOption.Right || SquareSide == SquareSideOption.Bottom)
			{
				path.AddLine(rect.Width, rect.Height - radius, rect.Width, rect.Height);
			}
			else
			{
				path.AddArc(rect.Width - radius, rect.Height - radius, radius, radius, 0, 90);
			}

			if (SquareSide == SquareSideOption.Bottom)
			{
				path.AddLine(rect.Width, rect.Height, rect.X, rect.Height);
			}
			else if (SquareSide == SquareSideOption.Left)
			{
				path.AddLine(rect.X, rect.Height, rect.X, rect.Y);
			}
			else
			{
				path.AddArc(rect.X, rect.Height - radius, radius, radius, 90, 90);
			}

			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// Set by OnMouseEnter and cleared by OnMouseLeave; OnPaint reads it to choose the hover
		/// fill.
		/// </summary>
		bool MouseInside = false;
		#endregion

		#region " Overridden Methods "

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint(pevent);

			pevent.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			pevent.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			// The radius is scaled for the screen, and the scaled 2 pixels offset the faint shadow
			// from the face, as in the panels.
			int CorrectedBorderRadius = HighDpiHelper.Convert(borderRadius);
			Color BorderColor = Color.FromArgb(15, 0, 0, 0);
			int CorrectedSize = HighDpiHelper.Convert(2);

			var Theme = GetCurrentTheme();

			// Starts with the hover brush and replaces it when the mouse is outside or the cursor
			// is the default arrow, so setting Cursor to Default turns the hover look off. The
			// replaced brush is disposed first, and the final brush is disposed after painting.
			Brush ColorToUse = new SolidBrush(Theme.HoverColor);
			if (!MouseInside || Cursor == Cursors.Default)
			{ 
				ColorToUse.Dispose();
				if (Enabled)
				{ 
					ColorToUse = new LinearGradientBrush(this.ClientRectangle, Color.Transparent, Color.Transparent, LinearGradientMode.Vertical);
					// Five colors at 0, 6, 50, 81 and 100 percent of the client height. For a
					// 40-pixel-high button, the third color sits at y=20.
					ColorBlend colorBlend = new ColorBlend
					{
						Colors = Theme.gradient,
						Positions = new float[] { 0f, 0.06f, 0.5f, 0.81f, 1f },
					};
					((LinearGradientBrush)ColorToUse).InterpolationColors = colorBlend;
				}
				else
				{
					ColorToUse = new SolidBrush(Color.FromArgb(131, 131, 131));
				}
			}

			if (isCompletelyRound)
			{
				// One pixel smaller than the control, so the ellipse and its outline end on the
				// last drawable pixel.
				Rectangle rectEllipse = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
				pevent.Graphics.FillEllipse(ColorToUse, rectEllipse);
				if (borderSize >= 1)
				{
					// The ellipse outline uses a fixed gray and the unscaled border width.
					using (Pen penEllipse = new Pen(Color.FromArgb(141, 141, 141), borderSize))
					{
						pevent.Graphics.DrawEllipse(penEllipse, rectEllipse);
					}
				}
			}
			else
			{
				// Shadow path: it starts at the scaled offset, but GetFigurePath treats Width and
				// Height as the right and bottom coordinates, so it ends at the control edge. The
				// face path ends the offset short, which leaves a shadow band along the right and
				// bottom.
				Rectangle rectEllipse = new Rectangle(CorrectedSize, CorrectedSize, this.Width, this.Height);
				using (GraphicsPath pathSurface = GetFigurePath(rectEllipse, CorrectedBorderRadius))
				{
					using (SolidBrush surfaceBrush = new SolidBrush(BorderColor))
					{
						pevent.Graphics.FillPath(surfaceBrush, pathSurface);
					}
				}

				using (GraphicsPath pathBorder = GetFigurePath(new Rectangle(0, 0, this.Width - CorrectedSize, this.Height - CorrectedSize), CorrectedBorderRadius))
				{
					// The face is filled after the shadow so it covers all but that band.
					pevent.Graphics.FillPath(ColorToUse, pathBorder);

				}

				if (borderSize >= 1)
				{
					// Inner white border, inset 2 unscaled pixels from the face on every side,
					// with a radius one smaller so it follows the face's curve.
					using (GraphicsPath pathBorderSmooth = GetFigurePath(new Rectangle(2, 2, this.Width - CorrectedSize - 2, this.Height - CorrectedSize - 2), CorrectedBorderRadius - 1))
					{
						using (Pen penBorderSmooth = new Pen(Color.White, borderSize))
						{
							pevent.Graphics.DrawPath(penBorderSmooth, pathBorderSmooth);
						}
					}
				}
			}
			ColorToUse.Dispose();
			// Text and image are drawn after the shape so they sit on top of it.
			DrawImageAndText(pevent.Graphics);
			pevent.Dispose();
		}
		/// <summary>
		/// Measures the text once and centers text and image as a group. For ImageBeforeText and
		/// TextBeforeImage they sit side by side with a 5-pixel gap; otherwise the text is centered
		/// alone. For a 100-pixel-wide button with 40-pixel text and a 16-pixel image, the group is
		/// 61 wide and starts at x=19.5.
		/// </summary>
		internal void DrawImageAndText(Graphics g)
		{
			string Text = this.Text;
			Font font = this.Font;
			Rectangle rect = this.ClientRectangle;
			Color color = this.ForeColor;

			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			SizeF textSize = g.MeasureString(Text, font);
			if (Image != null && TextImageRelation == TextImageRelation.ImageBeforeText)
			{
				float textWidth = textSize.Width;
				float textX = rect.X + (rect.Width - (textWidth + Image.Width + 5)) / 2;
				float textY = (ClientRectangle.Height - textSize.Height) / 2f;
				// Integer division, so an odd height difference is rounded toward zero before the
				// result becomes a float.
				float imageY = (ClientRectangle.Height - Image.Height) / 2;
				g.DrawImage(Image, textX, imageY, Image.Width, Image.Height);
				using (SolidBrush textBrush = new SolidBrush(color))
				{
					g.DrawString(Text, font, textBrush, textX + Image.Width + 5, textY);
				}

			}
			else if (Image != null && TextImageRelation == TextImageRelation.TextBeforeImage)
			{
				float textWidth = textSize.Width;
				float textX = rect.X + (rect.Width - (textWidth + Image.Width + 5)) / 2;
				float textY = (ClientRectangle.Height - textSize.Height) / 2f;
				float imageY = (ClientRectangle.Height - Image.Height) / 2;
				using (SolidBrush textBrush = new SolidBrush(color))
				{
					g.DrawString(Text, font, textBrush, textX, textY);
				}
				g.DrawImage(Image, textX + textWidth + 5, imageY, Image.Width, Image.Height);
			}
			else
			{
				float textWidth = textSize.Width;
				float textX = rect.X + (rect.Width - textWidth) / 2;
				float textY = rect.Y + (rect.Height - textSize.Height) / 2;
				// Shifts the text one pixel right and down on elliptical buttons.
				if (IsCompletelyRound)
				{
					textX += 1;
					textY += 1;
				}
				using (SolidBrush textBrush = new SolidBrush(color))
				{
					g.DrawString(Text, font, textBrush, textX, textY);
				}
				if (Image != null)
				{
					// Centered on the whole client area, so the image is drawn over the centered
					// text.
					int imageX = (ClientRectangle.Width - Image.Width) / 2;
					float imageY = (ClientRectangle.Height - Image.Height) / 2;
					g.DrawImage(Image, imageX, imageY, Image.Width, Image.Height);
				}
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			// The flag is set before Invalidate so the repaint picks the hover fill.
			MouseInside = true;
			Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			MouseInside = false;
			Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			// Gaining focus sets the inner border width to 1, replacing any BorderSize set
			// earlier.
			borderSize = 1;
			Invalidate();
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			// Losing focus sets the width to 0, which OnPaint treats as no inner border.
			borderSize = 0;
			Invalidate();
			base.OnLostFocus(e);
		}
		#endregion
	}
}
