using System.Drawing;
using System.Windows.Forms;

public partial class SpeedChart : System.Windows.Forms.UserControl
{
	/// <summary> 
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.Container components = null;

	private long baseDuration = 0;
	private long comparisonDuration = 0;

	public SpeedChart()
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
		// SpeedAnalysis
		// 
		this.BackColor = System.Drawing.Color.White;
		this.Name = "SpeedAnalysis";
		this.Size = new System.Drawing.Size(310, 350);
		this.Paint += new System.Windows.Forms.PaintEventHandler(this.SpeedAnalysis_Paint);

	}
	#endregion

	/// <summary>
	/// Setting this property repaints the control at once.
	/// </summary>
	public long BeforeSpeed
	{
		get
		{
			return baseDuration;
		}
		set
		{
			baseDuration = value;
			Refresh();
		}
	}

	public long AfterSpeed
	{
		get
		{
			return comparisonDuration;
		}
		set
		{
			comparisonDuration = value;
			Refresh();
		}
	}
}
