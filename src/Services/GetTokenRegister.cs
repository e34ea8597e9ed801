/*
 * Obtains the bearer token used by CompetitionsData: an encrypted random GUID is posted, without
 * authorization, to the token endpoint, and the reply is read as a JSON string. Any exception goes
 * to App Center Crashes and yields an empty string.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TVCompetition.Models;

namespace TVCompetition.Services
{
    public class GetTokenRegister
    {
        public static String StaticKey = "<static-key>";

        public static async Task<string> GetTokenAsync()
        {
            try
            {
                using (HttpClient client = new HttpClient(new HttpClientHandler()))
                {
                    client.BaseAddress = new Uri(App.BackendUrl);
                    // A new GUID is made on each call, so each token request carries different
                    // plaintext.
                    var request = Guid.NewGuid().ToString();
                    // This uses EncryptDataRijndael, not the NoStaticKey variant used for the
                    // other payloads.
                    var newrequest = Helper.SecurityEncryption.EncryptDataRijndael(request);
                    TokenRegister tokenRegister = new TokenRegister { data = newrequest };
                    StringContent stringContent = new StringContent(JsonConvert.SerializeObject(tokenRegister), Encoding.UTF8, "application/json");
                    // The request is awaited, then the body is read.
                    var result = (await client.PostAsync("Token/TokenRegister/", stringContent)).Content.ReadAsStringAsync();
                    // The body must be a quoted JSON string; unquoted text fails to parse, and the
                    // catch returns an empty string.
                    return JsonConvert.DeserializeObject<string>(await result);
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                            {
                             {"CompetitionsData.GetTokenRegister", "NotBackRequest" }
                            };
                Crashes.TrackError(ex, attributes);

                return "";
            }


        }

    }
}
