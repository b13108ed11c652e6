namespace Dratezo.Shared.Utilities
{
#nullable enable
    using System;

    /// <summary>
    /// The vendor attribute, making the assembly a plugin of the specified vendor.
    /// </summary>
    /// <seealso cref="System.Attribute" />
    [AttributeUsage(AttributeTargets.Assembly)]
    public class VendorAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VendorAttribute"/> class.
        /// </summary>
        /// <param name="vendorId">A supplied vendor id.</param>
        public VendorAttribute(string vendorId)
        {
            // Null, empty and whitespace-only ids all throw ArgumentNullException.
            if (string.IsNullOrWhiteSpace(vendorId))
            {
                throw new ArgumentNullException(nameof(vendorId));
            }

            // One to four characters pass; "ABCDE" throws. The check runs when the attribute is
            // read through reflection, not at compile time.
            if (vendorId.Length > 4)
            {
                throw new ArgumentOutOfRangeException(nameof(vendorId));
            }

            this.VendorId = vendorId;
        }

        /// <summary>
        /// Gets the vendor id.
        /// </summary>
        public string VendorId { get; private set; }
    }
}
