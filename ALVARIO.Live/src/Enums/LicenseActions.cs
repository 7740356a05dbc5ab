/*
 * Names the three license operations: activation, deactivation and refresh.
 */
namespace ALVARIO.Live.Enums
{
	public enum LicenseActions { Activation, Deactivation, Refresh }
}
