/*
 * Decides once, at construction, whether Flash*.ocx files exist under Macromed\Flash in the system
 * folder or in the 32-bit system folder. The answer is exposed through Installed.
 */
using System;
using System.IO;

namespace NetworkManager.Utilities
{
    //------------------------------------------------
    internal class FlashDetector
    {
        private bool m_bInstalled;

        public bool Installed
        {
            get { return m_bInstalled; }
        }

        //-------------------------------------------------------
        public FlashDetector()
        {
            // The 32-bit folder is checked only when the system folder has no match.
            if (CheckFolder(Environment.SpecialFolder.System) || CheckFolder(Environment.SpecialFolder.SystemX86))
            {
                m_bInstalled = true;
            }
        }

        //-------------------------------------------------------
        private bool CheckFolder(Environment.SpecialFolder _eFolder)
        {
            // Any exception, such as a missing folder, is swallowed, and the folder then counts as
            // having no match.
            try
            {
                string sPath = Environment.GetFolderPath(_eFolder);
                sPath += "\\Macromed\\Flash\\";
                string[] asFiles = Directory.GetFiles(sPath, "Flash*.ocx");
                if (asFiles.Length > 0)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
