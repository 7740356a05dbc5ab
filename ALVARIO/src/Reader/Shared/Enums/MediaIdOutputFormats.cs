/*
 * Public int enum, hidden from COM, selecting a media id output format.
 */
using System.Runtime.InteropServices;

namespace ALVARIO.Reader.Shared.Enums
{
	[ComVisible(false)]
	public enum MediaIdOutputFormats : int
	{
		None = 0,

		DEC = 1,
		
		Wiegand26 = 2,
		Wiegand26_site = 3,
		Wiegand26_3_plus_5 = 4
	}
}
