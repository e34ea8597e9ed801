// Stand-in for the quiz server the app talks to at App.BackendUrl. The real server cannot be had and a game's
// server is not rebuilt: this one serves the routes the app's code calls (shared/backend.md), on 127.0.0.1,
// with replies computed from the requests and its state. Users, SMS codes, tokens and votes live in memory;
// the question bank is questions.json; the show (is a competition running, its contestants, lamps and
// question) is a JSON file read again on every request, so whoever runs it drives the show by editing it.
// It reuses the app's cipher and two of its model classes as linked files.
//
// Settings (command line or environment): --urls (default http://127.0.0.1:5080), --Show (the show file,
// default show.json beside it), --Questions (the question bank), --AppVersion (default the app's own).
// It prints one line for each request that changes something.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using TVCompetition.Helper;
using TVCompetition.Models;
using TVCompetition.ViewModels;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
builder.WebHost.UseUrls(urls);
var app = builder.Build();

var showPath = app.Configuration["Show"] ?? Path.Combine(AppContext.BaseDirectory, "show.json");
var questionsPath = app.Configuration["Questions"] ?? Path.Combine(AppContext.BaseDirectory, "questions.json");
var version = app.Configuration["AppVersion"]
    ?? Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "AppVersion").Value;
var state = new State();
var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

string E(object value) => SecurityEncryption.EncryptDataRijndaelNoStaticKey(Convert.ToString(value, CultureInfo.InvariantCulture));
string D(JsonNode body, string field) => SecurityEncryption.DecryptDataRijndael((string)body[field]);
IResult Reply(object value) => Results.Text(E(value));
IResult ReplyJson(object value) => Reply(JsonSerializer.Serialize(value));
IResult Empty() => Results.Text("");
async Task<JsonNode> Body(HttpRequest request) => await JsonNode.ParseAsync(request.Body);
Show ReadShow() => JsonSerializer.Deserialize<Show>(File.ReadAllText(showPath), jsonOptions);
List<QuizPackService> ReadQuestions() => JsonSerializer.Deserialize<List<QuizPackService>>(File.ReadAllText(questionsPath), jsonOptions);
bool Authorized(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && state.Tokens.Contains(header.Substring(7));
}
void Print(string line)
{
    Console.WriteLine(line);
}

var api = app.MapGroup("/api");

api.MapPost("Token/TokenRegister", async (HttpRequest request) =>
{
    string data;
    try
    {
        data = D(await Body(request), "data");
    }
    catch (Exception)
    {
        return Results.BadRequest();
    }
    if (!data.StartsWith(SecurityEncryption.StaticKey + "."))
    {
        return Results.BadRequest();
    }
    var token = Guid.NewGuid().ToString("N");
    lock (state)
    {
        state.Tokens.Add(token);
    }
    return Results.Text(JsonSerializer.Serialize(token), "application/json");
});

api.MapPost("app/GetVersianApp", () => Reply(version));

api.MapPost("app/CheckUserClientName", async (HttpRequest request) =>
{
    var name = D(await Body(request), "name");
    lock (state)
    {
        return Reply(state.Users.Any(u => u.UserName == name) ? "True" : "False");
    }
});

api.MapPost("app/ApiCheckRegisterUser", async (HttpRequest request) =>
{
    var mobile = D(await Body(request), "Mobile");
    lock (state)
    {
        var user = state.Users.FirstOrDefault(u => u.Mobile == mobile);
        return user == null ? ReplyJson(new { UserRegisterId = 0 }) : ReplyJson(user);
    }
});

api.MapPost("AppUser/SmsCode", async (HttpRequest request) =>
{
    var mobile = D(await Body(request), "mobilenum");
    var code = Random.Shared.Next(10000, 100000).ToString();
    lock (state)
    {
        state.Codes[mobile] = code;
    }
    Print($"SMS to {mobile}: {code}");
    return Reply("True");
});

api.MapPost("AppUser/SmsCodeCheck", async (HttpRequest request) =>
{
    var body = await Body(request);
    var mobile = D(body, "Phone");
    var code = D(body, "Code");
    lock (state)
    {
        return Reply(state.Codes.TryGetValue(mobile, out var sent) && sent == code ? "True" : "False");
    }
});

api.MapPost("app/SendRegister", async (HttpRequest request) =>
{
    var body = await Body(request);
    User user;
    lock (state)
    {
        user = new User { UserRegisterId = state.Users.Count + 1, UserName = D(body, "Name"), Province = D(body, "Province"), Mobile = D(body, "Mobile") };
        state.Users.Add(user);
    }
    Print($"register {user.UserRegisterId}: {user.UserName}, {user.Province}, {user.Mobile}");
    return Reply(user.UserRegisterId);
});

api.MapGet("app/BeforeStart", (HttpRequest request) =>
{
    if (!Authorized(request))
    {
        return Results.Unauthorized();
    }
    var page = ReadShow().BeforeStart;
    return page == null ? Empty() : ReplyJson(page);
});

api.MapPost("app/GetQuizPack", async (HttpRequest request) =>
{
    if (!Authorized(request))
    {
        return Results.Unauthorized();
    }
    var id = int.Parse(D(await Body(request), "UserRegisterId"));
    lock (state)
    {
        var user = state.Users.FirstOrDefault(u => u.UserRegisterId == id);
        if (user?.LastFinished > DateTime.UtcNow.AddHours(-24))
        {
            return Empty();
        }
        var packId = ++state.Packs;
        var pack = ReadQuestions().OrderBy(q => Random.Shared.Next()).Take(5).ToList();
        pack.ForEach(q => q.QuizPackId = packId);
        return ReplyJson(pack);
    }
});

api.MapPost("app/GetQuizPackUpdate", async (HttpRequest request) =>
{
    if (!Authorized(request))
    {
        return Results.Unauthorized();
    }
    var body = await Body(request);
    var id = int.Parse(D(body, "UserRegisterId"));
    var score = int.Parse(D(body, "Score"));
    var calendar = new PersianCalendar();
    var now = DateTime.Now;
    var date = $"{calendar.GetYear(now)}/{calendar.GetMonth(now)}/{calendar.GetDayOfMonth(now)}";
    string rating;
    lock (state)
    {
        var user = state.Users.FirstOrDefault(u => u.UserRegisterId == id);
        if (user != null)
        {
            user.Score = score;
            user.CountCompetitionActivity = int.Parse(D(body, "CountCompetitionActivity"));
            user.LastActivityTime = date;
            user.LastFinished = DateTime.UtcNow;
        }
        rating = (state.Users.Count(u => u.Score > score) + 1).ToString();
        if (user != null)
        {
            user.Rating = rating;
        }
    }
    Print($"quiz finished by {id}: score {score}, rank {rating}");
    return ReplyJson(new { TimeAnswer = date, Rating = rating });
});

api.MapGet("app/GetCheckStart", () =>
{
    var show = ReadShow();
    if (!show.Running)
    {
        return Empty();
    }
    return ReplyJson(new
    {
        show.CompetitionsId,
        show.ChangeFollower,
        VersionApp = version,
        ApiCacheDataUsers = show.Contestants.Select(c => new { c.CompetitionUserId, c.LastName, c.ImgUrlStart, c.VideoUrl, c.ImgInformation })
    });
});

api.MapGet("app/ServiceLoop", () =>
{
    var show = ReadShow();
    if (!show.Running)
    {
        return Empty();
    }
    return ReplyJson(new
    {
        ServiceLights = show.Contestants.Select(c => new { UserId = c.CompetitionUserId, c.LightOne, c.LightTwo, c.LightThree }),
        ServiceQuestion = show.Question,
        ServiceConfig = new { show.ActiveQuestion, ActiveTurnOffLight = false, UserIdFollowerTurnOffLight = "0", TurnLightOffKeyId = "0" }
    });
});

api.MapPost("app/SendActiveFollowerAsync", async (HttpRequest request) =>
{
    if (!Authorized(request))
    {
        return Results.Unauthorized();
    }
    var body = await Body(request);
    Print($"follower {(int)body["BeforUserId"]} -> {(int)body["AfterUserId"]}");
    return Results.Ok();
});

api.MapPost("app/AddClientToServerHowAnswerAsync", async (HttpRequest request) =>
{
    if (!Authorized(request))
    {
        return Results.Unauthorized();
    }
    var id = int.Parse(D(await Body(request), "Id"));
    int count;
    lock (state)
    {
        state.Votes[id] = count = state.Votes.GetValueOrDefault(id) + 1;
    }
    Print($"vote {id} ({count})");
    return Results.Ok();
});

api.MapPost("app/LightTurnOffFollowerAsync/{id:int}", (int id) =>
{
    Print($"light off {id}");
    return Results.Ok();
});

api.MapPost("AppUser/UserAnswerTV", async (HttpRequest request) =>
{
    if (!Authorized(request))
    {
        return Results.Unauthorized();
    }
    Print($"tv answer from {D(await Body(request), "UserRegisterId")}");
    return Results.Ok();
});

api.MapPost("app/CompetitionId", () =>
{
    var show = ReadShow();
    return Results.Text(JsonSerializer.Serialize(new { CompetitionId = show.Running ? show.CompetitionsId : 0 }), "application/json");
});

api.MapPost("app/QuizTrueAnswer", async (HttpRequest request) =>
{
    var id = int.Parse(D(await Body(request), "QuizQuiestionId"));
    var question = ReadQuestions().FirstOrDefault(q => q.QuizQuestionId == id);
    return question == null ? Results.NotFound() : Reply(question.TrueAnswer);
});

app.Lifetime.ApplicationStarted.Register(() => Print("listening on " + urls));
app.Run();

class State
{
    public List<User> Users { get; } = new List<User>();
    public Dictionary<string, string> Codes { get; } = new Dictionary<string, string>();
    public HashSet<string> Tokens { get; } = new HashSet<string>();
    public Dictionary<int, int> Votes { get; } = new Dictionary<int, int>();
    public int Packs { get; set; }
}

class User
{
    public int UserRegisterId { get; set; }
    public string UserName { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    public string Province { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    public string Mobile { get; set; }
    public int Score { get; set; }
    public int CountCompetitionActivity { get; set; }
    public int LastQuizPackId { get; set; }
    public string LastActivityTime { get; set; }
    public string Rating { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    public DateTime? LastFinished { get; set; }
}


class Show
{
    public bool Running { get; set; }
    public int CompetitionsId { get; set; }
    public int ChangeFollower { get; set; }
    public BeforeStartPage BeforeStart { get; set; }
    public List<Contestant> Contestants { get; set; }
    public ServiceQuestion Question { get; set; }
    public bool ActiveQuestion { get; set; }
}

class BeforeStartPage
{
    public string Title { get; set; }
    public string Description { get; set; }
}

class Contestant
{
    public int CompetitionUserId { get; set; }
    public string LastName { get; set; }
    public string ImgUrlStart { get; set; }
    public string VideoUrl { get; set; }
    public string ImgInformation { get; set; }
    public bool LightOne { get; set; }
    public bool LightTwo { get; set; }
    public bool LightThree { get; set; }
}

