/*
 * Holds one user's profile as settable properties: identifier, name, email, roles, contractor
 * identifier and three picture strings.
 */
using EngineeringSoftwareCommon.i18n;
using System.Collections.Generic;

namespace EngineeringSoftwareCommon.Wpf.Identity
{
	public class UserInformation
	{
		public string Email { get; set; }
		public string Name { get; set; }
		public string Id { get; set; }
		public List<string> Roles { get; set; }
		public string ContractorId { get; set; }
		public string PictureM { get; set; }
		public string PictureS { get; set; }
		public string PictureXS { get; set; }

		/// <summary>
		/// Fills the localized info_userInformation template with Id, Name, Email and ContractorId
		/// as placeholders {0} to {3}, in that order.
		/// </summary>
		public override string ToString() => string.Format(Resource.info_userInformation, Id, Name, Email, ContractorId);
	}
}
