/*
 * Join row linking one Login to one Project, with a score and an active flag. It implements
 * IJoinEntity for both sides, each Navigation reading and writing the matching property.
 */
using AlneraMarket.Shared;

namespace BrivoRia.Shared.Models
{
    public class LoginProject : IJoinEntity<Login>, IJoinEntity<Project>
    {
        public string LoginId { get; set; }
        public Login Login { get; set; }

        public int ProjectId { get; set; }
        public Project Project { get; set; }

        public int Score { get; set; }

        public bool IsActive { get; set; }

        Login IJoinEntity<Login>.Navigation { get => Login; set => Login = value; }
        Project IJoinEntity<Project>.Navigation { get => Project; set => Project = value; }
    }
}
