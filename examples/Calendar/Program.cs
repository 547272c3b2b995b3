// Reads an Exchange calendar through the legacy EWS call and prints its items: user, password,
// from, to. EXCHANGE_EWS_URL points the call at a server; EXCHANGE_CERTIFICATE names one more
// certificate to trust (the Exchange stand-in's), for this example only.
using System;
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

var certificateFile = Environment.GetEnvironmentVariable("EXCHANGE_CERTIFICATE");
if (certificateFile != null)
{
    var trusted = new X509Certificate2(certificateFile);
    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors)
        => errors == SslPolicyErrors.None || certificate.GetCertHashString() == trusted.Thumbprint;
}

DateTime Utc(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
foreach (var item in ExchangeCalendarService.GetCalendarItems(args[0], args[1], Utc(args[2]), Utc(args[3])))
    Console.WriteLine($"{item.Start.ToUniversalTime():u} {item.End.ToUniversalTime():u} {item.Subject}");
