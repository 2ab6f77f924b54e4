using System;

namespace Achievements2
{
	/// <summary>
	/// Stores the data fields required for registering
	/// </summary>
	public class RegistrationData
	{
		/// <summary>
		/// The day of birth.
		/// </summary>
		public string Day;

		/// <summary>
		/// The month of birth.
		/// </summary>
		public string Month;

		/// <summary>
		/// The year of birth.
		/// </summary>
		public string Year;

		public System.Nullable<int> Country;

		/// <summary>
		/// Name of the client edition to be registered for.
		/// </summary>
		public string ClientEdition;

		public string Email;

		/// <summary>
		/// The client's password. It is only sent if it is not empty.
		/// </summary>
		public string Password;

		/// <summary>
		/// Id from a social network site that identifies the client.
		/// </summary>
		public string FbId;

		public string InfoMode;

		public System.Nullable<bool> IsMale;

		public string Language;

		public System.Nullable<int> Location;

		public string FirstName;

		public string Nickname;

		public string OptionalFields;

		public string Place;

		public string Street;

		public string StreetNumber;

		public string LastName;

		public string ZipCode;

		public RegistrationData()
		{
			
		}
		
		/// <summary>
		/// Returns null when Month or Day is null. This call overwrites Month and Day with their
		/// two-digit forms.
		/// </summary>
		public string FormatBirthday()
		{
			if (this.Month == null || this.Day == null)
			{
				return null;
			}
			int num;
			// A non-numeric month becomes "12" and a non-numeric day becomes "31". For example,
			// Year "1990", Month "3", Day "x" gives "1990-03-31".
			this.Month = (int.TryParse(this.Month, out num) ? num.ToString("D2") : "12");
			this.Day = (int.TryParse(this.Day, out num) ? num.ToString("D2") : "31");
			// Year is not checked, so a null Year gives a string like "-03-31".
			return this.Year + "-" + this.Month + "-" + this.Day;
		}
	}
}
