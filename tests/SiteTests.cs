/*
 * Drives the running site over plain HTTP and checks the returned HTML or text by substring.
 * SiteClient's HttpClient does not follow redirects, so tests read the Location header of a
 * redirect instead of the page it leads to. Employee tests save rows under random names from
 * NewName and look up their ids in the list at "/" through ListedId, so rows left by earlier runs
 * don't disturb them. Expected strings such as "&#39;&#39;" are the HTML-encoded form of what the
 * page displays.
 */
using System.Text.RegularExpressions;
using Xunit;

// Requests to the site that ../run.sh test builds and starts on 127.0.0.1:8080.
public abstract class SiteClient {
    /// <summary>
    /// xUnit builds a new test class instance for each test, so each test gets its own client.
    /// </summary>
    readonly HttpClient client = new(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8080") };

    /// <summary>
    /// GetStringAsync throws on a status outside 2xx, redirects included, so Get only suits pages
    /// that answer with success.
    /// </summary>
    protected Task<string> Get(string path) => client.GetStringAsync(path);
    protected Task<HttpResponseMessage> Post(string path, params (string Key, string Value)[] fields) =>
        client.PostAsync(path, new FormUrlEncodedContent(fields.Select(f => KeyValuePair.Create(f.Key, f.Value))));
    /// <summary>
    /// The "N" format gives 32 hex digits without dashes, so this yields names like "Emp3f2a9c1b"
    /// that another test is unlikely to reuse.
    /// </summary>
    protected static string NewName() => "Emp" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// The name goes into the pattern unescaped, which works because NewName gives only letters and
    /// digits. If no row matches, Groups[1].Value is empty and int.Parse throws, so a call also
    /// asserts that the employee is listed.
    /// </summary>
    protected async Task<int> ListedId(string name) =>
        int.Parse(Regex.Match(await Get("/"), $"<tr><td>(\\d+)</td><td>{name}</td>").Groups[1].Value);
}

public class SiteTests : SiteClient {
    [Fact]
    public async Task GreetingFollowsTheHour() =>
        Assert.Contains(DateTime.Now.Hour < 12 ? "Good morning" : "Good afternoon", await Get("/Home/Index"));

    [Fact]
    public async Task RsvpFormListsTheGuestsAndThanksAReply() {
        var form = await Get("/Home/RsvpForm");
        foreach (var text in new[] { "Alex Morgan, alex@mail.example", "Robin Hale, robin@mail.example", "Jamie Fowler: 5550100002", "name=\"WillAttend\"" })
            Assert.Contains(text, form);
        var reply = await Post("/Home/RsvpForm", ("Name", "Kim"), ("Email", "kim@mail.example"), ("WillAttend", "true"));
        Assert.Contains("Thank you, Kim!", await reply.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task RsvpFormShowsAValueThatDoesNotBindAgain() {
        // "abc" cannot bind to WillAttend, so the form comes back with a model error and without
        // the thanks.
        var page = await (await Post("/Home/RsvpForm", ("Name", "Kim"), ("WillAttend", "abc"))).Content.ReadAsStringAsync();
        Assert.Contains("is not valid for WillAttend", page);
        Assert.DoesNotContain("Thank you", page);
    }

    [Fact]
    public async Task TextActionsAnswer() {
        Assert.Equal("We have sucessfully called this Html Method", await Get("/Register/Html"));
        Assert.Equal("Called RegisterAction method 'MVCSample.Register' ", await Get("/Register2/RegisterAction"));
    }

    [Fact]
    public async Task ExistingFilesAreServedAsTheyAre() =>
        Assert.Contains("g-recaptcha-response", await Get("/stubs/recaptcha/api.js"));

    [Fact]
    public async Task Register2CreateSavesEmployeesWithTheNextIds() {
        string first = NewName(), second = NewName();
        // A successful create redirects to "/"; with no redirect, Location is null and ?. lets
        // Equal fail instead of throwing.
        Assert.Equal("/", (await Post("/Register2/Create", ("Name", first), ("Address", "1 Road"), ("City", "Oslo"))).Headers.Location?.OriginalString);
        await Post("/Register2/Create", ("Name", second), ("City", "Rome"));
        // Ids are expected to be consecutive, e.g. 41 then 42, which holds only if nothing else is
        // saved between the two posts.
        Assert.Equal(await ListedId(first) + 1, await ListedId(second));
        // The second employee had no Address, so this cell pair can only come from the first one.
        Assert.Contains("<td>1 Road</td><td>Oslo</td>", await Get("/"));
    }

    [Fact]
    public async Task Register2CreateWithoutNameSavesNothing() {
        var address = NewName();
        // Leaving out Name entirely gives the form back.
        var page = await (await Post("/Register2/Create", ("Address", address))).Content.ReadAsStringAsync();
        Assert.Contains("name=\"Name\"", page);
        // An empty Name gives the binder's "The value '' is invalid." message, while the entered
        // address stays in the field.
        page = await (await Post("/Register2/Create", ("Name", ""), ("Address", address))).Content.ReadAsStringAsync();
        Assert.Contains("The value &#39;&#39; is invalid.", page);
        Assert.Contains($"value=\"{address}\"", page);
        Assert.DoesNotContain(address, await Get("/"));
    }

    [Fact]
    public async Task DetailsEditAndDeletePagesOfBothControllers() {
        var name = NewName();
        await Post("/Register2/Create", ("Name", name));
        var id = await ListedId(name);
        foreach (var controller in new[] { "Register", "Register2" }) {
            Assert.Contains($"<dd>{name}</dd>", await Get($"/{controller}/Details/{id}"));
            foreach (var action in new[] { "Edit", "Delete" }) {
                Assert.Contains("<form", await Get($"/{controller}/{action}/{id}"));
                // Posting to Edit and Delete with no fields is still expected to redirect to "/".
                Assert.Equal("/", (await Post($"/{controller}/{action}/{id}")).Headers.Location?.OriginalString);
            }
        }
    }

    [Fact]
    public async Task RegisterCreateSavesBehindTheCaptcha() {
        Assert.Contains("class=\"g-recaptcha\"", await Get("/Register/Create"));
        var name = NewName();
        var reply = await Post("/Register/Create", ("Name", name), ("City", "Bern"), ("g-recaptcha-response", "ticked"));
        // Unlike Register2, a successful create here redirects back to the create page.
        Assert.Equal("/Register/Create", reply.Headers.Location?.OriginalString);
        // Used only for its throw when the name is not listed.
        await ListedId(name);
        reply = await Post("/Register/Create", ("Name", ""), ("g-recaptcha-response", "ticked"));
        Assert.Contains("The value &#39;&#39; is invalid.", await reply.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task RegisterCreateRefusesAnEmptyCaptchaToken() {
        var name = NewName();
        var reply = await Post("/Register/Create", ("Name", name), ("g-recaptcha-response", ""));
        // An empty token gives a plain text reply and nothing is saved.
        Assert.Equal("You have put wrong Captcha,Please ensure the authenticity !!!", await reply.Content.ReadAsStringAsync());
        Assert.DoesNotContain(name, await Get("/"));
    }
}

// Run by ../run.sh test after it has stopped the captcha stand-in.
public class CaptchaDownTests : SiteClient {
    [Fact]
    public async Task RegisterCreateShowsTheErrorPage() {
        // With the captcha service unreachable, a filled-in token leads to the site's error page.
        var reply = await Post("/Register/Create", ("Name", NewName()), ("g-recaptcha-response", "ticked"));
        Assert.Contains("<h1>Error</h1>", await reply.Content.ReadAsStringAsync());
    }
}
