/*
 * Mutable vendor and product id pair that declares equality, hashing and text conversion.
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
}
