/*
 * Converts phonebook entries to and from vCard text. The parser unfolds continued lines, decodes
 * quoted-printable values, and builds one contact for each BEGIN:VCARD…END block, filling names,
 * phone numbers and the call time. The formatter writes each contact with CRLF line ends, using
 * the same call-time format as the parser. The phone types it writes are the ones the parser maps
 * back to the same fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Pritebex.Contacts
{
    /// <summary>A phonebook entry: the name and the phone numbers of a vCard.</summary>
    public class VCardContact
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PrimaryPhone { get; set; }
        public string MobilePhone { get; set; }
        public string BusinessPhone1 { get; set; }
        public string HomePhone1 { get; set; }

        /// <summary>When the call was made, for an entry of a call history (X-IRMC-CALL-DATETIME); MinValue if not known.</summary>
        public DateTime CallTime { get; set; }

        public override string ToString()
        {
            // If one name part is missing, the result has no stray space; for example, only
            // LastName "Doe" gives "Doe". The formatter uses this for the FN line.
            return (FirstName + " " + LastName).Trim();
        }
    }

    /// <summary>A contact of a SIM card.</summary>
    public class SimContact
    {
        public string Name { get; set; }
        public string Number { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Reads the names and phone numbers of a vCard 2.1 or 3.0 file.</summary>
    public class VCardParser
    {
        /// <summary>The form of X-IRMC-CALL-DATETIME, without the Z of a time in UTC.</summary>
        internal const string CallTimeFormat = "yyyyMMdd'T'HHmmss";

        private readonly string _path;

        public VCardParser(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Reads the whole file as UTF-8 and returns the contacts finished by an END line. A block
        /// without END is not returned.
        /// </summary>
        public IEnumerable<VCardContact> Read()
        {
            List<VCardContact> contacts = new List<VCardContact>();
            VCardContact current = null;
            foreach (string line in Unfold(File.ReadAllLines(_path, Encoding.UTF8)))
            {
                // Lines without a colon carry no property and are skipped.
                int colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                // The property name and parameters are upper-cased, so "tel;cell" matches; the
                // value keeps its case.
                string[] nameAndParams = line.Substring(0, colon).Split(';');
                string name = nameAndParams[0].ToUpperInvariant();
                string[] parameters = nameAndParams.Skip(1).Select(p => p.ToUpperInvariant()).ToArray();
                string value = line.Substring(colon + 1);
                // Decoding comes before any property is handled, so names and numbers all see the
                // decoded text.
                if (parameters.Any(p => p == "ENCODING=QUOTED-PRINTABLE"))
                    value = DecodeQuotedPrintable(value);
                // BEGIN starts a fresh contact and drops any unfinished one. Lines outside a block
                // are skipped by the next branch.
                if (name == "BEGIN" && value.Trim().Equals("VCARD", StringComparison.OrdinalIgnoreCase))
                    current = new VCardContact();
                else if (current == null)
                    continue;
                else if (name == "END")
                {
                    // Any END line closes the block, whatever its value.
                    contacts.Add(current);
                    current = null;
                }
                else if (name == "N")
                {
                    // The N value is last name, then first name; "Doe;John" gives LastName "Doe"
                    // and FirstName "John". Any further parts are ignored.
                    string[] parts = value.Split(';');
                    current.LastName = Unescape(parts[0]);
                    current.FirstName = parts.Length > 1 ? Unescape(parts[1]) : "";
                }
                else if (name == "FN" && string.IsNullOrEmpty(current.FirstName) && string.IsNullOrEmpty(current.LastName))
                    current.FirstName = Unescape(value);
                else if (name == "TEL")
                    SetPhone(current, parameters, value.Trim());
                else if (name == "X-IRMC-CALL-DATETIME")
                    current.CallTime = ParseCallTime(value.Trim());
            }
            return contacts;
        }

        private static void SetPhone(VCardContact contact, string[] parameters, string number)
        {
            // vCard 2.1 writes TEL;CELL, vCard 3.0 TEL;TYPE=CELL,VOICE.
            string[] types = parameters.SelectMany(p => (p.StartsWith("TYPE=") ? p.Substring(5) : p).Split(',')).ToArray();
            // Each number fills at most one of mobile, work or home, tested in that order. Only
            // the first number of each kind is kept.
            if (types.Contains("CELL") && contact.MobilePhone == null)
                contact.MobilePhone = number;
            else if (types.Contains("WORK") && contact.BusinessPhone1 == null)
                contact.BusinessPhone1 = number;
            else if (types.Contains("HOME") && contact.HomePhone1 == null)
                contact.HomePhone1 = number;
            // The primary number is the card's first number, unless a later PREF number replaces
            // it.
            if (contact.PrimaryPhone == null || types.Contains("PREF"))
                contact.PrimaryPhone = number;
        }

        /// <summary>"20261201T101500" in local time, or with a trailing Z in UTC; MinValue when unreadable.</summary>
        private static DateTime ParseCallTime(string value)
        {
            DateTime time;
            bool utc = value.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
            if (!DateTime.TryParseExact(value.TrimEnd('Z', 'z'), CallTimeFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out time))
                return DateTime.MinValue;
            // A UTC time is converted to local time; a time without Z is kept as it is.
            return utc ? DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime() : time;
        }

        /// <summary>Joins folded lines: a line that starts with a space or tab continues the one before.</summary>
        private static IEnumerable<string> Unfold(IEnumerable<string> lines)
        {
            StringBuilder current = null;
            foreach (string line in lines)
            {
                // A continuation line loses only its first space or tab before being appended.
                if (current != null && line.Length > 0 && (line[0] == ' ' || line[0] == '\t'))
                {
                    current.Append(line.Substring(1));
                    continue;
                }
                // In a quoted-printable line, a trailing '=' is a soft break: it is removed and
                // the next line is joined directly, even one that does not start with whitespace.
                if (current != null && current.Length > 0 && current[current.Length - 1] == '=' && current.ToString().ToUpperInvariant().Contains("QUOTED-PRINTABLE"))
                {
                    current.Length--;
                    current.Append(line);
                    continue;
                }
                if (current != null)
                    yield return current.ToString();
                current = new StringBuilder(line);
            }
            // Yields the last logical line, which has no following line to flush it.
            if (current != null)
                yield return current.ToString();
        }

        private static string DecodeQuotedPrintable(string value)
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < value.Length; i++)
            {
                // "=C3=A9" gives the bytes C3 and A9, which decode together as "é". An '=' not
                // followed by two hex digits is kept literally.
                if (value[i] == '=' && IsHex(value, i + 1))
                {
                    bytes.Add(Convert.ToByte(value.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    bytes.AddRange(Encoding.UTF8.GetBytes(value[i].ToString()));
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private static bool IsHex(string value, int at)
        {
            // Both digits must lie inside the string, so an '=' at the end of the value stays
            // literal.
            return at + 1 < value.Length && Uri.IsHexDigit(value[at]) && Uri.IsHexDigit(value[at + 1]);
        }

        private static string Unescape(string value)
        {
            return value.Replace("\\,", ",").Replace("\\;", ";").Replace("\\n", "\n").Replace("\\\\", "\\").Trim();
        }
    }

    /// <summary>Writes contacts as a vCard 2.1 file, which the parser reads back.</summary>
    public class VCardFormatter
    {
        private readonly string _path;

        public VCardFormatter(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Builds the whole text first and then replaces the file in a single write.
        /// </summary>
        public void Write(IEnumerable<VCardContact> contacts)
        {
            StringBuilder text = new StringBuilder();
            foreach (VCardContact c in contacts)
            {
                text.Append("BEGIN:VCARD\r\nVERSION:2.1\r\n");
                text.Append("N;CHARSET=UTF-8:").Append(Escape(c.LastName)).Append(';').Append(Escape(c.FirstName)).Append("\r\n");
                text.Append("FN;CHARSET=UTF-8:").Append(Escape(c.ToString())).Append("\r\n");
                // PREF comes first, so the parser makes it the primary number. The CELL line that
                // follows fills MobilePhone without replacing that primary.
                Phone(text, "PREF", c.PrimaryPhone);
                Phone(text, "CELL", c.MobilePhone);
                Phone(text, "WORK", c.BusinessPhone1);
                Phone(text, "HOME", c.HomePhone1);
                // The time is written in local time without a Z, which the parser reads back as
                // local.
                if (c.CallTime != DateTime.MinValue)
                    text.Append("X-IRMC-CALL-DATETIME:").Append(c.CallTime.ToString(VCardParser.CallTimeFormat, System.Globalization.CultureInfo.InvariantCulture)).Append("\r\n");
                text.Append("END:VCARD\r\n");
            }
            // UTF-8 without a byte order mark, so the file starts directly with BEGIN.
            File.WriteAllText(_path, text.ToString(), new UTF8Encoding(false));
        }

        private static void Phone(StringBuilder text, string type, string number)
        {
            // Empty or null numbers produce no TEL line.
            if (!string.IsNullOrEmpty(number))
                text.Append("TEL;").Append(type).Append(':').Append(number).Append("\r\n");
        }

        private static string Escape(string value)
        {
            // Backslashes are escaped first, so the backslashes added before ';' and ',' are not
            // doubled. Null becomes an empty string.
            return (value ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,");
        }
    }
}
