using System.Collections.Generic;
using Pritebex.Contacts;

namespace ValteNor.Tasks
{
		/// <summary>
		/// Represents a SaveSimContactsAsPhonebookTask to save the contacts of the SIM as phone book.
		/// </summary>
	public class SaveSimContactsAsPhonebookTask : SaveVCardContactsAsPhonebookTask
	{
		/// <summary>
		/// Initializes a SaveSimContactsAsPhonebookTask.
		/// </summary>
		/// <param name="contacts">The contacts.</param>
		/// <param name="path">The destination file.</param>
		public SaveSimContactsAsPhonebookTask(SimContactCollection contacts, string path)
			: base(ToEnumerableVCardContact(contacts), path)
		{
		}

		/// <summary>
		/// Lazy: SIM contacts are read only when the base task writes them, and only the name and
		/// number are copied.
		/// </summary>
		private static IEnumerable<VCardContact> ToEnumerableVCardContact(IEnumerable<SimContact> contacts)
		{
			foreach (SimContact contact in contacts)
			{
				VCardContact vc = new VCardContact();
				vc.FirstName = contact.Name;
				vc.PrimaryPhone = contact.Number;
				yield return vc;
			}
		}
	}
}
