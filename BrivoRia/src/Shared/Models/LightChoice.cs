/*
 * Lightweight choice with id, title, code and a selection flag.
 */
namespace BrivoRia.Shared.Models
{
    public class LightChoice
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public int Code { get; set; }
        public bool IsSelected { get; set; }

        public void UpdateChoice(Choice choice)
        {
        }
    }
}
