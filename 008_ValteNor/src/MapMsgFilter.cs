/*
 * Builds a case-insensitive text filter for message-list items. FromFilterText turns the typed
 * text into a predicate, or into null when there is no text. Involve then matches that text
 * against the sender and recipient names and addresses.
 */
using System;
using ValteNor;

namespace ValteNor
{
	internal class MapMsgFilter
	{
		
		public static Predicate<object> FromFilterText(string filterText)
		{
			if (filterText == null || filterText.Length == 0)
			{
				return null;
			}
			MapMsgFilter filt = new MapMsgFilter(filterText);
			return filt.Involve;
		}
		
		public MapMsgFilter(string filterText)
		{
			LowerFilterText = filterText.ToLower();
		}
		
		private string LowerFilterText { get; set; }
		
		public bool Involve(object obj)
		{
			var item = obj as MapMsgListElement;
			if(item == null)
				return false;
			
			string lsendername = (item.sendername ?? string.Empty).ToLower();
			string lsenderaddress = (item.senderaddress ?? string.Empty).ToLower();
			
			
			string lrecipientname = (item.recipientname ?? string.Empty).ToLower();
			string lrecipientaddress = (item.recipientaddress ?? string.Empty).ToLower();
			
				// Sender fields are checked first, and recipients only when neither sender field
				// contains the text; for example, "ab" matches the sender address "xAbc". Null
				// fields count as empty.
				bool bFlagSender = lsendername.Contains(LowerFilterText) || lsenderaddress.Contains(LowerFilterText);
				if(bFlagSender)
					return bFlagSender;
				
				return lrecipientname.Contains(LowerFilterText) || lrecipientaddress.Contains(LowerFilterText);
		}
	}
}
