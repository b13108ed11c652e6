/*
 * Logs in to a feature on the licensing key for a given product, retries with a fallback feature
 * when that login fails, and logs out on Dispose. Dispose logs out only the handle that Login
 * created last.
 */
using System;
using Aladdin.HASP;

namespace Dratezo.Shared.Hasp
{
    public class HaspProtection : IDisposable
    {
        private const string VendorCode = "YOUR_HASP_VENDOR_CODE";

        private readonly DratezoProduct product;

        private Aladdin.HASP.Hasp hasp;

        public HaspProtection(DratezoProduct product)
        {
            this.product = product;
        }

        public void Dispose()
        {
            if (hasp != null)
            {
                hasp.Logout();
                hasp = null;
            }
        }

        public void Login()
        {
            // The feature id passed to the key is the numeric value of the product enum.
            hasp = new Aladdin.HASP.Hasp(new HaspFeature((int) product));

            var status = hasp.Login(VendorCode);
            if (status == HaspStatus.StatusOk)
            {
                return;
            }

            // Tpc2013 falls back to TpcEducational2013; every other product, including the
            // educational ones themselves, falls back to McEducationalBoth2013.
            DratezoProduct fallBackProduct = DratezoProduct.McEducationalBoth2013;

            if (product == DratezoProduct.Tpc2013)
            {
                fallBackProduct = DratezoProduct.TpcEducational2013;
            }

            hasp = new Aladdin.HASP.Hasp(new HaspFeature((int) fallBackProduct));

            status = hasp.Login(VendorCode);
            if (status == HaspStatus.StatusOk)
            {
                return;
            }

            // Only the fallback login's status is reported, so the status of the first attempt
            // does not appear in the exception.
            throw new HaspException(status);
        }
    }
}
