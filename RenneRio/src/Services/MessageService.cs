/*
 * Sends a person's complaint text to the Message endpoint and reports the outcome as a bool.
 */
using BrivoRia.Shared.Models.Requests;
using BrivoRia.Shared.Models.Responses;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace RenneRio.Services
{
    public class MessageService
    {
        public async Task<bool> MessageAsync(string personCode, string complaintInformation)
        {
            try
            {
                MessageRequest model = new MessageRequest();
                model.PersonCode = personCode;
                model.ComplaintInformation = complaintInformation;
                
                string resstr = await Helpers.ServiceHelper.CmosHttpPost("Message", JsonConvert.SerializeObject(model));
                MessageResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<MessageResponse>(resstr);
                // Success means the response Code is exactly the string "200". Any other code, or
                // an exception from the post or the parsing, gives false.
                if (response.Code == "200")
                {
                    
                    return true;
                }
                else
                {
                    return false;
                }
             }
            catch (Exception ex)
            {
                return false;
            }
        }

        
    }
}
