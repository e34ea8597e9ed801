/*
 * Holds one string field, a user registration id.
 */
namespace TVCompetition.Models
{
    public class ApiUserScoreTV
    {
        public string UserRegisterId { get; set; }
    }
}
