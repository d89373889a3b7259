/*
 * Account for one person in a family, with codes, names, claims, password, terms and vacation
 * flags and timestamps. Its projects come from LoginProject join rows, shown through the unmapped
 * Projects property.
 */
using AlneraMarket.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrivoRia.Shared.Models
{
	public class Login
	{

        /// <summary>
        /// LoginProjects is set by its initializer before this body runs, so the facade gets a
        /// non-null collection. Assigning Projects later replaces the facade.
        /// </summary>
        public Login() {
            Projects = new JoinCollectionFacade<Project, Login, LoginProject>(
                this,
                LoginProjects
            );
        }

		[Key]
		public string Id { get; set; }

		public string FamilyCode { get; set; }

		public string FamilyName { get; set; }

		public string IndividualCode { get; set; }

		public string IndividualName { get; set; }

		public List<Claim> Claims { get; set; }

		public bool IsActive { get; set; }

		public string Password { get; set; }

		public bool AcceptedTerms { get; set; }

		public bool OnVacation { get; set; }

		public DateTime CreatedAt { get; set; } = DateTime.Now;

		public DateTime UpdatedAt { get; set; }

		public DateTime RevokedAt { get; set; }

		[NotMapped]
		public IEnumerable<Project> Projects { get; set; }

        /// <summary>
        /// Left out of JSON, so serialized output shows projects only through Projects.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ICollection<LoginProject> LoginProjects { get; } = new List<LoginProject>();
    }
}
