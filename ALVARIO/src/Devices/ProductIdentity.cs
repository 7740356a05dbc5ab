using System;

using ALVARIO.Devices.Interfaces;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Vendor and product part of a device ID, "VID_xxxx&amp;PID_yyyy", the name of the product key
    /// under the USB enumeration in the registry. Compared without regard to case, because the
    /// registry may hand key names back in another case.
    /// </summary>
    public class ProductIdentity
    : IProductIdentity
    {
        public string VendorID { get; set; }

        public string ProductID { get; set; }

        public ProductIdentity()
        {
        }

        public ProductIdentity(string product)
        {
            var parts = product.Split('&');
            if (parts.Length != 2)
            {
                throw new Exception("Invalid ProductID.");
            }

            VendorID = parts[0];
            ProductID = parts[1];
        }

        public ProductIdentity(string vendorID, string productID)
        {
            VendorID = vendorID;
            ProductID = productID;
        }

        public override int GetHashCode()
        {
            return ToString().ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return VendorID + "&" + ProductID;
        }

        public override bool Equals(object obj)
        {
            return obj is ProductIdentity && string.Equals(ToString(), obj.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
