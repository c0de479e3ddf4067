using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

public class AnalyzerTests
{
	/// <summary>
	/// A renamed private field makes GetField return null, and the test then fails.
	/// </summary>
	static T Field<T>(object form, string name)
	{
		return (T)typeof(AnalyzerForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
	}

	[Fact]
	public void AnalyzeRequestsTheAddressAndFillsTheResults()
	{
		using (var server = new TestServer())
		using (var form = new AnalyzerForm())
		{
			var address = Field<ComboBox>(form, "cboUrl");
			var analyze = Field<Button>(form, "cmdGo");
			// The button stays disabled for empty text and for a non-HTTP address.
			Assert.False(analyze.Enabled);
			address.Text = "ftp://127.0.0.1/";
			Assert.False(analyze.Enabled);
			address.Text = server.Url + "gzip";
			Assert.True(analyze.Enabled);

			// Calls the private click handler directly, so the form is never shown.
			typeof(AnalyzerForm).GetMethod("cmdGo_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { analyze, EventArgs.Empty });

			// The request must advertise both gzip and deflate.
			Assert.Equal("gzip, deflate", server.LastHeaders["Accept-Encoding"]);
			Assert.Equal("OK", Field<Label>(form, "lblStatus").Text);
			Assert.Equal("gzip compressed", Field<Label>(form, "lblStatus2").Text);
			Assert.Equal(TestServer.Body, Field<RichTextBox>(form, "txtContent").Text);
			Assert.Contains(Field<ListView>(form, "lstHeaders").Items.Cast<ListViewItem>(), item => item.Text == "Content-Encoding" && item.SubItems[1].Text == "gzip");

			var sizes = Field<SizeChart>(form, "sizeAnalysis1");
			Assert.Equal(TestServer.Body.Length, sizes.BaseSize);
			// Compression must shrink the body: LowSize is below BaseSize, and HighSize is at most
			// LowSize, both nonzero.
			Assert.InRange(sizes.LowSize, 1, sizes.BaseSize - 1);
			Assert.InRange(sizes.HighSize, 1, sizes.LowSize);
			var speeds = Field<SpeedChart>(form, "speedAnalysis1");
			// The speeds follow the sizes: before is the uncompressed size, and after is the best
			// compressed size.
			Assert.Equal(sizes.BaseSize, speeds.BeforeSpeed);
			Assert.Equal(sizes.HighSize, speeds.AfterSpeed);
		}
	}

	[Fact]
	public void AnEmptyProxyAddressIsReportedAndTheFormIsRestored()
	{
		using (var form = new AnalyzerForm())
		using (var timer = new Timer { Interval = 100 })
		{
			var analyze = Field<Button>(form, "cmdGo");
			Field<ComboBox>(form, "cboUrl").Text = "http://127.0.0.1/";
			Field<CheckBox>(form, "chkUseProxy").Checked = true;
			Field<TextBox>(form, "txtProxyAddress").Text = "";
			string shown = null;
			// Closes the message box that the click shows.
			timer.Tick += (sender, e) =>
			{
				foreach (Form open in Application.OpenForms)
					if (open != form) { shown = open.Text; open.Close(); break; }
			};
			timer.Start();

			typeof(AnalyzerForm).GetMethod("cmdGo_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { analyze, EventArgs.Empty });

			// "Error" is the caption of the message box the click showed.
			Assert.Equal("Error", shown);
			Assert.True(analyze.Enabled);
			// The button and cursor must be restored even when the click stops early.
			Assert.Equal(Cursors.Default, form.Cursor);
		}
	}

	[Fact]
	public void ComboBoxInfoHasTheNativeLayout()
	{
		// COMBOBOXINFO: a DWORD, two RECTs, a DWORD, then three window handles.
		var info = typeof(AnalyzerForm).Assembly.GetType("ComboBoxInfo");
		// 4 + 16 + 16 + 4 = 40 bytes, which is pointer-aligned, so the handles start at 40; the
		// size is 52 on 32-bit and 64 on 64-bit.
		Assert.Equal(40, (int)Marshal.OffsetOf(info, "ComboHandle"));
		Assert.Equal(40 + 3 * IntPtr.Size, Marshal.SizeOf(info));
	}
}
