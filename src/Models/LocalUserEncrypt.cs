/*
 * Mirrors LocalUser's properties one for one, but types every one of them as a string, including
 * those that are integers in LocalUser.
 */
namespace TVCompetition.Models
{
    public class LocalUserEncrypt
    {
        public string Id { get; set; }
        public string UserRegisterId { get; set; }
        public string UserName { get; set; }
        public string Score { get; set; }
        public string LastActivityTime { get; set; }
        public string CountCompetitionActivity { get; set; }
        public string LastQuizPackId { get; set; }
        public string Rating { get; set; }
    }
}
