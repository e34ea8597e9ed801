/*
 * SQLite row holding one follower id beside an auto-increment key.
 */
using SQLite;

namespace TVCompetition.Models
{
    public class CompetitionConfiguration
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int FollowerId { get; set; }
    }
}
