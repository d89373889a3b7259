/*
 * Login result for the master account: a token, family and individual codes, first and last names,
 * server URL and time, and vacation state. It also carries a group of Is* booleans and the help
 * email and phone.
 */
using System;

namespace BrivoRia.Models.Responses
{
    public class MasterLoginResponse
    {
        public string Token { get; set; }
        public string FamilyCode { get; set; }
        public string IndividualCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ServerUrl { get; set; }
        public DateTime ServerTime { get; set; }
        public bool OnVacation { get; set; }
        /// <summary>
        /// Each Is* flag is a plain boolean that stays false unless the sender sets it.
        /// </summary>
        public bool IsLanguage { get; set; }
        public bool IsSuggestHolds { get; set; }
        public bool IsVacation { get; set; }

        public bool IsSendComplaint { get; set; }
        public bool IsHouseInfo { get; set; }

        public bool IsEmailHelp { get; set; }
        public bool IsPhoneHelp { get; set; }
        public bool IsActiveLabel { get; set; }
        public bool IsGiftSystem { get; set; }
        public string HelpEmail { get; set; }
        public string HelpPhone { get; set; }
    }
}
