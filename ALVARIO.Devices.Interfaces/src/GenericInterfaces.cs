/*
 * Two interfaces pair data with re-declared GetHashCode and Equals: vendor and product IDs, and
 * card and finger device statuses.
 */
namespace ALVARIO.Devices.Interfaces
{
	public interface IProductIdentity
	{
		string VendorID { get; set; }
		string ProductID { get; set; }

		int GetHashCode();
		string ToString();
		bool Equals(object obj);
	}

	public interface IDevicesStatus
	{
		DeviceStatus CardDevice { get; set; }
		DeviceStatus FingerDevice { get; set; }

		int GetHashCode();
		bool Equals(object obj);
	}
}
