/*
 * Sends a new player's registration with the register command. The request is built from a
 * RegistrationData plus hardware info, a device hash and an installation id taken from the client.
 * ParseResponse reports only whether the server returned an error.
 */
using App.Core;
using UnityEngine;

namespace Achievements2
{
	public class RegisterCommand : Networking.ClientCommand
	{
        /// <summary>
        /// Registers a new player with the given registration data.
        /// </summary>
		/// <param name="data">The data to register with.</param>
		public RegisterCommand(State state, RegistrationData data) : base(state, "register")
		{
			this.AddParameter("nick", data.Nickname);
			// A null or empty password is left out of the request entirely.
			if (!string.IsNullOrEmpty(data.Password))
			{
				this.AddParameter("pass", data.Password);
			}
			this.AddParameter("fbid", data.FbId);
			this.AddParameter("email", data.Email);
			this.AddParameter("firstname", data.FirstName);
			this.AddParameter("lastname", data.LastName);
			// FormatBirthday returns null when month or day is missing, and as a side effect
			// rewrites data.Month and data.Day to two-digit form.
			this.AddParameter("birthday", data.FormatBirthday());
			this.AddParameter("fk_country", data.Country);
			this.AddParameter("street", data.Street);
			this.AddParameter("streetnumber", data.StreetNumber);
			this.AddParameter("place", data.Place);
			this.AddParameter("zipcode", data.ZipCode);
			this.AddParameter("male", data.IsMale);
			this.AddParameter("optional_fields", data.OptionalFields);
			this.AddParameter("location", data.Location);
			this.AddParameter("clientedition", data.ClientEdition);
			this.AddParameter("language", data.Language);
			this.AddParameter("hardwareinfo", Global.GetServiceHub().GetHardwareInfo());
			this.AddParameter("devicehash", Global.GetServiceHub().GetDeviceHash());
			this.AddParameter("installationid", Global.LoadOrCreateInstallationId());
			this.AddParameter("infomode", data.InfoMode);
		}
		
		#region logic
		public override bool ParseResponse()
		{
			return !this.HasError();
		}
		#endregion
	}
}
