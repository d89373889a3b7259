namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Asks for a person's Ramadan answering dates.
    /// </summary>
    public class RamadanRequestPerson
    {
        public string PersonCode { get; set; }
    }
}
