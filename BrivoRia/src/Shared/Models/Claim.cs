/*
 * Type and value pair with an integer id, listed under a Login's Claims.
 */
using System;

namespace BrivoRia.Shared.Models
{
    public class Claim
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
