/*
 * Name, province and mobile; SendRegister posts a copy with each field encrypted.
 */
namespace TVCompetition.ViewModels
{
    public class ApiUserRegister
    {
        public string Name { get; set; }
        public string Province { get; set; }
        public string Mobile { get; set; }
    }
}
