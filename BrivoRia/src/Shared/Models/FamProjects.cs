/*
 * Pairs a Project with a string-to-string FamInfos map.
 */
using System.Collections.Generic;

namespace BrivoRia.Shared.Models
{
    public class FamProjects
    {
        public Project Project { get; set; }
        public Dictionary<string, string> FamInfos { get; set; }
    }
}
