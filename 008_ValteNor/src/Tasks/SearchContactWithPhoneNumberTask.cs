/*
 * Finds the first contact whose phone number equals the given string, searching vCard contacts
 * before SIM contacts.
 */
using Pritebex.Contacts;
using ValteNor.Services;
using System;

namespace ValteNor.Tasks
{
	internal class SearchContactWithPhoneNumberTask : UserTask<object>
	{
		#region Fields (2)

		private readonly VCardContactCollection _vcards;
		private readonly SimContactCollection _sim;

		#endregion Fields

		#region Constructors (1)

		public SearchContactWithPhoneNumberTask(
			string phoneNumber, VCardContactCollection vcards, SimContactCollection sim)
		{
			if (phoneNumber == null)
			{
				throw new ArgumentNullException("phoneNumber");
			}
			PhoneNumber = phoneNumber;
			_vcards = vcards;
			_sim = sim;
		}

		#endregion Constructors

		#region Properties (1)

		public string PhoneNumber
		{
			get;
			private set;
		}

		#endregion Properties

		#region Methods (1)

		// Public Methods (1) 

		public override object Execute()
		{
			if (_vcards != null)
			{
				foreach (var currVCard in _vcards)
				{
					// Comparison is exact string equality on four fields, so a number stored with
					// different formatting, such as spaces or a country prefix, does not match.
					if (currVCard.PrimaryPhone == PhoneNumber
						|| currVCard.MobilePhone == PhoneNumber
						|| currVCard.BusinessPhone1 == PhoneNumber
						|| currVCard.HomePhone1 == PhoneNumber)
					{
						return currVCard;
					}
				}
			}
			// Reached only when no vCard matched or the vCard collection was null; a null SIM
			// collection is skipped, which ends in a null result.
			if (_sim != null)
			{
				foreach (var currSim in _sim)
				{
					if (currSim.Number == PhoneNumber)
					{
						return currSim;
					}
				}
			}
			return null;
		}

		#endregion Methods
	}
}
