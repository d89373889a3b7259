/*
 * Result of a login check: token, family code and name, and person codes. It also lists projects
 * per person and all projects, with server time, help phone, terms text and flags, vacation state
 * and a gift system URL.
 */
using BrivoRia.Shared.Models;
using System;
using System.Collections.Generic;

namespace BrivoRia.Models.Responses
{
    public class LoginValidationResponse
    {
        public string Token { get; set; }

        public string FamilyCode { get; set; }

        public string FamilyName { get; set; }

        /// <summary>
        /// Person codes as string keys and string values; PersonProjects holds a project with its
        /// own map for each entry.
        /// </summary>
        public Dictionary<string, string> PersonCodes { get; set; }
        public List<FamProjects> PersonProjects { get; set; }

        public IEnumerable<Project> Projects { get; set; }

        public DateTime ServerTime { get; set; }

        public string HelpPhoneNumber { get; set; }

        public bool UsersShouldAcceptTerms { get; set; }

        public string TermsText { get; set; }

        public bool AcceptedTerms { get; set; }

        public bool OnVacation { get; set; }

        public string GiftSystemURL { get; set; }

        /// <summary>
        /// Stays false unless the sender sets it.
        /// </summary>
        public bool WorksOffline { get; set; } = false;
    }
}
