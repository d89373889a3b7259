/*
 * Holds a survey's integer id together with a text value.
 */
namespace RenneRio.Models
{
    public class AnsweredSurvey
    {
        public int Id { get; set; }
        public string Text { get; set; }
    }
}
