using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Bar chart of the two values the control holds: BeforeSpeed as a full-height bar, and
/// AfterSpeed as a bar scaled to it, with each value under its bar. Laid out, like SizeChart, on
/// the 310 by 350 design size.
/// </summary>
public partial class SpeedChart
{
	private void SpeedAnalysis_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
	{
		System.Drawing.Graphics g = e.Graphics;

		System.Drawing.SolidBrush beforeBrush = new SolidBrush(Color.Red);
		System.Drawing.SolidBrush afterBrush = new SolidBrush(Color.Green);
		System.Drawing.SolidBrush backgroundBrush = new SolidBrush(Color.White);
		System.Drawing.SolidBrush foreBrush = new SolidBrush(Color.Black);
		System.Drawing.SolidBrush scaleBehindBrush = new SolidBrush(Color.WhiteSmoke);
		System.Drawing.StringFormat centerOrderFormat = new StringFormat();
		centerOrderFormat.Alignment = StringAlignment.Center;
		System.Drawing.Font boldFont = new Font(Font, FontStyle.Bold);

		g.DrawString("Uncompressed", boldFont, foreBrush, new System.Drawing.Rectangle(20, 5, 120, 20), centerOrderFormat);
		g.DrawString("Compressed", boldFont, foreBrush, new System.Drawing.Rectangle(170, 5, 120, 20), centerOrderFormat);

		// Grey band below the bars that holds the values, split into two cells.
		g.FillRectangle(scaleBehindBrush, 0, 295, Width, Height-295);

		System.Drawing.Pen whitePen = new Pen(backgroundBrush,1);
		g.DrawLine(whitePen, 155, 295, 155, Height);

		System.Drawing.Pen scaleBehindPen = new Pen(scaleBehindBrush,1);
		g.DrawLine(scaleBehindPen, 155, 0, 155, 294);

		if(baseDuration > 0)
		{
			// The same 260 pixel column as SizeChart, down to the baseline at 285.
			int afterHeight = Convert.ToInt32((double)comparisonDuration/(double)baseDuration*260);

			g.FillRectangle(beforeBrush, 50, 25, 60, 260);
			g.FillRectangle(afterBrush, 200, 25+(260-afterHeight), 60, afterHeight);

			g.DrawString(baseDuration.ToString("N0"), Font, foreBrush, new System.Drawing.Rectangle(20, 299, 120, 15), centerOrderFormat);
			g.DrawString(comparisonDuration.ToString("N0"), Font, foreBrush, new System.Drawing.Rectangle(170, 299, 120, 15), centerOrderFormat);
		}
	}
}
