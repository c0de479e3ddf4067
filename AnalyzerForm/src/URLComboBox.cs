/*
 * Extends a combo box so that its text box gets the Windows shell's autocomplete and its list
 * remembers entries in the registry. Once the control's window exists, GetComboBoxInfo finds the
 * edit child's handle, and SHAutoComplete is switched on for it with the chosen source flags.
 * Stored entries named url1, url2 and so on are then read into the list. When the control is
 * validated with new text, that text is added to the list and written back under the next number.
 * The registry path and hive are read on each access, so changing them affects later loads and
 * saves.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

internal class NativeMethods
{
	[DllImport("User32.dll")]
	internal static extern bool GetComboBoxInfo(IntPtr hwndCombo, ref ComboBoxInfo pcbi);

	[DllImport("Shlwapi.dll", CharSet = CharSet.Auto)]
	internal static extern void SHAutoComplete(IntPtr hwndEdit, IntPtr flagsAutoCompl);
}

public class AutoCompleteComboBox : ComboBox
{
	#region Fields

	/// <summary>
	/// The default sources are file system paths, URL history and recently used URLs; the value is
	/// passed to SHAutoComplete as it stands.
	/// </summary>
	private AutoCompleteSources autoCompleteMode = ( AutoCompleteSources.FileSystem | AutoCompleteSources.UrlHistory | AutoCompleteSources.UrlMru );
	private string autoCompleteKey = @"Software\Microsoft\Internet Explorer\TypedURLs";
	private RegistryRoot autoCompleteLocation = RegistryRoot.CurrentUser;

	#endregion

	/// <summary>
	/// Initializes a new instance of the AutoCompleteComboBox class.
	/// </summary>
	public AutoCompleteComboBox()
	{
	}


	#region Helpers

	/// <summary>
	/// Returns null if the path is empty, if the hive is neither listed value, or if OpenSubKey
	/// finds no such key. Write asks for a writable key.
	/// </summary>
	private RegistryKey GetRegistryKey(bool Write)
	{
		if (this.autoCompleteKey.Length == 0)
			return null;

		RegistryKey rk = null;

		switch (this.autoCompleteLocation)
		{
			case RegistryRoot.LocalMachine:
				rk = Registry.LocalMachine.OpenSubKey(this.autoCompleteKey, Write);
				break;
			case RegistryRoot.CurrentUser:
				rk = Registry.CurrentUser.OpenSubKey(this.autoCompleteKey, Write);
				break;
		}

		return rk;
	}

	/// <summary>
	/// Has no body, so registry errors routed here are dropped.
	/// </summary>
	private void HandleException(Exception ex)
	{
	}
	#endregion

	private void LoadAutoCompleteList()
	{
		if (this.DesignMode)
			return;

		RegistryKey rk = null;
		try
		{
			int count		= 1;
			string urlKey	= "url{0}";
			object oValue	= string.Empty;

			rk = GetRegistryKey(false);
			if (rk == null)
				return;
			object value;
			// For a missing name, GetValue returns the oValue default object, and the reference
			// comparison stops the loop at the first gap. For example, with url1 and url2 present
			// but url3 absent, two values are read.
			while ((value = rk.GetValue(string.Format(urlKey, count), oValue)) != oValue)
			{
				if (this.Items.IndexOf(value) == -1)
					this.Items.Add(value);
				count++;
			}
		}
		catch (Exception ex)
		{
			HandleException(ex);
		}
		finally
		{
			if (rk != null)
				rk.Close();
		}
	}
	#region XMLProps


	public AutoCompleteSources AutoCompleteFlags
	{
		get { return this.autoCompleteMode; }
		set { this.autoCompleteMode = value; }
	}


	public string RegistryPath
	{
		get { return this.autoCompleteKey; }
		set { this.autoCompleteKey = value; }
	}


	public RegistryRoot RegistryHive
	{
		get { return this.autoCompleteLocation; }
		set { this.autoCompleteLocation = value; }
	}
	#endregion

	protected override void OnValidated(EventArgs e)
	{
		if (this.DesignMode)
			return;

		if (this.Text.Length > 0 && this.Items.IndexOf(this.Text) == -1)
		{
			this.Items.Add(this.Text);
			RegistryKey rk = null;
			try
			{
				// The new value's name uses the item count after adding, so two earlier items plus
				// this one give url3.
				rk = GetRegistryKey(true);
				if (rk != null)
					rk.SetValue(string.Format("url{0}", this.Items.Count), this.Text);
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
			finally
			{
				if (rk != null)
					rk.Close();
			}
		}
		base.OnValidated(e);
	}

	/// <summary>
	/// Raises the HandleCreated event.
	/// </summary>
	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);

		if (this.DesignMode)
			return;

		ComboBoxInfo cbi = new ComboBoxInfo();
		// GetComboBoxInfo requires the structure's size in its first field before the call.
		cbi.CbSize = Marshal.SizeOf(cbi);
		if (NativeMethods.GetComboBoxInfo(this.Handle, ref cbi))
		{
			NativeMethods.SHAutoComplete(cbi.EditHandle, (IntPtr)(int)this.autoCompleteMode);
		}
		// Loading happens after the handle exists, so the list is loaded again if the handle is
		// recreated; entries already in the list are not added twice.
		LoadAutoCompleteList();
	}
}

[
Flags
]
public enum AutoCompleteSources
{
	FileSystem            = 0x1,
	UrlHistory            = 0x2,
	UrlMru                = 0x4,
	UseTab                = 0x8,
	FileSystemOnly        = 0x10,
	FileSystemDirectories = 0x20,
	AutoSuggestForceOn    = 0x10000000,
	AutoSuggestForceOff   = 0x20000000,
	AutoAppendForceOn     = 0x40000000,
	AutoAppendForceOff    = -2147483648,
}

public enum RegistryRoot
{
	CurrentUser         = 0x1,
	LocalMachine        = 0x2,
}

/// <summary>
/// Field order and sequential layout follow the native structure that GetComboBoxInfo fills, with
/// ScreenRect used for its rectangles.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ComboBoxInfo
{
	public int CbSize;
	public ScreenRect ItemRect;
	public ScreenRect ButtonRect;
	public int ButtonState;
	public IntPtr ComboHandle;
	public IntPtr EditHandle;
	public IntPtr ListHandle;
}
