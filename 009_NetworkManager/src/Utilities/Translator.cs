/*
 * Translates interface strings through a table loaded from binary files under .\Translations, a
 * path relative to the working directory. The single instance is created on the first TR call. Its
 * constructor maps culture tags to language names from LanguageTable.dat, picks the folder for the
 * current culture, or English otherwise, and loads the first .lng file found there. Text with no
 * entry, which is all text when nothing loads, is returned unchanged.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;

using NetworkManager.Log;

namespace NetworkManager.Utilities
{
    //------------------------------------------------
    internal class Translator
    {
        private static Translator m_kInstance;

        private static Translator Instance
        {
            get
            {
                if (m_kInstance == null)
                {
                    m_kInstance = new Translator();
                }
                return m_kInstance;
            }
        }

        private Hashtable m_kTable = new Hashtable();
        private Hashtable m_kLanguageTable = new Hashtable();

        //-------------------------------------------------------
        private Translator()
        {
            // LoadTable must run first, because Load picks the language folder from the tags that
            // LoadTable reads.
            LoadTable();
            Load();
        }

        //-------------------------------------------------------
        private void LoadTable()
        {
            QUARALORTrace.DMsg("Translator::LoadTable - Loading translations table");
            string sPath = ".\\Translations\\LanguageTable.dat";
            if (File.Exists(sPath))
            {
                using (BinaryReader kReader = new BinaryReader(File.Open(sPath, FileMode.Open, FileAccess.Read)))
                {
                    m_kLanguageTable.Clear();
                    // Layout: an Int32 count, then for each entry a skipped string, a skipped
                    // Int32, the tag and the language name. Each string is length-prefixed the way
                    // BinaryReader reads it. If a tag repeats, its last name wins.
                    int iCount = kReader.ReadInt32();
                    for (int i = 0; i < iCount; i++)
                    {
                        kReader.ReadString();
                        kReader.ReadInt32();
                        string sTag = kReader.ReadString();
                        string sLanguage = kReader.ReadString();
                        m_kLanguageTable[sTag] = sLanguage;
                    }
                    QUARALORTrace.DMsg("Translator::LoadTable - Done");
                }
            }
        }

        //-------------------------------------------------------
        private void Load()
        {
            string sLanguage = "English";
            QUARALORTrace.DMsg("Translator::Load - Loading translations");
            CultureInfo kCulture = CultureInfo.CurrentCulture;
            QUARALORTrace.DMsg("Translator::Load - Culture - " + kCulture.IetfLanguageTag);
            // An unknown tag, or a missing LanguageTable.dat, keeps English as the folder name.
            if (m_kLanguageTable.ContainsKey(kCulture.IetfLanguageTag))
            {
                QUARALORTrace.DMsg("Translator::Load - Has Translations for this Culture");
                sLanguage = m_kLanguageTable[kCulture.IetfLanguageTag] as string;
            }
            if (sLanguage == "French European")
            {
                sLanguage = "French Europrean";
            }
            try
            {
                // A missing folder throws, and the translation table then stays empty. When
                // several .lng files exist only the first one returned is loaded, and
                // Directory.GetFiles promises no order.
                string[] asFiles = Directory.GetFiles(".\\Translations\\" + sLanguage, "*.lng");
                if (asFiles.Count() > 0)
                {
                    Load(asFiles[0]);
                }
            }
            catch (Exception)
            {
                QUARALORTrace.DMsg("Cannot find translation file.");
            }
        }

        //-------------------------------------------------------
        public bool Load(string _sName)
        {
            try
            {
                using (FileStream kStream = new FileStream(_sName, FileMode.Open, FileAccess.Read))
                using (BinaryReader kReader = new BinaryReader(kStream))
                {
                    string sHeader = kReader.ReadString();
                    // A wrong header returns false before the table is cleared, so earlier
                    // translations stay in place.
                    if (sHeader != "QUARALOR Translation File")
                    {
                        return false;
                    }
                    kReader.ReadInt32();
                    kReader.ReadString();
                    int iCount = kReader.ReadInt32();
                    // The table is cleared only after the header matches. An exception later in
                    // the loop returns false and keeps the entries read so far.
                    m_kTable.Clear();
                    for (int i = 0; i < iCount; i++)
                    {
                        string sSource = kReader.ReadString();
                        // In the file, a line break is stored as a backslash followed by n. Both
                        // the source and the translation are converted, so keys match caller
                        // strings that contain real line breaks.
                        sSource = sSource.Replace("\\n", "\n");
                        string sTranslated = kReader.ReadString();
                        sTranslated = sTranslated.Replace("\\n", "\n");
                        // A per-entry flag is read and ignored. If a source text repeats, its last
                        // translation wins.
                        kReader.ReadBoolean();
                        m_kTable[sSource] = sTranslated;
                    }
                }
                GC.Collect();
            }
            catch
            {
                return false;
            }
            return true;
        }

        //-------------------------------------------------------
        private string Translate(string _sTxt)
        {
            // A missing key returns the input itself, so untranslated text still appears.
            if (m_kTable.ContainsKey(_sTxt))
            {
                return m_kTable[_sTxt] as string;
            }
            return _sTxt;
        }

        //-------------------------------------------------------
        public static string TR(string _sTxt)
        {
            return Instance.Translate(_sTxt);
        }
    }
}
