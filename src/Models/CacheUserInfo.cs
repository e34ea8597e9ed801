/*
 * Table row holding one competition user id, with no primary key declared.
 */
namespace TVCompetition.Models
{
    public class CacheUserInfo
    {
        public int CompetitionUserId { get; set; }
    }
}
