/*
 * Defines a presentation event whose payload carries a target string and a list of phone numbers.
 */
using ValteNor.Infrastructure.Events;
using System.Collections.Generic;

namespace ValteNor
{
	public class SendShortMessageEventArgs
	{
		public SendShortMessageEventArgs(string target, IList<string> phoneNumber)
		{
			Target = target;
			PhoneNumber = phoneNumber;
		}

		public string Target
		{
			get;
			private set;
		}

		public IList<string> PhoneNumber
		{
			get;
			private set;
		}
	}

	public class SendShortMessageEvent : PresentationEvent<SendShortMessageEventArgs>
	{
	}
}
