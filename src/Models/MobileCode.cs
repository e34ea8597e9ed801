/*
 * Pairs a phone string with a code string.
 */
namespace TVCompetition.Models
{
    public class MobileCode
    {
        public string Phone { get; set; }
        public string Code { get; set; }
    }
}
