using System;

namespace ValteNor
{
    public class PhoneCallRecord : IEquatable<PhoneCallRecord>
    {
        public PhoneCallCategory Category { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime Time { get; set; }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PhoneCallRecord);
        }

        /// <summary>
        /// Built from the same fields that Equals compares, so equal records give equal hashes.
        /// Time goes in as its ticks, which is all that Equals compares of it.
        /// </summary>
        public override int GetHashCode()
        {
            return string.Join(
                "",
                this.Category.ToString(),
                this.FirstName,
                this.LastName,
                this.PhoneNumber,
                this.Time.Ticks.ToString()).GetHashCode();
        }

        public bool Equals(PhoneCallRecord other)
        {
            if (other == null)
            {
                return false;
            }

            // Equal only when every field matches, with names compared by ordinal string equality.
            // Time uses DateTime equality, which compares ticks only.
            return this.Category == other.Category &&
                this.FirstName == other.FirstName &&
                this.LastName == other.LastName &&
                this.PhoneNumber == other.PhoneNumber &&
                this.Time == other.Time;
        }
    }
}
