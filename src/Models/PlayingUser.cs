/*
 * Pairs an integer user id with a string number.
 */
namespace TVCompetition.Models
{
    public class PlayingUser
    {
        public int UserId { get; set; }
        public string Number { get; set; }
    }
}
