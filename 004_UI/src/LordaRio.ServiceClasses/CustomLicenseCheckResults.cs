/*
 * Carries a license check's outcome as three independently settable properties: validity, a flag
 * that blocks file opening, and registration text.
 */
namespace LordaRio.ServiceClasses
{
	public class CustomLicenseCheckResults
	{
		public bool IsLicenseValid
		{
			set;
			get;
		}

        public bool DisableFileOpen
        {
            get;
            set;
        }

        public string RegistrationText
        {
            get;
            set;
        }
	}
}
