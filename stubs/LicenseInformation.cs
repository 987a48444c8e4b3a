// Stand-in for the phone store's Microsoft.Phone.Marketplace.LicenseInformation, compiled only where the data
// layer runs off the phone (tests/). An app-store stand-in answers unpaid: IsTrial() is always true, so the
// trial limits stay in force.
namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}
