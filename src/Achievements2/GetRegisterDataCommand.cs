/*
 * Fetches stored registration data with the getregisterdata command and copies the fourteen
 * outputs, keyed "0" to "13", into the public fields. Output 1 becomes HasConsent and output 9 the
 * Birthday, while output 10 is kept in Phone and read back through CountryId.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Achievements2
{
    public class GetRegisterDataCommand : Networking.ClientCommand
    {
        /// <summary>
        /// Left at DateTime.MinValue when the birthday text does not match, because TryParseExact
        /// writes that value on failure.
        /// </summary>
        public DateTime Birthday;
        
        public bool HasConsent;

        public string LastName = string.Empty;

        public string Street = string.Empty;

        public string Nickname = string.Empty;

        public string Email = string.Empty;

        public string ZipCode = string.Empty;

        public string FirstName = string.Empty;

        public string Place = string.Empty;

        public string Phone = string.Empty;

        public string OptionalFields = string.Empty;

        public string Country = string.Empty;

        public string Gender = string.Empty;

        public string StreetNumber = string.Empty;

        /// <summary>The country's number (the key "Country" + id in the string table), as the server sends it in
        /// the field read into Phone (the form has no phone input).</summary>
        public string CountryId { get { return this.Phone; } }

		public GetRegisterDataCommand(State state) : base(state, "getregisterdata")
		{
		}
		#region logic - start
		public override bool ParseResponse()
		{
			if (!this.HasError())
			{
				// Because out arguments are always assigned, the empty-string defaults do not
				// survive a parse without error.
				this.TryGetResponse("0", out this.Nickname);
				string value;
				this.TryGetResponse("1", out value);
				this.TryGetResponse("2", out this.Email);
				this.TryGetResponse("3", out this.FirstName);
				this.TryGetResponse("4", out this.LastName);
				this.TryGetResponse("5", out this.Street);
				this.TryGetResponse("6", out this.StreetNumber);
				this.TryGetResponse("7", out this.Place);
				this.TryGetResponse("8", out this.ZipCode);
				string input;
				this.TryGetResponse("9", out input);
				this.TryGetResponse("10", out this.Phone);
				this.TryGetResponse("11", out this.Country);
				this.TryGetResponse("12", out this.Gender);
				this.TryGetResponse("13", out this.OptionalFields);
				// Any consent text other than exactly 0 counts as consent.
				this.HasConsent = (value != "0");
				// Output 9 must match yyyy-MM-dd exactly.
				DateTime.TryParseExact(input, "yyyy-MM-dd", new CultureInfo("de-DE"), DateTimeStyles.None, out this.Birthday);
				return true;
			}
			return false;
		}
		#endregion logic - end
	}
}
