/*
 * Holds one string property, Id, with no database attributes.
 */
namespace TVCompetition.Models
{
    public class HowAnswer
    {
        public string Id { get; set; }
    }
}
