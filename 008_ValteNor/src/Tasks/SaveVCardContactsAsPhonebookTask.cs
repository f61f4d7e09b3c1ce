using System.Collections.Generic;
using Pritebex.Contacts;
using ValteNor.Services;

namespace ValteNor.Tasks
{
		/// <summary>
		/// Saves multiple VCardContacts in the phone book.
		/// </summary>
	public class SaveVCardContactsAsPhonebookTask : UserTask<object>
	{
		/// <summary>
		/// Initializes a new instance of the SaveVCardContactsAsPhonebookTask class.
		/// </summary>
		/// <param name="contacts">The contacts to be saved.</param>
		/// <param name="path">The destination for the saved file.</param>
		public SaveVCardContactsAsPhonebookTask(IEnumerable<VCardContact> contacts, string path)
		{
			// Contacts are stored as given and enumerated only at Execute, so a lazy sequence is
			// read at save time, not at construction.
			Contacts = contacts;
			Path = path;
		}

		/// <summary>
		/// Gets the contacts which need to be saved.
		/// </summary>
		public IEnumerable<VCardContact> Contacts { get; private set; }

		/// <summary>
		/// Gets the destination for the saved file.
		/// </summary>
		public string Path { get; private set; }

		/// <summary>
		/// Performs the save.
		/// </summary>
		/// <returns>The result of execution.</returns>
		public override object Execute()
		{
			// The whole contact sequence goes to one file at Path; the task returns no value.
			VCardFormatter formatter = new VCardFormatter(Path);
			formatter.Write(Contacts);
			return null;
		}
	}
}
