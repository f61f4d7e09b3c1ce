using System.Drawing;

namespace NetworkManager.Utilities
{
    //------------------------------------------------
    internal class Branding
    {
        /// <summary>
        /// These fields are never assigned, so they stay null.
        /// </summary>
        private Bitmap m_kPrimaryIcon;
        private Bitmap m_kCompanyLogo;

        public Branding()
        {
        }
    }
}
