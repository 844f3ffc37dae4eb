using DeployLX.Licensing.v5;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    /// <summary>
    /// Checks the application's license through DeployLX.
    /// </summary>
    public class LicenseHelper
    {
        /// <summary>
        /// Validates the license; throws NoLicenseException when no valid license is found.
        /// </summary>
        public void Required()
        {
            SecureLicenseManager.Validate(this, typeof(LicenseHelper), null);
        }
    }
}
