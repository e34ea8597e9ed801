/*
 * Reports whether the local database has a record for an id: a non-null result from
 * App.Database.GetCheckAnswerAsync gives true, and null gives false.
 */
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TVCompetition.Services
{
    public class CompetitionClass
    {
        public static async Task<bool> CheckBeforAnswer(int id)
        {
            try
            {
                if (await App.Database.GetCheckAnswerAsync(id) == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                {"CompetitionClass.CheckBeforAnswer", "NotBackRequest" }
                };
                // A failed lookup is logged to App Center Crashes and also yields false, so false
                // does not tell a missing record from an error.
                Crashes.TrackError(ex, attributes);
                return false;
            }
        }
    }
}
