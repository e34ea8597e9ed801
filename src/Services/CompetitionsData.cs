/*
 * Wraps each backend call the app makes in a static method that opens its own HttpClient at
 * App.BackendUrl, serializes a request model with Json.NET and posts or gets it. Most methods
 * encrypt each outgoing string field with SecurityEncryption.EncryptDataRijndaelNoStaticKey and
 * decrypt replies with DecryptDataRijndael before parsing them. Authenticated calls add a bearer
 * token. Some fetch it for the call from GetTokenRegister.GetTokenAsync; QuizPack and
 * QuizPackUpdate take it from the caller. Exceptions raised inside each try block go to App Center
 * Crashes, tagged with a method name, and become a fallback result. QuizPack also writes the quiz
 * packs it receives into App.Database.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using TVCompetition.Helper;
using TVCompetition.Models;
using TVCompetition.ViewModels;

namespace TVCompetition.Services
{
    public static class CompetitionsData
    {
        #region ثبت کاربر دنبال کننده
        /// <summary>
        /// ثبت کاربر دنبال کننده
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task SendMemeberAsync(int id)
        {
            // The bearer token is fetched for this call only. GetTokenAsync logs its own errors
            // and returns an empty string in that case, so this catch does not see them.
            try
            {
                var myToken = await GetTokenRegister.GetTokenAsync();

                // Only the encrypted id goes on the wire, wrapped in HowAnswer.Id; for example, id
                // 12 becomes the text "12" and is then encrypted.
                string encryptedId = SecurityEncryption.EncryptDataRijndaelNoStaticKey(id.ToString());
                HowAnswer howAnswer = new HowAnswer();
                howAnswer.Id = encryptedId;

                using (HttpClient client = new HttpClient(new HttpClientHandler()))
                {
                    client.BaseAddress = new Uri(App.BackendUrl);
                    client.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", myToken);
                    var stringContent = new StringContent(JsonConvert.SerializeObject(howAnswer), Encoding.UTF8, "application/json");

                    // The reply is not read, so the caller gets no result; only exceptions, such
                    // as a failed connection, reach the catch.
                    await client.PostAsync("app/AddClientToServerHowAnswerAsync/", stringContent);
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                        {
                        {"CompetitionsData.SendMemeberAsync", "NotBackRequest" }
                        };
                Crashes.TrackError(ex, attributes);
            }

        }
        #endregion

        #region زدن لایت خاموش کن
        /// <summary>
        /// زدن لایت خاموش کن
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async void SendTurnLightOffAsync(int id)
        {
            // No token is attached and the id is sent unencrypted: for id 7 the request is a POST
            // to app/LightTurnOffFollowerAsync/7 with the JSON body 7. The method is async void,
            // so it cannot be awaited, and callers continue before the request finishes.
            try
            {
                using (HttpClient client = new HttpClient(new HttpClientHandler()))
                {
                    client.BaseAddress = new Uri(App.BackendUrl);
                    var stringContent = new StringContent(JsonConvert.SerializeObject(id), Encoding.UTF8, "application/json");

                    await client.PostAsync($"app/LightTurnOffFollowerAsync/{id}", stringContent);
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                        {
                        {"CompetitionsData.SendTurnLightOffAsync", "SendTurnOffLight" }
                        };
                Crashes.TrackError(ex, attributes);
            }
        }
        #endregion

        #region ثبت پاسخ کاربر
        /// <summary>
        /// ثبت پاسخ کاربر
        /// </summary>
        /// <param name="apiSendUserAnswer"></param>
        /// <returns>ثبت پاسخ کاربر</returns>
        public static async Task<int> SendUserAnswer(ApiSendUserAnswer apiSendUserAnswer)
        {
            // The token fetch and the encryption run before the try block, so exceptions from them
            // reach the caller instead of being logged here.
            var myToken = await GetTokenRegister.GetTokenAsync();

            string UserRegisterId = SecurityEncryption.EncryptDataRijndaelNoStaticKey(apiSendUserAnswer.UserRegisterId);
            // Only the encrypted UserRegisterId is forwarded in ApiUserScoreTV; the question id,
            // answer number and true flag of apiSendUserAnswer are not sent.
            ApiUserScoreTV NewUserAnswer = new ApiUserScoreTV { UserRegisterId = UserRegisterId };
            using (HttpClient client = new HttpClient(new HttpClientHandler()))
            {
                client.BaseAddress = new Uri(App.BackendUrl);
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", myToken);
                try
                {
                    var stringContent = new StringContent(JsonConvert.SerializeObject(NewUserAnswer), Encoding.UTF8, "application/json");
                    await client.PostAsync("AppUser/UserAnswerTV/", stringContent);
                    // Both paths return 0, and the reply status is not checked, so the result does
                    // not tell success from failure.
                    return 0;
                }
                catch (Exception ex)
                {
                    Dictionary<string, string> attributes = new Dictionary<string, string>
                            {
                            {"CompetitionsData.SendUserAnswer", "NotBackRequest" }
                            };
                    Crashes.TrackError(ex, attributes);
                    return 0;
                }
            }


        }
        #endregion

        #region ارسال کاربر فعال
        /// <summary>
        /// ثبت کاربر فعال
        /// </summary>
        /// <param name="apiActiveUser"></param>
        /// <returns></returns>
        public static async Task SendActiveFollower(ServiceActiveUser apiActiveUser)
        {
            // As in SendUserAnswer, the token is fetched outside the try block; apiActiveUser is
            // serialized as given, with no field encryption.
            var myToken = await GetTokenRegister.GetTokenAsync();

            using (HttpClient client = new HttpClient(new HttpClientHandler()))
            {
                client.BaseAddress = new Uri(App.BackendUrl);
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", myToken);
                try
                {
                    var stringContent = new StringContent(JsonConvert.SerializeObject(apiActiveUser), Encoding.UTF8, "application/json");
                    await client.PostAsync("app/SendActiveFollowerAsync/", stringContent);
                }
                catch (Exception ex)
                {
                    Dictionary<string, string> attributes = new Dictionary<string, string>
                            {
                            {"CompetitionsData.SendActiveFollower", "NotBackRequest" }
                            };
                    Crashes.TrackError(ex, attributes);
                }
            }
        }
        #endregion

        #region کد تائید
        /// <summary>
        /// ارسال کد تائید
        /// </summary>
        /// <param name="mobileCode"></param>
        /// <returns></returns>
        public static async Task<bool> SendCodeCheck(MobileCode mobileCode)
        {
            try
            {
                var checkcode = false;
                using(HttpClient client = new HttpClient(new HttpClientHandler()))
                {
                    client.BaseAddress = new Uri(App.BackendUrl);
                    // Phone and code are each encrypted into a new MobileCode, so the caller's
                    // object keeps its plain values.
                    string mobile = SecurityEncryption.EncryptDataRijndaelNoStaticKey(mobileCode.Phone);
                    string code = SecurityEncryption.EncryptDataRijndaelNoStaticKey(mobileCode.Code);
                    MobileCode mobileCodeEncrypt = new MobileCode { Phone = mobile, Code = code };

                    var stringContent = new StringContent(JsonConvert.SerializeObject(mobileCodeEncrypt), Encoding.UTF8, "application/json");
                    var result = await client.PostAsync("AppUser/SmsCodeCheck/", stringContent);
                    // The decrypted body goes through Convert.ToBoolean, which accepts "True" or
                    // "False" in any letter case. Any other text throws FormatException and the
                    // catch returns false, so false covers both a rejected code and a failed call.
                    string codeResult = SecurityEncryption.DecryptDataRijndael(await result.Content.ReadAsStringAsync());
                    checkcode = Convert.ToBoolean(codeResult);
                }

                return checkcode;
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                        {
                        {"CompetitionsData.SendCodeCheck", "NotBackRequest" }
                        };
                Crashes.TrackError(ex, attributes);
                return false;
            }
        }
        #endregion

        #region ثبت کاربر جدید
        /// <summary>
        /// ثبت کاربر جدید
        /// </summary>
        /// <param name="apiUserRegister"></param>
        /// <returns></returns>
        public static async Task<int> SendRegister(ApiUserRegister apiUserRegister)
        {
            try
            {
                string id = null;
                using(HttpClient client = new HttpClient(new HttpClientHandler()))
                {
                    client.BaseAddress = new Uri(App.BackendUrl);

                    // Name, province and mobile are encrypted one by one into a new
                    // ApiUserRegister, so the argument keeps its plain values.
                    string name = SecurityEncryption.EncryptDataRijndaelNoStaticKey(apiUserRegister.Name);
                    string province = SecurityEncryption.EncryptDataRijndaelNoStaticKey(apiUserRegister.Province);
                    string mobile = SecurityEncryption.EncryptDataRijndaelNoStaticKey(apiUserRegister.Mobile);
                    ApiUserRegister userregister = new ApiUserRegister { Name = name, Province = province, Mobile = mobile };
                    var stringContent = new StringContent(JsonConvert.SerializeObject(userregister), Encoding.UTF8, "application/json");
                    var result = await client.PostAsync("app/SendRegister/", stringContent);

                    // The reply is decrypted to the new id's text. A null or empty result gives 0,
                    // and non-numeric text makes Convert.ToInt32 throw, which also ends in 0. For
                    // example, a decrypted "58" returns 58, while every failure returns 0.
                    id = SecurityEncryption.DecryptDataRijndael(await result.Content.ReadAsStringAsync());
                }
                if (!string.IsNullOrEmpty(id))
                {

                    return Convert.ToInt32(id);

                }
                else
                {

                    return 0;
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                        {
                        {"CompetitionsData.SendRegister", "NotBackRequest" }
                        };
                Crashes.TrackError(ex, attributes);
                return 0;

            }
        }

        #endregion

        #region ارسال بسته سوالی جهت بروزرسانی و ارسال امتیاز برروی سرور
        /// <summary>
        /// ارسال بسته سوالی جهت بروزرسانی و ارسال امتیاز برروی سرور
        /// </summary>
        /// <param name="myToken"></param>
        /// <returns></returns>
        public static async Task<bool> QuizPack(string myToken)
        {
            // The token comes from the caller rather than being fetched here. The payload is built
            // from the user stored in App.Database, not from an argument.
            using (HttpClient client = new HttpClient(new HttpClientHandler()))
            {
                client.BaseAddress = new Uri(App.BackendUrl);
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", myToken);
                try
                {
                    // If GetLocalUserAsync yields null, reading localUser.Id throws inside the try
                    // block and the method returns false.
                    var localUser = await App.Database.GetLocalUserAsync();
                    // Each numeric field is turned into text before encryption; for example, a
                    // Score of 350 is encrypted as "350". LastActivityTime and Rating are
                    // encrypted only when non-empty; otherwise they are sent as null.
                    string Id = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.Id.ToString());
                    string UserRegisterId = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.UserRegisterId.ToString());
                    string UserName = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.UserName);
                    string Score = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.Score.ToString());
                    string LastActivityTime = null;
                    if (!string.IsNullOrEmpty(localUser.LastActivityTime))
                    {
                        LastActivityTime = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.LastActivityTime);
                    }
                    string CountCompetitionActivity = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.CountCompetitionActivity.ToString());
                    string LastQuizPackId = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.LastQuizPackId.ToString());
                    string Rating = null;
                    if (!string.IsNullOrEmpty(localUser.Rating))
                    {
                        Rating = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.Rating);
                    }
                    LocalUserEncrypt localUserEncrypt = new LocalUserEncrypt { Id = Id, UserRegisterId = UserRegisterId, UserName = UserName, Score = Score, LastActivityTime = LastActivityTime, CountCompetitionActivity = CountCompetitionActivity, LastQuizPackId = LastQuizPackId, Rating = Rating };
                    var stringContent = new StringContent(JsonConvert.SerializeObject(localUserEncrypt), Encoding.UTF8, "application/json");
                    var result = await client.PostAsync("app/GetQuizPack/", stringContent);
                    // The status is compared by its enum name: 401 gives "Unauthorized" and 200
                    // gives "OK". Any other code, such as 201 "Created", falls through to false.
                    var statuscode = result.StatusCode.ToString();

                    if (statuscode == "Unauthorized")
                    {
                        return false;
                    }
                    else if (statuscode == "OK")
                    {

                        var resultContent = await result.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(resultContent))
                        {
                            // The decrypted body must be a JSON array of QuizPackService. Each
                            // item is inserted into the local database in turn, and true means at
                            // least one was stored. If an insert throws partway, earlier inserts
                            // are not undone here and the catch returns false. A body of JSON null
                            // leaves quizes null, so Count throws and the result is again false.
                            var quizes = JsonConvert.DeserializeObject<List<QuizPackService>>(SecurityEncryption.DecryptDataRijndael(resultContent));
                            if (quizes.Count > 0)
                            {
                                foreach (QuizPackService quiz in quizes)
                                {
                                    await App.Database.InsertQuizPackAsync(quiz);
                                }
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }



                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Dictionary<string, string> attributes = new Dictionary<string, string>
                            {
                            {"CompetitionsData.QuizPack", "NotBackRequest" }
                            };
                    Crashes.TrackError(ex, attributes);

                    return false;
                }
            }
        }
        #endregion

        #region تغییر اطلاعات امتیاز و فعالیت کاربر
        /// <summary>
        /// تغییر اطلاعات امتیاز و فعالیت کاربر
        /// </summary>
        /// <param name="localUser"></param>
        /// <param name="myToken"></param>
        /// <returns></returns>
        public static async Task<QuizFinishUpdate> QuizPackUpdate(LocalUser localUser, string myToken)
        {
            // The new QuizFinishUpdate starts with TimeAnswer and Rating null and serves as the
            // fallback for every non-success path, so a null TimeAnswer is what those paths share.
            var quizFinishUpdate = new QuizFinishUpdate();

            using (HttpClient client = new HttpClient(new HttpClientHandler()))
            {
                client.BaseAddress = new Uri(App.BackendUrl);
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", myToken);

                // Uses the same field encryption as QuizPack, but on the localUser argument and
                // before the try block, so a null localUser or an encryption error reaches the
                // caller.
                string Id = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.Id.ToString());
                string UserRegisterId = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.UserRegisterId.ToString());
                string UserName = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.UserName);
                string Score = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.Score.ToString());
                string LastActivityTime = null;
                if (!string.IsNullOrEmpty(localUser.LastActivityTime))
                {
                    LastActivityTime = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.LastActivityTime);
                }
                string CountCompetitionActivity = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.CountCompetitionActivity.ToString());
                string LastQuizPackId = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.LastQuizPackId.ToString());
                string Rating = null;
                if (!string.IsNullOrEmpty(localUser.Rating))
                {
                    Rating = SecurityEncryption.EncryptDataRijndaelNoStaticKey(localUser.Rating);
                }
                LocalUserEncrypt localUserEncrypt = new LocalUserEncrypt { Id = Id, UserRegisterId = UserRegisterId, UserName = UserName, Score = Score, LastActivityTime = LastActivityTime, CountCompetitionActivity = CountCompetitionActivity, LastQuizPackId = LastQuizPackId, Rating = Rating };
                try
                {
                    var stringContent = new StringContent(JsonConvert.SerializeObject(localUserEncrypt), Encoding.UTF8, "application/json");
                    var result = await client.PostAsync("app/GetQuizPackUpdate/", stringContent);
                    var statuscode = result.StatusCode.ToString();

                    // On 401 the untouched fallback is returned; its TimeAnswer is already null,
                    // matching the paths that set it explicitly.
                    if (statuscode == "Unauthorized")
                    {
                        return quizFinishUpdate;
                    }
                    else if (statuscode == "OK")
                    {
                        var resultContent = await result.Content.ReadAsStringAsync();

                        // A decrypted body of JSON null deserializes to null and also leads to the
                        // fallback; otherwise the server's object is returned as deserialized.
                        var quizeupdate = JsonConvert.DeserializeObject<QuizFinishUpdate>(SecurityEncryption.DecryptDataRijndael(resultContent));

                        if (quizeupdate != null)
                        {
                            return quizeupdate;
                        }
                        else
                        {
                            quizFinishUpdate.TimeAnswer = null;
                            return quizFinishUpdate;
                        }
                    }
                    else
                    {
                        quizFinishUpdate.TimeAnswer = null;
                        return quizFinishUpdate;
                    }


                }
                catch (Exception ex)
                {
                    Dictionary<string, string> attributes = new Dictionary<string, string>
                            {
                            {"CompetitionsData.QuizPackUpdate", "NotBackRequest" }
                            };
                    Crashes.TrackError(ex, attributes);
                    quizFinishUpdate.TimeAnswer = null;
                    return quizFinishUpdate;
                }
            }
        }
        #endregion

        #region بررسی تکراری بودن نام کاربری

        /// <summary>
        /// بررسی تکراری بودن نام کاربری
        /// </summary>
        /// <param name="_name"></param>
        /// <returns></returns>
        public static async Task<bool> CheckNameClient(string _name)
        {
            try
            {
                using(HttpClient client = new HttpClient(new HttpClientHandler()))
                {
                    client.BaseAddress = new Uri(App.BackendUrl);
                    // No token is sent. The name is encrypted, and the decrypted reply is read
                    // with Convert.ToBoolean as in SendCodeCheck, so false comes back both for a
                    // "False" reply and for any failure.
                    string name = SecurityEncryption.EncryptDataRijndaelNoStaticKey(_name);
                    NameUserClient _nameUserClient = new NameUserClient { name = name };
                    var stringContent = new StringContent(JsonConvert.SerializeObject(_nameUserClient), Encoding.UTF8, "application/json");
                    var result = await client.PostAsync("app/CheckUserClientName/", stringContent);

                    var resultContent = SecurityEncryption.DecryptDataRijndael(await result.Content.ReadAsStringAsync());

                    return Convert.ToBoolean(resultContent);
                }
            }
            catch (Exception ex)
            {

                Dictionary<string, string> attributes = new Dictionary<string, string>
                            {
                             {"CompetitionsData.CheckNameClient", "NotBackRequest" }
                            };
                Crashes.TrackError(ex, attributes);
                return false;
            }
        }

        #endregion

        #region بررسی نام کاربری در دیتابیس محلی
        /// <summary>
        /// بررسی نام کاربری در دیتابیس محلی
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public static async Task<LocalUser> CheckDuplicatRegisterAsync(string mobile)
        {
            // This fallback user, with UserRegisterId 0, is returned on every path except a 200
            // reply whose id text is non-empty.
            LocalUser localUser = new LocalUser();
            localUser.UserRegisterId = 0;
            try
            {
                using(HttpClient client = new HttpClient(new HttpClientHandler()))
                {
                    client.BaseAddress = new Uri(App.BackendUrl);
                    string _mobile = SecurityEncryption.EncryptDataRijndaelNoStaticKey(mobile);
                    ApiUserMobile apiUserMobile = new ApiUserMobile { Mobile = _mobile };
                    var stringContent = new StringContent(JsonConvert.SerializeObject(apiUserMobile), Encoding.UTF8, "application/json");

                    var result = await client.PostAsync("app/ApiCheckRegisterUser/", stringContent);
                    var statuscode = result.StatusCode.ToString();

                    // Only status 200 leads to parsing: the body is decrypted and deserialized
                    // into LocalUser. If that yields null, reading UserRegisterId throws and the
                    // catch returns the fallback.
                    if (statuscode == "OK")
                    {
                        var resultContent = await result.Content.ReadAsStringAsync();
                        var userlocal = JsonConvert.DeserializeObject<LocalUser>(SecurityEncryption.DecryptDataRijndael(resultContent));
                        if (!string.IsNullOrEmpty(userlocal.UserRegisterId.ToString()))
                        {
                            return userlocal;
                        }
                        else
                        {
                            return localUser;
                        }
                    }
                    else
                    {
                        return localUser;
                    }
                }

            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                            {
                            {"CompetitionsData.CheckDuplicatRegisterAsync", "NotBackRequest" }
                            };
                Crashes.TrackError(ex, attributes);
                return localUser;
            }
        }
        #endregion

        #region دریافت شناسه مسابقه
        /// <summary>
        /// دریافت شناسه مسابقه
        /// </summary>
        /// <returns></returns>
        public static async Task<int> GetCompetitionId()
        {
            // No token and no encryption are used: an empty body is posted, and the reply is read
            // as plain JSON whatever its status code.
            using (HttpClient client = new HttpClient(new HttpClientHandler()))
            {
                client.BaseAddress = new Uri(App.BackendUrl);

                try
                {
                    StringContent stringContent = new StringContent("");
                    var result = await client.PostAsync("app/CompetitionId", stringContent);
                    var resultContent = await result.Content.ReadAsStringAsync();

                    // An empty or JSON null reply deserializes to null, so reading CompetitionId
                    // throws and the catch returns 0; every failure therefore gives 0.
                    var getId = JsonConvert.DeserializeObject<Competition>(resultContent);
                    return getId.CompetitionId;
                }
                catch (Exception ex)
                {

                    Dictionary<string, string> attributes = new Dictionary<string, string>
                            {
                            {"CompetitionsData.GetCompetitionId", "NotBackRequest" }
                            };
                    Crashes.TrackError(ex, attributes);
                    return 0;
                }
            }
        }
        #endregion

        #region دریافت وضعیت پیام صفحه اصلی در لحظه ورود برنامه
        /// <summary>
        /// دریافت وضعیت پیام صفحه اصلی در لحظه ورود برنامه
        /// </summary>
        /// <returns></returns>
        public static async Task<PageBeforeStartComp> PageBeforeStart()
        {
            // Unlike the posting methods, this one uses GET; the token fetch runs before the try
            // block.
            var myToken = await GetTokenRegister.GetTokenAsync();

            using (HttpClient client = new HttpClient(new HttpClientHandler()))
            {
                client.BaseAddress = new Uri(App.BackendUrl);
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", myToken);
                try
                {

                    // GetStringAsync throws on a non-success status, so such replies end in the
                    // catch and return null, as blank bodies do; only non-blank text is decrypted
                    // and parsed.
                    var result = await client.GetStringAsync("app/BeforeStart");

                    if (string.IsNullOrWhiteSpace(result))
                    {
                        return null;
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<PageBeforeStartComp>(SecurityEncryption.DecryptDataRijndael(result));
                    }
                }
                catch (Exception ex)
                {

                    Dictionary<string, string> attributes = new Dictionary<string, string>
                                {
                                {"CompetitionsData.PageBeforeStart", "NotBackRequest" }
                                };
                    Crashes.TrackError(ex, attributes);
                    return null;
                }
            }


        }
        #endregion

        #region کد موبایل
        /// <summary>
        /// دریافت کد موبایل
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public static async Task<bool> CodeRegisterMobileAsync(string mobile)
        {
            try
            {
                var checkcode = false;
                using(HttpClient client = new HttpClient(new HttpClientHandler()))
                {
                    client.BaseAddress = new Uri(App.BackendUrl);

                    // The encrypted mobile goes in MobileViewModel.mobilenum. The reply is
                    // decrypted and read with Convert.ToBoolean, so false is returned for a
                    // "False" reply and for any failure alike.
                    string _mobile = SecurityEncryption.EncryptDataRijndaelNoStaticKey(mobile);
                    MobileViewModel mobilemodel = new MobileViewModel { mobilenum = _mobile };
                    var stringContent = new StringContent(JsonConvert.SerializeObject(mobilemodel), Encoding.UTF8, "application/json");
                    var result = await client.PostAsync("AppUser/SmsCode/", stringContent);
                    string codeResult = SecurityEncryption.DecryptDataRijndael(await result.Content.ReadAsStringAsync());
                    checkcode = Convert.ToBoolean(codeResult);
                }

                return checkcode;
            }
            catch (Exception ex)
            {

                Dictionary<string, string> attributes = new Dictionary<string, string>
                            {
                            {"CompetitionsData.CodeRegisterMobileAsync", "NotBackRequest" }
                            };
                Crashes.TrackError(ex, attributes);
                return false;
            }
        }
        #endregion

        #region ارسال پاسخ مسابقه
        /// <summary>
        /// ارسال پاسخ مسابقه
        /// </summary>
        /// <returns></returns>
        public static async Task<int> QuizAnswer(QuizeAnswer quizeAnswer)
        {
            using (HttpClient client = new HttpClient(new HttpClientHandler()))
            {
                client.BaseAddress = new Uri(App.BackendUrl);
                // Only the encrypted QuizQuiestionId is sent, with TrueAnswerId set to null and no
                // token attached. The encryption runs before the try block, so its exceptions
                // reach the caller.
                string quiz = SecurityEncryption.EncryptDataRijndaelNoStaticKey(quizeAnswer.QuizQuiestionId);
                QuizeAnswer newquizeAnswer = new QuizeAnswer { QuizQuiestionId = quiz, TrueAnswerId = null };
                try
                {
                    var stringContent = new StringContent(JsonConvert.SerializeObject(newquizeAnswer), Encoding.UTF8, "application/json");
                    var result = await client.PostAsync("app/QuizTrueAnswer/", stringContent);
                    // Only a 200 reply is read, and its decrypted body is parsed as an int; for
                    // example, "3" returns 3. A 401, any other status, non-numeric text or any
                    // exception all return 0.
                    var statuscode = result.StatusCode.ToString();

                    if (statuscode == "Unauthorized")
                    {
                        return 0;
                    }
                    else if (statuscode == "OK")
                    {
                        return Convert.ToInt32(SecurityEncryption.DecryptDataRijndael(await result.Content.ReadAsStringAsync()));
                    }
                    else
                    {
                        return 0;
                    }
                }
                catch (Exception ex)
                {
                    Dictionary<string, string> attributes = new Dictionary<string, string>
                            {
                            {"CompetitionsData.SendCodeCheck", "NotBackRequest" }
                            };
                    Crashes.TrackError(ex, attributes);
                    return 0;
                }
            }
        }
        #endregion


    }
}
