/*
 * Assembly-level attribute holding a vendor identifier of one to four characters; the constructor
 * rejects blank or longer values when the attribute is created.
 */
using System;

namespace Dratezo.Shared.Utilities
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class VendorAttribute : Attribute
    {
        public VendorAttribute(string vendorId)
        {
            if (string.IsNullOrWhiteSpace(vendorId))
            {
                throw new ArgumentNullException("vendorId");
            }

            // Four characters are accepted and five throw.
            if (vendorId.Length > 4)
            {
                throw new ArgumentOutOfRangeException("vendorId");
            }

            this.VendorId = vendorId;
        }

        public string VendorId { get; private set; }
    }
}
