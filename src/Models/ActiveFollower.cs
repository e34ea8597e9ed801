/*
 * Carries a user id and an integer count, with no database attributes.
 */
namespace TVCompetition.Models
{
    public class ActiveFollower
    {
        public int UserId { get; set; }
        public int Count { get; set; }
    }
}
