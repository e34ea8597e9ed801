/*
 * Holds two integer user ids, BeforUserId and AfterUserId.
 */
namespace TVCompetition.Models
{
    public class ServiceActiveUser
    {
        public int BeforUserId { get; set; }
        public int AfterUserId { get; set; }
    }
}
