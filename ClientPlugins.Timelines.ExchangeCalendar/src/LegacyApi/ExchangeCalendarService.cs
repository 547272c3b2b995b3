/*
 * Fetches calendar items from an Exchange Web Services endpoint over SOAP with HTTP Basic
 * authentication. The public overload builds a transport-secured client from a username and
 * password and a date-range view that asks for at most 100 entries. It then passes both to the
 * internal overload, which runs a shallow FindItem on the calendar folder and turns the first
 * response message into calendar items or an exception. The client is closed on success and
 * aborted on any exception before that exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Exchange365WS;


namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        /// <summary>The EWS address; the setting EXCHANGE_EWS_URL points it elsewhere.</summary>
        internal static Uri EwsAddress => new Uri(Environment.GetEnvironmentVariable("EXCHANGE_EWS_URL") ?? "https://webmail.example/EWS/Exchange.asmx");

        /// <summary>
        /// Returns the items the server reports for the from–to window; service and transport
        /// errors reach the caller unchanged.
        /// </summary>
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username,string password, DateTime from, DateTime to)
        {
            // Transport mode requires an HTTPS address, and the username and password travel as
            // HTTP Basic credentials over that channel.
            var clientBindingConfiguration = new BasicHttpBinding {Security = {Mode = BasicHttpSecurityMode.Transport, Transport = {ClientCredentialType = HttpClientCredentialType.Basic}}};
            var endpointAddress = new EndpointAddress(EwsAddress, new AddressHeader[0]);
            var exchangeServicePortTypeClient = new ExchangeServicePortTypeClient(clientBindingConfiguration, endpointAddress);

            exchangeServicePortTypeClient.ClientCredentials.UserName.UserName = username;
            exchangeServicePortTypeClient.ClientCredentials.UserName.Password = password;

            var calendarView = new CalendarViewType
            {
                StartDate = from,
                EndDate = to,
                MaxEntriesReturned = 100,
                MaxEntriesReturnedSpecified = true
            };

            try
            {
                var calendarItems = GetCalendarItems(exchangeServicePortTypeClient, calendarView);
                // Close runs only after the response has been received and converted, so the
                // returned sequence does not need the open client.
                exchangeServicePortTypeClient.Close();
                return calendarItems;
            }
            catch
            {
                // Abort is used instead of Close after a failure, since Close on a faulted channel
                // can itself throw and hide the original exception.
                exchangeServicePortTypeClient.Abort();
                throw;
            }
        }

        internal static IEnumerable<CalendarItemType> GetCalendarItems(ExchangeServicePortTypeClient client, CalendarViewType calendarView)
        {
            var findItemType = new FindItemType
            {
                ParentFolderIds = new BaseFolderIdType[1]
                {
                    new DistinguishedFolderIdType()
                }
            };

            // Sets the calendar folder name on the single folder id created above.
            foreach (var parentFolderId in findItemType.ParentFolderIds)
            {
                ((DistinguishedFolderIdType)parentFolderId).Id = DistinguishedFolderIdNameType.calendar;
            }

            // Shallow traversal lists only items directly in the calendar folder, and
            // AllProperties requests the full default property set of each item.
            findItemType.Traversal = ItemQueryTraversalType.Shallow;
            findItemType.ItemShape = new ItemResponseShapeType
            {
                BaseShape = DefaultShapeNamesType.AllProperties
            };

            // A CalendarViewType as the view makes the server expand recurring meetings into
            // separate occurrences within StartDate and EndDate.
            findItemType.Item = calendarView;

            // The null arguments are left unset; only the date-time precision and the FindItem
            // body are passed.
            var findItemRequest = new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, findItemType);

            var findItemResponse = client.FindItem(findItemRequest);

            // Only the first response message is checked, matching the single folder requested;
            // any class other than Success, warnings included, becomes an exception carrying the
            // server's code and text.
            if (findItemResponse.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
            {
                throw new Exception($"ErrorCode = {findItemResponse.FindItemResponse1.ResponseMessages.Items[0].ResponseCode}, ErrorMessageText = {findItemResponse.FindItemResponse1.ResponseMessages.Items[0].MessageText}");
            }

            var arrayOfRealItemsType = (ArrayOfRealItemsType)((FindItemResponseMessageType)findItemResponse.FindItemResponse1.ResponseMessages.Items[0]).RootFolder.Item;
            // When no items match, Items is null, and the method returns an empty array instead.
            return arrayOfRealItemsType.Items == null ? new CalendarItemType[0] : arrayOfRealItemsType.Items.Cast<CalendarItemType>();
        }
    }
}
