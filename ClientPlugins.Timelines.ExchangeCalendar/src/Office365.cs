/*
 * Holds the Office 365 calendar timeline's settings and the two services that use its tokens.
 * Office365Credentials is the shared state: it is filled from a timeline's stored tokens,
 * Office365Authentication replaces those tokens with ones from the token address, and
 * Office365CalendarService sends the current access token as a bearer header on an EWS FindItem
 * call. Both services must be given the same credentials object for a refresh to reach the
 * calendar call. A refresh has to finish before a call that needs the new token.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Exchange365WS;
using Finkit.ManicTime.Plugins;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarTimelineType
    {
        public const string Id = "ClientPlugins.Timelines.ExchangeCalendar";
    }

    /// <summary>
    /// The tokens and colour stored with a calendar timeline; the colour is held as an int.
    /// </summary>
    public class ExchangeCalendarTimeline : Timeline
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public int Color { get; set; }
    }

    /// <summary>The Office 365 tokens: Token is the access token that EWS takes.</summary>
    public class Office365Credentials
    {
        public string Token { get; set; }
        public string RefreshToken { get; set; }

        /// <summary>
        /// Copies the values rather than linking to the timeline, so later changes to the timeline
        /// are not seen until this runs again.
        /// </summary>
        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            Token = timeline.AccessToken;
            RefreshToken = timeline.RefreshToken;
        }
    }

    public class Office365Authentication
    {
        private readonly Office365Credentials _credentials;

        public Office365Authentication(Office365Credentials credentials) => _credentials = credentials;

        /// <summary>The sign-in's token address; the setting EXCHANGE_TOKEN_URL points it elsewhere.</summary>
        public static string TokenAddress => Environment.GetEnvironmentVariable("EXCHANGE_TOKEN_URL") ?? "https://login.microsoftonline.com/common/oauth2/v2.0/token";

        /// <summary>Exchanges the refresh token for new tokens (the OAuth refresh-token grant); a refusal throws.</summary>
        public async Task RefreshTokenSilentlyAsync()
        {
            byte[] body;
            // UploadValuesTaskAsync posts the values form-encoded and returns the raw response
            // body.
            using (var client = new WebClient())
            {
                try
                {
                    body = await client.UploadValuesTaskAsync(TokenAddress, new NameValueCollection
                    {
                        ["grant_type"] = "refresh_token",
                        ["refresh_token"] = _credentials.RefreshToken,
                    }).ConfigureAwait(false);
                }
                catch (WebException e) when (e.Response != null)
                {
                    // Only errors that carry an HTTP response are caught here, wrapped with the
                    // server's reply text. Failures with no response, such as a lost connection,
                    // propagate as the original WebException.
                    throw new InvalidOperationException("The token refresh was refused: " + new StreamReader(e.Response.GetResponseStream()).ReadToEnd(), e);
                }
            }

            // The body is JSON; only access_token and refresh_token are read, and any other fields
            // are ignored.
            var tokens = (TokenResponse)new DataContractJsonSerializer(typeof(TokenResponse)).ReadObject(new MemoryStream(body));
            _credentials.Token = tokens.AccessToken;
            // When the reply has no refresh_token, the old one is kept so the next refresh can
            // still use it.
            _credentials.RefreshToken = tokens.RefreshToken ?? _credentials.RefreshToken;
        }

        [DataContract]
        private class TokenResponse
        {
            [DataMember(Name = "access_token")]
            public string AccessToken;

            [DataMember(Name = "refresh_token")]
            public string RefreshToken;
        }
    }

    public class Office365CalendarService
    {
        private readonly Office365Credentials _credentials;

        public Office365CalendarService(Office365Credentials credentials) => _credentials = credentials;

        /// <summary>The legacy call's EWS FindItem, authorised by the access token instead of a password.</summary>
        public Task<IEnumerable<CalendarItemType>> GetCalendarItems(DateTime from, DateTime to) => Task.Run(() =>
        {
            // A new client is made for each call, using HTTPS transport security with no WCF-level
            // credentials; the token travels in the HTTP header instead.
            var client = new ExchangeServicePortTypeClient(new BasicHttpBinding(BasicHttpSecurityMode.Transport), new EndpointAddress(ExchangeCalendarService.EwsAddress));
            // The scope points OperationContext.Current at this channel, so the message property
            // set below is attached to requests sent inside it.
            using (new OperationContextScope(client.InnerChannel))
            {
                var request = new HttpRequestMessageProperty();
                // The token is read at call time, so one refreshed before the call is the one
                // used.
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + _credentials.Token;
                OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = request;
                // Asks for at most 100 items; without MaxEntriesReturnedSpecified the limit would
                // not be written at all.
                var calendarView = new CalendarViewType { StartDate = from, EndDate = to, MaxEntriesReturned = 100, MaxEntriesReturnedSpecified = true };
                try
                {
                    // ToList runs the whole query inside the scope and the try, so failures are
                    // caught here rather than later during enumeration.
                    var calendarItems = (IEnumerable<CalendarItemType>)ExchangeCalendarService.GetCalendarItems(client, calendarView).ToList();
                    // Close runs only after success. On any exception the catch aborts the channel
                    // instead, because closing a faulted channel throws.
                    client.Close();
                    return calendarItems;
                }
                catch
                {
                    client.Abort();
                    throw;
                }
            }
        });
    }
}

namespace ClientPlugins.Timelines.ExchangeCalendar.Properties
{
    public static class TranslationKey
    {
        public const string ExchangeCalendar = nameof(ExchangeCalendar);
    }
}
