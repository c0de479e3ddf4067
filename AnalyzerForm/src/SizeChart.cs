/*
 * Draws a fixed-layout bar chart that compares a base size with three compressed sizes, plus a
 * saving and a speedup figure for each compressed size. Each of the four size properties stores
 * its value and calls Refresh, so the control repaints at once. The paint handler then reads all
 * four fields and scales every bar against the base size. Bars and figures appear only once the
 * normal size is positive, and every ratio divides by the base size, so that size should be set
 * before or together with the others.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class SizeChart : System.Windows.Forms.UserControl
{
	/// <summary> 
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.Container components = null;

	/// <summary>
	/// Sizes are only compared as ratios against totalFileSize, so any unit works as long as all
	/// four use the same one.
	/// </summary>
	private long totalFileSize = 0;
	private long lowCompressionSize = 0;
	private long normalCompressionSize = 0;
	private long highCompressionSize = 0;

	public SizeChart()
	{
		InitializeComponent();
	}

	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	#region Component Designer generated code
	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		// 
		// SizeAnalysis
		// 
		this.BackColor = System.Drawing.Color.White;
		this.Name = "SizeAnalysis";
		this.Size = new System.Drawing.Size(310, 350);
		this.Paint += new System.Windows.Forms.PaintEventHandler(this.SizeAnalysis_Paint);

	}
	#endregion

	/// <summary>
	/// Lays out four 75-pixel columns. Headers sit in 60-wide boxes at x 10, 85, 160 and 235,
	/// centred over 40-wide bars at x 20, 95, 170 and 245, and a shaded table starting at y 295
	/// holds three rows of figures.
	/// </summary>
	private void SizeAnalysis_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
	{
		System.Drawing.Graphics g = e.Graphics;

		System.Drawing.SolidBrush totalSizeBrush = new SolidBrush(Color.Red);
		System.Drawing.SolidBrush lowCompressionBrush = new SolidBrush(Color.Blue);
		System.Drawing.SolidBrush normalCompressionBrush = new SolidBrush(Color.Orange);
		System.Drawing.SolidBrush highCompressionBrush = new SolidBrush(Color.Green);
		System.Drawing.SolidBrush backgroundBrush = new SolidBrush(Color.White);
		System.Drawing.SolidBrush foreBrush = new SolidBrush(Color.Black);
		System.Drawing.SolidBrush scaleBehindBrush = new SolidBrush(Color.WhiteSmoke);
		System.Drawing.StringFormat centerOrderFormat = new StringFormat();
		centerOrderFormat.Alignment = StringAlignment.Center;
		System.Drawing.StringFormat rightOrderFormat = new StringFormat();
		rightOrderFormat.Alignment = StringAlignment.Far;
		rightOrderFormat.FormatFlags = StringFormatFlags.NoWrap;
		rightOrderFormat.Trimming = StringTrimming.None;
		System.Drawing.Font boldFont = new Font(Font, FontStyle.Bold);

		g.DrawString("None", boldFont, foreBrush, new System.Drawing.Rectangle(10, 5, 60, 20), centerOrderFormat);
		g.DrawString("Low", boldFont, foreBrush, new System.Drawing.Rectangle(85, 5, 60, 20), centerOrderFormat);
		g.DrawString("Normal", boldFont, foreBrush, new System.Drawing.Rectangle(160, 5, 60, 20), centerOrderFormat);
		g.DrawString("High", boldFont, foreBrush, new System.Drawing.Rectangle(235, 5, 60, 20), centerOrderFormat);

		// The shaded band lies under the bars. White lines at y 315 and 335 split it into the
		// size, saving and speedup rows, and white vertical lines at x 78, 153 and 228 separate
		// the columns.
		g.FillRectangle(scaleBehindBrush, 0, 295, Width, Height-295);

		System.Drawing.Pen whitePen = new Pen(backgroundBrush,1);
		g.DrawLine(whitePen, 0, 315, Width, 315);
		g.DrawLine(whitePen, 0, 335, Width, 335);

		g.DrawLine(whitePen, 78, 295, 78, Height);
		g.DrawLine(whitePen, 153, 295, 153, Height);
		g.DrawLine(whitePen, 228, 295, 228, Height);

		System.Drawing.Pen scaleBehindPen = new Pen(scaleBehindBrush,1);
		// The same column dividers continue above the band in the shade colour, so they stay faint
		// against the white background.
		g.DrawLine(scaleBehindPen, 78, 0, 78, 294);
		g.DrawLine(scaleBehindPen, 153, 0, 153, 294);
		g.DrawLine(scaleBehindPen, 228, 0, 228, 294);

		g.DrawString("Saving:", Font, foreBrush, new System.Drawing.Rectangle(20, 319, 40, 15), rightOrderFormat);
		g.DrawString("Speedup:", Font, foreBrush, new System.Drawing.Rectangle(20, 339, 40, 15), rightOrderFormat);

		// Until the normal size is above zero nothing is scaled, so only the headers, row labels
		// and grid are drawn.
		if(normalCompressionSize > 0)
		{
			// Each fraction is a compressed size over the base size; for example, base 1,000 and
			// low 400 give 0.4.
			double lowPercent = (double)lowCompressionSize/(double)totalFileSize;
			double normalPercent = (double)normalCompressionSize/(double)totalFileSize;
			double highPercent = (double)highCompressionSize/(double)totalFileSize;

			// A bar at the full base size is 260 pixels tall. For 0.4, the height is 0.4 × 260 =
			// 104, and the bar's top moves down by the remaining 156 pixels, so it ends on the
			// same baseline at y 285 as the red base bar.
			int lowHeight = Convert.ToInt32(lowPercent*260);
			int normalHeight = Convert.ToInt32(normalPercent*260);
			int highHeight = Convert.ToInt32(highPercent*260);

			g.FillRectangle(totalSizeBrush, 20, 25, 40, 260);
			g.FillRectangle(lowCompressionBrush, 95, 25+(260-lowHeight), 40, lowHeight);
			g.FillRectangle(normalCompressionBrush, 170, 25+(260-normalHeight), 40, normalHeight);
			g.FillRectangle(highCompressionBrush, 245, 25+(260-highHeight), 40, highHeight);

			g.DrawString(totalFileSize.ToString("N0"), Font, foreBrush, new System.Drawing.Rectangle(20, 299, 40, 15), rightOrderFormat);
			g.DrawString(lowCompressionSize.ToString("N0"), Font, foreBrush, new System.Drawing.Rectangle(95, 299, 40, 15), rightOrderFormat);
			g.DrawString(normalCompressionSize.ToString("N0"), Font, foreBrush, new System.Drawing.Rectangle(170, 299, 40, 15), rightOrderFormat);
			g.DrawString(highCompressionSize.ToString("N0"), Font, foreBrush, new System.Drawing.Rectangle(245, 299, 40, 15), rightOrderFormat);

			// Saving is the fraction removed: 1 − 0.4 is shown as 60.0%.
			g.DrawString((1-lowPercent).ToString("P1"), Font, foreBrush, new System.Drawing.Rectangle(95, 319, 40, 15), rightOrderFormat);
			g.DrawString((1-normalPercent).ToString("P1"), Font, foreBrush, new System.Drawing.Rectangle(170, 319, 40, 15), rightOrderFormat);
			g.DrawString((1-highPercent).ToString("P1"), Font, foreBrush, new System.Drawing.Rectangle(245, 319, 40, 15), rightOrderFormat);

			// Speedup is the bytes saved per byte kept: 0.6 / 0.4 is shown as 150.0%.
			g.DrawString(((1-lowPercent)/lowPercent).ToString("P1"), Font, foreBrush, new System.Drawing.Rectangle(95, 339, 40, 15), rightOrderFormat);
			g.DrawString(((1-normalPercent)/normalPercent).ToString("P1"), Font, foreBrush, new System.Drawing.Rectangle(170, 339, 40, 15), rightOrderFormat);
			g.DrawString(((1-highPercent)/highPercent).ToString("P1"), Font, foreBrush, new System.Drawing.Rectangle(245, 339, 40, 15), rightOrderFormat);
		}
	}

	/// <summary>
	/// Each setter repaints at once, so setting all four sizes one after another paints four times.
	/// </summary>
	public long BaseSize
	{
		get
		{
			return totalFileSize;
		}
		set
		{
			totalFileSize = value;
			Refresh();
		}
	}

	public long LowSize
	{
		get
		{
			return lowCompressionSize;
		}
		set
		{
			lowCompressionSize = value;
			Refresh();
		}
	}

	public long NormalSize
	{
		get
		{
			return normalCompressionSize;
		}
		set
		{
			normalCompressionSize = value;
			Refresh();
		}
	}

	public long HighSize
	{
		get
		{
			return highCompressionSize;
		}
		set
		{
			highCompressionSize = value;
			Refresh();
		}
	}
}
