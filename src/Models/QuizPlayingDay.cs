/*
 * SQLite row with a time string and server and client counts; it is saved by insert-or-update on
 * Id.
 */
using SQLite;

namespace TVCompetition.Models
{
    public class QuizPlayingDay
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string CurrentTime { get; set; }
        public int CountServer { get; set; }
        public int CountClient { get; set; }

    }
}
