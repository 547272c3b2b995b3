/*
 * The EWS client: the types and members of the client generated from the service description that
 * ExchangeCalendarService uses, with the EWS message and type namespaces and the FindItem action.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Exchange365WS
{
    /// <summary>
    /// Namespace URIs shared by the attributes below. Message wrappers use Messages, schema types
    /// use Types, and the SOAP action is built from Messages.
    /// </summary>
    internal static class Ews
    {
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    /// <summary>
    /// WCF service contract with a single operation; the client class below implements it by
    /// forwarding to its channel.
    /// </summary>
    [ServiceContract(Namespace = Ews.Messages)]
    public interface ExchangeServicePortType
    {
        /// <summary>
        /// The action is the messages namespace plus "/FindItem", and ReplyAction "*" accepts a
        /// reply with any action. XmlSerializerFormat sends the bodies through XmlSerializer, so
        /// the Xml* attributes on the types below decide the wire shape.
        /// </summary>
        [OperationContract(Action = Ews.Messages + "/FindItem", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        FindItemResponse FindItem(FindItemRequest request);
    }

    /// <summary>
    /// Built from a binding and address given by the caller, who must also close or abort it, as
    /// Office365CalendarService does.
    /// </summary>
    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Each call goes through the ClientBase channel, so headers set on an
        /// OperationContextScope around InnerChannel reach the HTTP request.
        /// </summary>
        public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
    }

    /// <summary>
    /// Unwrapped: DateTimePrecision goes out as a SOAP header, and the FindItem element is the body
    /// itself rather than being nested in an operation wrapper.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class FindItemRequest
    {
        [MessageHeader(Namespace = Ews.Types)]
        public DateTimePrecisionType DateTimePrecision;

        [MessageBodyMember(Namespace = Ews.Messages)]
        [XmlElement(Namespace = Ews.Messages)]
        public FindItemType FindItem;

        /// <summary>
        /// Parameterless constructor for the serializer.
        /// </summary>
        public FindItemRequest()
        {
        }

        /// <summary>The impersonation, security context, culture, server version and time zone headers are left out when null, as the call passes them.</summary>
        public FindItemRequest(object exchangeImpersonation, object serializedSecurityContext, object mailboxCulture, object requestServerVersion,
            DateTimePrecisionType dateTimePrecision, object timeZoneContext, FindItemType findItem)
        {
            // Only these two of the seven arguments are stored.
            DateTimePrecision = dateTimePrecision;
            FindItem = findItem;
        }
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemResponse
    {
        /// <summary>
        /// Name maps the XML element FindItemResponse onto a field called FindItemResponse1,
        /// because a member cannot share its class's name.
        /// </summary>
        [MessageBodyMember(Name = "FindItemResponse", Namespace = Ews.Messages)]
        [XmlElement("FindItemResponse", Namespace = Ews.Messages)]
        public FindItemResponseType FindItemResponse1;
    }

    [XmlType(Namespace = Ews.Messages)]
    public class FindItemType
    {
        /// <summary>
        /// Order fixes the element sequence: ItemShape, then the view, then ParentFolderIds.
        /// </summary>
        [XmlElement(Order = 0)]
        public ItemResponseShapeType ItemShape;

        /// <summary>
        /// A field typed object with a single XmlElement choice, so only a CalendarViewType is
        /// serialised here, under the name CalendarView.
        /// </summary>
        [XmlElement("CalendarView", typeof(CalendarViewType), Order = 1)]
        public object Item;

        /// <summary>
        /// Serialised as a ParentFolderIds element holding DistinguishedFolderId children in the
        /// types namespace; no other BaseFolderIdType subclass has a mapping here.
        /// </summary>
        [XmlArray(Order = 2)]
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Ews.Types)]
        public BaseFolderIdType[] ParentFolderIds;

        /// <summary>
        /// Written as an attribute; its default value is Shallow.
        /// </summary>
        [XmlAttribute]
        public ItemQueryTraversalType Traversal;
    }

    [XmlType(Namespace = Ews.Types)]
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape;
    }

    [XmlType(Namespace = Ews.Types)]
    public class CalendarViewType
    {
        /// <summary>
        /// Written only when MaxEntriesReturnedSpecified is true, following XmlSerializer's
        /// *Specified convention; otherwise the attribute is left out.
        /// </summary>
        [XmlAttribute]
        public int MaxEntriesReturned;

        [XmlIgnore]
        public bool MaxEntriesReturnedSpecified;

        /// <summary>
        /// DateTime attributes are written in xs:dateTime form, and the value's Kind decides
        /// whether an offset, a Z or nothing follows the time.
        /// </summary>
        [XmlAttribute]
        public DateTime StartDate;

        [XmlAttribute]
        public DateTime EndDate;
    }

    /// <summary>
    /// XmlInclude lets the serializer accept the DistinguishedFolderIdType subclass wherever the
    /// base type is declared.
    /// </summary>
    [XmlType(Namespace = Ews.Types)]
    [XmlInclude(typeof(DistinguishedFolderIdType))]
    public abstract class BaseFolderIdType
    {
    }

    [XmlType(Namespace = Ews.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        [XmlAttribute]
        public DistinguishedFolderIdNameType Id;
    }

    [XmlType(Namespace = Ews.Messages)]
    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    [XmlType(Namespace = Ews.Messages)]
    public class ArrayOfResponseMessagesType
    {
        /// <summary>
        /// Only FindItemResponseMessage elements are read into this array, each as a
        /// FindItemResponseMessageType.
        /// </summary>
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
        public ResponseMessageType[] Items;
    }

    [XmlType(Namespace = Ews.Messages)]
    [XmlInclude(typeof(FindItemResponseMessageType))]
    public class ResponseMessageType
    {
        public string MessageText;

        public string ResponseCode;

        /// <summary>
        /// The enum names Success, Warning and Error are the XML values of this attribute.
        /// </summary>
        [XmlAttribute]
        public ResponseClassType ResponseClass;
    }

    [XmlType(Namespace = Ews.Messages)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder;
    }

    [XmlType(Namespace = Ews.Messages)]
    public class FindItemParentType
    {
        /// <summary>
        /// The Items element in the types namespace is read as ArrayOfRealItemsType; Item stays
        /// null when the response has none.
        /// </summary>
        [XmlElement("Items", typeof(ArrayOfRealItemsType), Namespace = Ews.Types)]
        public object Item;
    }

    [XmlType(Namespace = Ews.Types)]
    public class ArrayOfRealItemsType
    {
        /// <summary>
        /// Only CalendarItem elements are mapped, so XmlSerializer skips other item kinds in the
        /// response.
        /// </summary>
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        public ItemType[] Items;
    }

    [XmlType(Namespace = Ews.Types)]
    [XmlInclude(typeof(CalendarItemType))]
    public class ItemType
    {
        public string Subject;
    }

    [XmlType(Namespace = Ews.Types)]
    public class CalendarItemType : ItemType
    {
        /// <summary>
        /// Start and End keep their default DateTime value when the element is absent.
        /// </summary>
        public DateTime Start;

        public DateTime End;
    }

    /// <summary>
    /// Enum member names are the XML values, so the lowercase calendar is written as it stands.
    /// </summary>
    [XmlType(Namespace = Ews.Types)]
    public enum DistinguishedFolderIdNameType { calendar }

    [XmlType(Namespace = Ews.Types)]
    public enum ItemQueryTraversalType { Shallow, SoftDeleted, Associated }

    [XmlType(Namespace = Ews.Types)]
    public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }

    [XmlType(Namespace = Ews.Types)]
    public enum DateTimePrecisionType { Seconds, Milliseconds }

    [XmlType(Namespace = Ews.Types)]
    public enum ResponseClassType { Success, Warning, Error }
}
