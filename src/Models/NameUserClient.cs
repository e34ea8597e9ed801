/*
 * Wraps one string property whose name is lowercase: name.
 */
namespace TVCompetition.Models
{
    public class NameUserClient
    {
        public string name { get; set; }
    }
}
