using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace RenneRio.Services
{
	/// <summary>
	/// Tells the household's server that the household accepted the terms.
	/// </summary>
	public class AcceptTerms
	{
		public async Task<bool> AcceptTermsAsync(string familyCode)
		{
			try
			{
				string resstr = await Helpers.ServiceHelper.CmosHttpPost("AcceptTerms", JsonConvert.SerializeObject(new { FamilyCode = familyCode }));
				bool accepted = JsonConvert.DeserializeObject<bool>(resstr);
				if (accepted)
					Helpers.Settings.AcceptedTerms = true;
				return accepted;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
