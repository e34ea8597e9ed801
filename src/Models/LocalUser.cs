/*
 * SQLite row for the local user profile: registration id, name, score, activity time and count,
 * last quiz pack and rating, under an auto-increment Id.
 */
using SQLite;

namespace TVCompetition.Models
{
    [Table("LocalUser")]
    public class LocalUser
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int UserRegisterId { get; set; }
        public string UserName { get; set; }
        public int Score { get; set; }
        public string LastActivityTime { get; set; }
        public int CountCompetitionActivity { get; set; }
        public int LastQuizPackId { get; set; }
        public string Rating { get; set; }

    }
}
