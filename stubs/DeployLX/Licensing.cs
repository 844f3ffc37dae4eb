// Stand-in for the DeployLX licensing library (not served). The licence service it would consult
// is not here, so every validation is refused: no key, setting or call passes it.
using System;

namespace DeployLX.Licensing.v5
{
    public class SecureLicense
    {
    }

    public class LicenseValidationRequestInfo
    {
    }

    public class NoLicenseException : Exception
    {
        public NoLicenseException(string message)
            : base(message)
        {
        }
    }

    public static class SecureLicenseManager
    {
        public static SecureLicense Validate(object instance, Type type, LicenseValidationRequestInfo requestInfo)
        {
            throw new NoLicenseException(string.Format("No valid license was found for {0}: the licensing stand-in has no licence service and refuses every request.", type));
        }
    }
}
