/*
 * Holds four edge coordinates, laid out sequentially for passing native rectangles.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
internal struct ScreenRect
{
	public int Left;
	public int Top;
	public int Right;
	public int Bottom;
}
