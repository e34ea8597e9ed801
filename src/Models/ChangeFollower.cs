/*
 * SQLite row with an auto-increment key and one integer count value.
 */
using SQLite;

namespace TVCompetition.Models
{
    public class ChangeFollower
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ChangeFollowerServer { get; set; }
    }
}
