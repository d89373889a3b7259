/*
 * Pairs a person code, held as a string key-value pair, with its Project.
 */
using BrivoRia.Shared.Models;
using System.Collections.Generic;

namespace RenneRio.Models
{
    public class PersonCodeResult
    {
        public KeyValuePair<string, string> PersonCode { get; set; }
        public Project Project { get; set; }
    }
}
