/*
 * Holds process-wide ratios of the 96 DPI baseline to the screen DPI and converts sizes with them.
 */
namespace NetworkManager.Utilities
{
    //------------------------------------------------
    internal class ScaleManager
    {
        private static float m_fDpiX;
        private static float m_fDpiY;
        private static float m_fRatioX;
        private static float m_fRatioY;

        //-------------------------------------------------------
        public static void SetDpi(float _x, float _y)
        {
            // Call this before either Convert, because the ratios are 0 until it runs. Example:
            // 144 DPI gives a ratio of 96/144, about 0.667.
            m_fDpiX = _x;
            m_fDpiY = _y;
            m_fRatioX = 96f / m_fDpiX;
            m_fRatioY = 96f / m_fDpiY;
        }

        //-------------------------------------------------------
        public static float Convert(float _fSize)
        {
            // Multiplies by the ratio: at 144 DPI, 12f becomes 8f. Both overloads use only the X
            // ratio.
            return _fSize * m_fRatioX;
        }

        //-------------------------------------------------------
        public static int Convert(int _iSize)
        {
            // Divides by the ratio and truncates: at 144 DPI, 12 becomes 18.
            return (int)(_iSize / m_fRatioX);
        }

        public ScaleManager()
        {
        }
    }
}
