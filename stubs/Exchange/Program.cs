// Stand-in for an Exchange server and the Office 365 sign-in, which are not rebuilt: over HTTPS with
// a certificate it makes at start (written to --certificate), it serves EWS FindItem on the
// calendar folder from --calendar (one item a line: start end subject, in UTC) to Basic
// credentials (--user, --password) or a Bearer token it issued, and an OAuth token endpoint that
// exchanges a known refresh token (--refresh-token, or one it issued) for new tokens.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;

var builder = WebApplication.CreateBuilder(args);
var settings = builder.Configuration;
var calendar = File.ReadAllLines(settings["calendar"]).Where(line => line.Trim().Length > 0).Select(line => line.Split(' ', 3))
    .Select(parts => (Start: Utc(parts[0]), End: Utc(parts[1]), Subject: parts[2])).OrderBy(item => item.Start).ToArray();
var basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(settings["user"] + ":" + settings["password"]));
var refreshTokens = new ConcurrentDictionary<string, bool> { [settings["refresh-token"]] = true };
var accessTokens = new ConcurrentDictionary<string, bool>();

using var key = RSA.Create(2048);
var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var names = new SubjectAlternativeNameBuilder();
names.AddDnsName("localhost");
names.AddIpAddress(IPAddress.Loopback);
request.CertificateExtensions.Add(names.Build());
var certificate = X509CertificateLoader.LoadPkcs12(request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)).Export(X509ContentType.Pfx), null);
File.WriteAllBytes(settings["certificate"], certificate.Export(X509ContentType.Cert));
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
var app = builder.Build();

app.MapPost("/token", async (HttpContext context) =>
{
    var form = await context.Request.ReadFormAsync();
    // Only grant_type and refresh_token are checked here, and client_id and scope are ignored,
    // whereas the Microsoft identity platform token endpoint requires a client_id.
    if (form["grant_type"] != "refresh_token" || !refreshTokens.ContainsKey(form["refresh_token"].ToString()))
        return Results.Json(new { error = "invalid_grant", error_description = "The refresh token is not known." }, statusCode: 400);

    var (accessToken, refreshToken) = (Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"));
    // Tokens issued here stay valid while the process runs, because nothing ever removes them or
    // checks the expires_in of 3600 seconds it reports, unlike the Microsoft identity platform,
    // whose access tokens stop working once their lifetime ends.
    accessTokens[accessToken] = refreshTokens[refreshToken] = true;
    return Results.Json(new { access_token = accessToken, token_type = "Bearer", expires_in = 3600, refresh_token = refreshToken });
});

XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
XNamespace m = "http://schemas.microsoft.com/exchange/services/2006/messages";
XNamespace t = "http://schemas.microsoft.com/exchange/services/2006/types";
app.MapPost("/EWS/Exchange.asmx", async (HttpContext context) =>
{
    var authorization = context.Request.Headers.Authorization.ToString();
    if (authorization != basic && !(authorization.StartsWith("Bearer ") && accessTokens.ContainsKey(authorization.Substring(7))))
    {
        context.Response.Headers.WWWAuthenticate = "Basic realm=\"Exchange\"";
        return Results.StatusCode(401);
    }

    var findItem = (await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted)).Descendants(m + "FindItem").FirstOrDefault();
    var view = findItem?.Element(m + "CalendarView");
    var error = findItem == null ? "Only FindItem is served."
        : (string)findItem.Element(m + "ParentFolderIds")?.Element(t + "DistinguishedFolderId")?.Attribute("Id") != "calendar" ? "Only the calendar folder is served."
        : view == null ? "Only a CalendarView is served." : null;
    XElement message;
    if (error != null)
    {
        message = new XElement(m + "FindItemResponseMessage", new XAttribute("ResponseClass", "Error"),
            new XElement(m + "MessageText", error), new XElement(m + "ResponseCode", "ErrorInvalidRequest"));
    }
    else
    {
        var (start, end) = (Utc((string)view.Attribute("StartDate")), Utc((string)view.Attribute("EndDate")));
        var inView = calendar.Where(item => item.Start < end && item.End > start).ToArray();
        var items = inView.Take((int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue).ToArray();
        message = new XElement(m + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
            new XElement(m + "ResponseCode", "NoError"),
            new XElement(m + "RootFolder", new XAttribute("TotalItemsInView", items.Length), new XAttribute("IncludesLastItemInRange", items.Length == inView.Length),
                new XElement(t + "Items", items.Select(item => new XElement(t + "CalendarItem",
                    new XElement(t + "Subject", item.Subject), new XElement(t + "Start", item.Start), new XElement(t + "End", item.End))))));
    }

    var envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", soap),
        new XElement(soap + "Body", new XElement(m + "FindItemResponse", new XElement(m + "ResponseMessages", message))));
    return Results.Text(envelope.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
});

app.Run();

static DateTime Utc(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
