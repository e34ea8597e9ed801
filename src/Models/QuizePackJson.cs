/*
 * Wraps a single string property named TextJson.
 */
namespace TVCompetition.Models
{
    public class QuizePackJson
    {
        public string TextJson { get; set; }
    }
}
