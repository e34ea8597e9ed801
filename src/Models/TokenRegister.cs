/*
 * Wraps a single string property whose name is lowercase: data.
 */
namespace TVCompetition.Models
{
    public class TokenRegister
    {
        public string data { get; set; }
    }
}
