/*
 * Tests the Exchange calendar plugin against a running server. The legacy service reads a day's
 * items and refuses a wrong password. The add-timeline wizard page tests its connection by
 * refreshing a token, and on load it copies an edited timeline into its fields and into the
 * credentials it was given. A static constructor installs one process-wide certificate check, and
 * each HTTPS call these tests make depends on it.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Xunit;

/// <summary>
/// Runs against the Exchange stand-in that .ci/run starts with tests/ClientPlugins.Tests/calendar.txt,
/// user alice, password secret and refresh token refresh-1; EXCHANGE_CERTIFICATE names its certificate,
/// which these tests alone trust.
/// </summary>
public class ExchangeCalendarTests
{
    static ExchangeCalendarTests()
    {
        // If EXCHANGE_CERTIFICATE is unset or its file cannot be read, this throws, the type
        // initializer fails, and so every test in the class fails.
        var stub = new X509Certificate2(Environment.GetEnvironmentVariable("EXCHANGE_CERTIFICATE"));
        // Both sides are the certificate's SHA-1 hash in hex, so only a server presenting that
        // exact certificate passes TLS validation. Because ServicePointManager is global, the
        // check also applies to any other HTTPS request made in the process.
        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate.GetCertHashString() == stub.Thumbprint;
    }

    /// <summary>
    /// The day is midnight UTC, and the assertions convert item times with ToUniversalTime, so the
    /// machine's time zone does not change the expected 09:00 to 10:00.
    /// </summary>
    private static readonly DateTime Day = new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The same credentials instance goes to the page, the authentication and the calendar service,
    /// so a token that one of them writes is the one the others read. State is set by the
    /// initializer after the constructor has run.
    /// </summary>
    private static AddExchangeCalendarSourceTimelineViewModel Page(Office365Credentials credentials, ExchangeCalendarTimeline edited = null)
        => new AddExchangeCalendarSourceTimelineViewModel(null, null, credentials, new Office365Authentication(credentials), new Office365CalendarService(credentials), null, null)
        {
            State = new TimelineEditorWizardState { EditedTimeline = edited },
        };

    private static async Task<AddExchangeCalendarSourceTimelineViewModel> TestedPage(string refreshToken)
    {
        // The "stale" access token makes the page refresh with the given refresh token before it
        // can report success.
        var page = Page(new Office365Credentials { Token = "stale", RefreshToken = refreshToken });
        // Polls every 100 ms, at most 300 times (about 30 seconds), and stops as soon as the page
        // either succeeds or records an error. The page is returned in both cases, so the callers'
        // assertions decide the outcome.
        for (var i = 0; i < 300 && !page.IsAuthSuccess && page.Error == null; i++)
            await Task.Delay(100);
        return page;
    }

    [Fact]
    public void LegacyReadGivesTheItemsInRangeAndRefusesAWrongPassword()
    {
        var items = ExchangeCalendarService.GetCalendarItems("alice", "secret", Day, Day.AddDays(1)).ToList();

        Assert.Equal(new[] { "Design review", "Planning" }, items.Select(i => i.Subject));
        Assert.Equal((Day.AddHours(9), Day.AddHours(10)), (items[0].Start.ToUniversalTime(), items[0].End.ToUniversalTime()));
        // Mono's WCF raises the server's 401 as a WebException (.NET Framework's as a MessageSecurityException).
        var refused = Assert.ThrowsAny<Exception>(() => ExchangeCalendarService.GetCalendarItems("alice", "wrong", Day, Day.AddDays(1)));
        Assert.Contains("401", refused.Message);
    }

    [Fact]
    public async Task PageTestsTheConnectionWithARefreshedToken()
    {
        var page = await TestedPage("refresh-1");
        Assert.True(page.IsAuthSuccess, page.Error?.ToString());

        var refused = await TestedPage("unknown");
        // An unknown refresh token leaves the page failed and showing its connection status, and
        // the server's OAuth error code appears in the message.
        Assert.Equal((false, true), (refused.IsAuthSuccess, refused.ConnectionStatusVisible));
        Assert.Contains("invalid_grant", refused.Error.Message);
    }

    [Fact]
    public void PageTakesTheEditedTimeline()
    {
        var credentials = new Office365Credentials();
        var page = Page(credentials, new ExchangeCalendarTimeline { DisplayName = "Work", UpdateInterval = TimeSpan.FromHours(1), AccessToken = "access", RefreshToken = "refresh" });

        // Loading copies the edited timeline. The update interval is shown as whole seconds (1
        // hour gives "3600"), and both tokens are written into the credentials object passed to
        // Page.
        page.OnViewLoaded(false);

        Assert.Equal(("Work", "3600", "access", "refresh"), (page.Title, page.UpdateInterval, credentials.Token, credentials.RefreshToken));
    }
}
