/*
 * Implements a CalDAV client on top of a WebDAV client base class. It holds one calendar item's
 * fields as state: VEVENT, VTODO, VJOURNAL or VFREEBUSY properties, alarms, recurrence, time zone
 * and custom properties. It turns them into iCalendar text for upload and builds the XML bodies
 * for MKCALENDAR, calendar-query and free-busy-query requests. Responses go back into the same
 * fields: iCalendar lines are rewritten as XML, loaded into a lenient DOM reader and read
 * component by component, with an EventDetails callback per component. A cached calendar text,
 * plus saved copies of the list-valued fields, lets unchanged data be sent again verbatim; most
 * field setters empty that cache so the text is rebuilt.
 */
using System;
using System.Net.Sockets;
using Support;
using Asn1Codec;

namespace Asn1Codec {
/// <summary>
/// The item fields below are overwritten by every parse, so after a query that returns several
/// items they hold whatever the last parsed component set.
/// </summary>
internal class CalDavClient : DavClient {
    /// <summary>
    /// Set through the DebugTrace option. When true, ParseCalendar echoes the converted XML through
    /// OnData with direction 0, and each component's raw text is passed to EventDetails instead of
    /// the whole calendar data.
    /// </summary>
    internal bool debugTrace;
    public const string DefaultVersion = "2.0";
    private const string DefaultProductId = "Example Vendor IPWorks CALDAV/S Component - www.vendor.example";
    /// <summary>
    /// Parse mode that reads only the first component found, trying VEVENT, VTODO, VJOURNAL and
    /// VFREEBUSY in that order.
    /// </summary>
    private const int ParseSingleComponent = 0;
    /// <summary>
    /// Parse mode that walks every child of VCALENDAR and raises EventDetails for each recognized
    /// component.
    /// </summary>
    private const int ParseAllComponents = 1;

    /// <summary>
    /// Null when the owner does not implement ICalendarEvents; every Raise, Fire and On method here
    /// checks for null, so callbacks then do nothing.
    /// </summary>
    private ICalendarEvents events;
    // Defines types of events.
    public const int EventTypeVEvent = 0;
    public const int EventTypeVTodo = 1;
    public const int EventTypeVJournal = 2;
    public const int EventTypeVFreeBusy = 3;
    /// <summary>
    /// Used only as a query filter value: SetEventType rejects 4, and BuildCalendarQueryBody leaves
    /// out the inner comp-filter when the filter type equals this.
    /// </summary>
    public const int EventTypeAll = 4;
    public const int EventTypeCount = 5;

    /// <summary>
    /// Default DAV prefix; GetDavPrefix returns "D:" unless another non-empty prefix is registered
    /// for the DAV namespace.
    /// </summary>
    private const string DavNamespacePrefix = "D";
    private const string CalDavNamespacePrefix = "C";
    private const string CalDavNamespaceUri = "urn:ietf:params:xml:ns:caldav";

    /// <summary>
    /// EnsureClientBinding recreates this if it is null and attaches it to this instance before
    /// each public request method runs.
    /// </summary>
    private CalendarComponentBinding clientBinding = new CalendarComponentBinding();
    /// <summary>
    /// Query filter whose general-purpose getters are reused: Location and Url give the time range,
    /// Summary and Description the recurrence range, Name and Value the alarm range, Category a UID
    /// text match, parameter text the property filters, and Organizer raw XML appended after the
    /// filter.
    /// </summary>
    private ExtendedProperty calendarFilter = new ExtendedProperty();
    private string serverProductId;
    private string serverVersion;
    private string productId;
    private string displayName;
    private string descriptionLanguage;
    private string maxDateTime;
    private string minDateTime;
    private string supportedContentType;
    private string version;
    private string calendarData;
    private int maxInstances;
    private int maxAttendeesPerInstance;
    private int maxResourceSize;
    private bool expandRecurringEvents;
    /// <summary>
    /// Current time zone, written into uploaded calendars and the MKCALENDAR body; parsed from each
    /// loaded calendar.
    /// </summary>
    private TimeZoneComponent timeZone = new TimeZoneComponent();
    /// <summary>
    /// Saved copy used by IsCalendarSnapshotCurrent to detect time-zone edits after a snapshot was
    /// taken.
    /// </summary>
    private TimeZoneComponent savedTimeZone = new TimeZoneComponent();
    private Support.ObjectList alarms = new Support.ObjectList();
    private Support.ObjectList freeBusyEntries = new Support.ObjectList();
    private Support.ObjectList customProperties = new Support.ObjectList();
    /// <summary>
    /// The saved lists below hold CloneFrom/FromObject results taken when the snapshot was saved,
    /// and are compared item by item against the live lists.
    /// </summary>
    private Support.ObjectList savedAlarms = new Support.ObjectList();
    private Support.ObjectList savedFreeBusyEntries = new Support.ObjectList();
    private Support.ObjectList savedCustomProperties = new Support.ObjectList();
    /// <summary>
    /// Calendar text last loaded by SetCalendarData or PutCalendar; empty means the next upload or
    /// export is rebuilt from the fields.
    /// </summary>
    private string cachedCalendar = "";
    /// <summary>
    /// Accumulates output across the StartCalendar, BuildEvent and EndCalendar option queries in
    /// ApplyOption.
    /// </summary>
    private TextBuilder2 calendarBuilder = new TextBuilder2();
    private string attendees;
    private string categories;
    private string classification;
    private string completed;
    private string created;
    private string description;
    private string dtEnd;
    private string lastModified;
    private string location;
    private string organizer;
    /// <summary>
    /// Recurrence data stored in an EventFields object with reused getters: Uid is RDATE, Summary
    /// the comma-separated EXDATE list, Url the EXDATE parameter list, Description EXRULE, Category
    /// RECURRENCE-ID and Organizer RRULE.
    /// </summary>
    private EventFields recurrence = new EventFields();
    private EventFields savedRecurrence = new EventFields();
    private string responseStatus;
    private string url;
    private string etag;
    private string dtStart;
    private string eventStatus;
    private string summary;
    private string dtStamp;
    private string transparency;
    private string uid;
    private string duration;
    private string due;
    private int eventType;
    private int sequence;
    private int priority;
    /// <summary>
    /// Codes used with MailException and OnStatus by this class.
    /// </summary>
    public const int ErrorInvalidValue = 222;
    public const int ErrorUnrecognizedResponse = 700;
    public const int ErrorCalendarEmpty = 701;
    public const int ErrorNotSupported = 702;
    public const int ErrorResponseMissing = 703;
    public const int ErrorInvalidRequest = 704;
    /// <summary>
    /// A MailException thrown by Reset is discarded, so construction still completes.
    /// </summary>
    public CalDavClient(Object owner, Object context) : base(owner, context) {
        if (owner is ICalendarEvents) {
            events = (ICalendarEvents) (owner);
        }
        try {
            Reset();
        }
        catch (MailException) {
        }
    }
    public void RaiseFreeBusy(string busyType, string freeBusy) {
        if (events != null) {
            events.FireFreeBusy(busyType, freeBusy);
        }
    }
    public void RaiseEventDetails(string resourceUrl, string status, string eTag, string data) {
        if (events != null) {
            events.FireEventDetails(resourceUrl, status, eTag, data);
        }
    }
    public override void OnError(int code, string message) {
        if (events != null) {
            events.FireError(code, message);
        }
    }
    /// <summary>
    /// The progress value comes from ProgressTrackers indexed by direction, so direction must be a
    /// valid index there; the base handler runs after the owner is notified.
    /// </summary>
    public override void OnData(int direction, long bytesTransferred, byte[] text) {
        if (events != null) {
            events.FireTransfer(direction, bytesTransferred, ProgressTrackers[direction].ComputeProgress(bytesTransferred), text);
        }
        base.OnData(direction, bytesTransferred, text);
    }
    /// <summary>
    /// Only the event name, status code and description reach the owner; detail is not passed on.
    /// </summary>
    public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string detail) {
        if (events != null) {
            events.FireConnectionStatus(connectionEvent, statusCode, description);
        }
    }
    public override void RaiseConnected(int statusCode, string description) {
        if (events != null) {
            events.FireConnected(statusCode, description);
        }
    }
    /// <summary>
    /// Headers are not forwarded while nestedRequest is set, so inner requests do not report their
    /// headers to the owner.
    /// </summary>
    public override void FireHeader(string field, string value) {
        if (events != null && nestedRequest == null) {
            events.FireHeader(field, value);
        }
    }
    public override void FireRedirect(string location, bool[] accept) {
        if (events != null) {
            events.FireRedirect(location, accept);
        }
    }
    public override void FireStatus(string httpVersion, int statusCode, string description) {
        if (events != null) {
            events.FireStatus(httpVersion, statusCode, description);
        }
    }
    public override void OnProgress(int direction) {
        if (events != null) {
            events.FireStartTransfer(direction);
        }
    }
    public override void OnFinished(int direction) {
        if (events != null) {
            events.FireEndTransfer(direction);
        }
    }
    /// <summary>
    /// Like FireHeader, cookies from a nested request are not forwarded.
    /// </summary>
    public override void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
        if (events != null && nestedRequest == null) {
            events.FireSetCookie(name, value, expires, domain, path, secure);
        }
    }
    /// <summary>
    /// The base class handles the disconnect before the owner is told about it.
    /// </summary>
    public override void RaiseDisconnected(int statusCode, string description) {
        base.RaiseDisconnected(statusCode, description);
        if (events != null) {
            events.FireDisconnected(statusCode, description);
        }
    }
    public override void RaiseLog(int logLevel, string message, string logType) {
        if (events != null) {
            events.FireLog(logLevel, message, logType);
        }
    }
    /// <summary>
    /// SetClientBinding can store null, so the binding is recreated here if needed; it is attached
    /// only when it is not already bound to this instance.
    /// </summary>
    private void EnsureClientBinding() {
        if (clientBinding == null) {
            clientBinding = new CalendarComponentBinding();
        }
        if (clientBinding.GetComponent() != this) {
            clientBinding.Attach(this);
        }
    }
    public CalendarComponentBinding GetClientBinding() {
        return clientBinding;
    }
    public ExtendedProperty GetCalendarFilter() {
        return calendarFilter;
    }
    public EventFields GetRecurrence() {
        return recurrence;
    }
    public TimeZoneComponent GetTimeZone() {
        return timeZone;
    }
    public Support.ObjectList GetAlarms() {
        return alarms;
    }
    public Support.ObjectList GetCustomProperties() {
        return customProperties;
    }
    public Support.ObjectList GetFreeBusyEntries() {
        return freeBusyEntries;
    }
    /// <summary>
    /// The reference setters here do not empty cachedCalendar, but IsCalendarSnapshotCurrent still
    /// compares recurrence, time zone, alarms and custom properties, so replacing those still makes
    /// the cached text stale.
    /// </summary>
    public void SetClientBinding(CalendarComponentBinding value) {
        clientBinding = value;
    }
    public void SetCalendarFilter(ExtendedProperty value) {
        calendarFilter = value;
    }
    public void SetRecurrence(EventFields value) {
        recurrence = value;
    }
    public void SetTimeZone(TimeZoneComponent value) {
        timeZone = value;
    }
    public void SetAlarms(Support.ObjectList value) {
        alarms = value;
    }
    public void SetCustomProperties(Support.ObjectList value) {
        customProperties = value;
    }
    public string GetDisplayName() {
        return displayName;
    }
    public string GetProductId() {
        return productId;
    }
    /// <summary>
    /// Display name and product id do not touch the cached calendar text.
    /// </summary>
    public void SetDisplayName(string value) {
        displayName = value;
    }
    public void SetProductId(string value) {
        productId = value;
    }
    /// <summary>
    /// Accepts 0 to 3 only. For example SetEventType(4), which is EventTypeAll, throws
    /// ErrorInvalidValue; an accepted value empties the cached calendar.
    /// </summary>
    public void SetEventType(int value) {
        if (value < 0 || value >= 4) {
            throw new MailException(ErrorInvalidValue, "Invalid value for EventType.");
        }
        cachedCalendar = "";
        eventType = value;
    }
    /// <summary>
    /// Every setter from here through SetUrl empties cachedCalendar, so the next upload or
    /// GetCalendarData rebuilds the text from the fields.
    /// </summary>
    public void SetPriority(int value) {
        cachedCalendar = "";
        priority = value;
    }
    public void SetSequence(int value) {
        cachedCalendar = "";
        sequence = value;
    }
    public void SetAttendees(string value) {
        cachedCalendar = "";
        attendees = value;
    }
    public void SetCategories(string value) {
        cachedCalendar = "";
        categories = value;
    }
    public void SetClassification(string value) {
        cachedCalendar = "";
        classification = value;
    }
    public void SetCompleted(string value) {
        cachedCalendar = "";
        completed = value;
    }
    public void SetCreated(string value) {
        cachedCalendar = "";
        created = value;
    }
    public void SetDescription(string value) {
        cachedCalendar = "";
        description = value;
    }
    public void SetDuration(string value) {
        cachedCalendar = "";
        duration = value;
    }
    public void SetDue(string value) {
        cachedCalendar = "";
        due = value;
    }
    public void SetDtEnd(string value) {
        cachedCalendar = "";
        dtEnd = value;
    }
    public void SetLastModified(string value) {
        cachedCalendar = "";
        lastModified = value;
    }
    public void SetLocation(string value) {
        cachedCalendar = "";
        location = value;
    }
    public void SetOrganizer(string value) {
        cachedCalendar = "";
        organizer = value;
    }
    public void SetDtStart(string value) {
        cachedCalendar = "";
        dtStart = value;
    }
    public void SetEventStatus(string value) {
        cachedCalendar = "";
        eventStatus = value;
    }
    public void SetSummary(string value) {
        cachedCalendar = "";
        summary = value;
    }
    public void SetDtStamp(string value) {
        cachedCalendar = "";
        dtStamp = value;
    }
    public void SetTransparency(string value) {
        cachedCalendar = "";
        transparency = value;
    }
    public void SetUid(string value) {
        cachedCalendar = "";
        uid = value;
    }
    /// <summary>
    /// Stores the item URL in the local field rather than in the base class; request methods pass
    /// their resourceUrl argument to base.SetUrl separately.
    /// </summary>
    public override void SetUrl(string value) {
        cachedCalendar = "";
        url = value;
    }
    /// <summary>
    /// The ETag comes from response headers and is not part of the calendar text, so setting it
    /// leaves the cache alone.
    /// </summary>
    public void SetEtag(string value) {
        etag = value;
    }
    private void SetResponseStatus(string value) {
        responseStatus = value;
    }
    public int GetEventType() {
        return eventType;
    }
    public int GetPriority() {
        return priority;
    }
    public int GetSequence() {
        return sequence;
    }
    /// <summary>
    /// Returns the item URL field; code that needs the actual request target calls
    /// base.GetRequestUrl instead.
    /// </summary>
    public override string GetRequestUrl() {
        return url;
    }
    public string GetResponseStatus() {
        return responseStatus;
    }
    public string GetAttendees() {
        return attendees;
    }
    public string GetCategories() {
        return categories;
    }
    public string GetClassification() {
        return classification;
    }
    public string GetCompleted() {
        return completed;
    }
    public string GetCreated() {
        return created;
    }
    public string GetDescription() {
        return description;
    }
    public string GetDuration() {
        return duration;
    }
    public string GetDue() {
        return due;
    }
    public string GetDtEnd() {
        return dtEnd;
    }
    public string GetLastModified() {
        return lastModified;
    }
    public string GetLocation() {
        return location;
    }
    public string GetOrganizer() {
        return organizer;
    }
    public string GetDtStart() {
        return dtStart;
    }
    public string GetEventStatus() {
        return eventStatus;
    }
    public string GetSummary() {
        return summary;
    }
    public string GetDtStamp() {
        return dtStamp;
    }
    public string GetTransparency() {
        return transparency;
    }
    public string GetUid() {
        return uid;
    }
    public string GetEtag() {
        return etag;
    }
    /// <summary>
    /// Only the response fields are cleared, so display name, description, time zone and limits set
    /// beforehand go into the MKCALENDAR body.
    /// </summary>
    public void CreateCalendar(string resourceUrl) {
        EnsureClientBinding();
        ClearResponse();
        SendXmlRequest(resourceUrl, "MKCALENDAR",BuildMkCalendarBody());
    }
    /// <summary>
    /// ClearResponse empties url, so the item URL is saved first and restored afterwards, because
    /// BuildCalendarForPut writes it as the URL property.
    /// </summary>
    public void PostEvent(string resourceUrl) {
        EnsureClientBinding();
        string eventUrl = url;
        ClearResponse();
        url = eventUrl;
        PrepareRequest();
        SetContentType("text/calendar");
        SetUrlBase(CreateRequestBuffer().GetText());
        // The cached text is sent unchanged when the snapshot still matches the fields; otherwise
        // a calendar without METHOD is built from the fields.
        if (IsCalendarSnapshotCurrent()) {
            SetPostData(CodecUtilities.EncodeUtf8Direct(cachedCalendar));
        }else {
            SetPostData(CodecUtilities.EncodeUtf8Direct(BuildCalendarForPut()));
        }
        // The request target is the resourceUrl argument, while the url field keeps the item URL
        // written inside the body.
        base.SetUrl(resourceUrl);
        base.ExecuteAction(5);
        // Afterwards GetEtag returns the ETag header of this response, or empty if there was none.
        UpdateEtagFromResponse();
    }
    /// <summary>
    /// Clears the fields, fetches resourceUrl with Get2, and parses every component, raising
    /// EventDetails for each. It then saves the received text as the snapshot. The snapshot must be
    /// taken after parsing: saving first would copy the cleared lists, and the next comparison
    /// would fail.
    /// </summary>
    public void PutCalendar(string resourceUrl) {
        EnsureClientBinding();
        ClearEvent();
        Get2(resourceUrl);
        calendarData = CodecUtilities.DecodeUtf8TrimNull(GetTransferredData());
        ParseCalendar(calendarData, ParseAllComponents);
        SaveCalendarSnapshot(CodecUtilities.DecodeUtf8TrimNull(GetTransferredData()));
    }
    /// <summary>
    /// OPTIONS is set only for this call; the finally block puts the method back to "" even when
    /// the action throws.
    /// </summary>
    public void SendOptions(string resourceUrl) {
        EnsureClientBinding();
        ClearEvent();
        PrepareRequest();
        base.SetUrl(resourceUrl);
        SetHttpMethod("OPTIONS");
        SetUrlBase(CreateRequestBuffer().GetText());
        try {
            ExecuteActionCore(1);
        } finally {
            SetHttpMethod("");
        }
    }
    /// <summary>
    /// Sends a REPORT with a calendar-query body, then reads each multistatus response into the
    /// fields and raises events.
    /// </summary>
    public void QueryCalendar(string resourceUrl) {
        EnsureClientBinding();
        ClearEvent();
        SendXmlRequest(resourceUrl, "REPORT", BuildCalendarQueryBody());
        ProcessMultistatusResponse();
    }
    /// <summary>
    /// Needs a start time in calendarFilter.GetLocation. The response is parsed in single-component
    /// mode, which raises no EventDetails itself, so one EventDetails is raised at the end with the
    /// request URL, status line and whole response text.
    /// </summary>
    public void FreeBusyQuery(string resourceUrl) {
        EnsureClientBinding();
        ClearEvent();
        if (calendarFilter == null || calendarFilter.GetLocation().Length == 0) {
            throw new MailException(ErrorInvalidRequest, "You must set a ReportFilter.StartDate before requesting a Free/Busy report.");
        }
        SendXmlRequest(resourceUrl, "REPORT", BuildFreeBusyQueryBody());
        calendarData = CodecUtilities.DecodeUtf8TrimNull(GetTransferredData());
        ParseSingleCalendar(calendarData);
        UpdateEtagFromResponse();
        RaiseEventDetails(base.GetRequestUrl(), GetStatusLine(), GetEtag(), calendarData);
    }
    /// <summary>
    /// Copies source to destination through the base class Copy.
    /// </summary>
    public void ProcessInvitation(string source, string destination) {
        EnsureClientBinding();
        Copy(source, destination);
    }
    /// <summary>
    /// Moves source to destination through the base class Move.
    /// </summary>
    public void ProcessReply(string source, string destination) {
        EnsureClientBinding();
        Move(source, destination);
    }
    /// <summary>
    /// Sets an XML content type, then calls Unlock on resourceUrl.
    /// </summary>
    public void SendXmlQuery(string resourceUrl) {
        base.SetContentType("text/xml; charset=\"utf-8\"");
        EnsureClientBinding();
        Unlock(resourceUrl);
    }
    /// <summary>
    /// Sets an XML content type, then calls Lock on resourceUrl.
    /// </summary>
    public void SendXmlBody(string resourceUrl) {
        base.SetContentType("text/xml; charset=\"utf-8\"");
        EnsureClientBinding();
        Lock(resourceUrl);
    }
    /// <summary>
    /// Deletes resourceUrl through Delete2, then takes the ETag from the response headers.
    /// </summary>
    public void SendCalendarItem(string resourceUrl) {
        EnsureClientBinding();
        Delete2(resourceUrl);
        UpdateEtagFromResponse();
    }
    /// <summary>
    /// When the snapshot is current and has no METHOD line, "\r\nMETHOD:REQUEST" is inserted after
    /// the first BEGIN:VCALENDAR. For example "BEGIN:VCALENDAR\r\nVERSION:2.0..." becomes
    /// "BEGIN:VCALENDAR\r\nMETHOD:REQUEST\r\nVERSION:2.0...". Any "METHOD:" anywhere in the text
    /// counts as present. Otherwise the text is built from the fields with METHOD and kept in
    /// calendarData, but not cached.
    /// </summary>
    public string GetCalendarData() {
        if (IsCalendarSnapshotCurrent()) {
        if (cachedCalendar.IndexOf("METHOD:", StringComparison.Ordinal) == -1) {
            string beginMarker = "BEGIN:VCALENDAR";
            int beginIndex = cachedCalendar.IndexOf(beginMarker, StringComparison.Ordinal);
            if (beginIndex == -1) {
                throw new MailException(ErrorInvalidRequest, "Unable to export this calendar. Missing BEGIN:VCALENDAR.");
            }
            string withMethod = CodecUtilities.SubstringRange(cachedCalendar, 0, beginIndex + beginMarker.Length);
            withMethod += ("\r\nMETHOD:REQUEST");
            withMethod += (CodecUtilities.SubstringFrom(cachedCalendar, beginIndex + beginMarker.Length));
            // Saving again stores the edited text as the cache; the saved lists are rebuilt from
            // the live ones, which the check just found equal.
            SaveCalendarSnapshot(withMethod);
          }

          return cachedCalendar;
        } else {
          calendarData = BuildCalendarText(true);
          return calendarData;
        }
    }
    /// <summary>
    /// Parsing in all-components mode raises EventDetails for each component and also sets the ETag
    /// from the last response's headers. The snapshot is saved after parsing so the saved lists
    /// match the parsed fields.
    /// </summary>
    public void SetCalendarData(string data) {
        calendarData = data;
        ParseCalendar(data, ParseAllComponents);
        SaveCalendarSnapshot(data);
    }
    /// <summary>
    /// Duplicate names are appended, not replaced; the list is created first if SetCustomProperties
    /// stored null.
    /// </summary>
    public void AddCustomProperty(string name, string value) {
        cachedCalendar = "";
        if (customProperties == null) {
            customProperties = new Support.ObjectList();
        }
        customProperties.Add(new CalendarProperty(name, value));
    }
    /// <summary>
    /// Restores the base state, then clears both the response and item fields, and registers the D
    /// and C namespace declarations used by the XML bodies. It also resets the MKCALENDAR limits to
    /// 0, the content type to text/calendar, and version and product id to their defaults.
    /// </summary>
    public override void Reset() {
        base.Reset();
        SetTransferredRequest(true);
        ClearResponse();
        ClearEvent();
        calendarFilter = new ExtendedProperty();
        AddNamespaceDeclaration(DavNamespacePrefix, DavNamespace);
        AddNamespaceDeclaration(CalDavNamespacePrefix, CalDavNamespaceUri);
        maxInstances = 0;
        maxAttendeesPerInstance = 0;
        maxResourceSize = 0;
        displayName = "";
        descriptionLanguage = "";
        maxDateTime = "";
        minDateTime = "";
        supportedContentType = "text/calendar";
        version = DefaultVersion;
        productId = DefaultProductId;
        expandRecurringEvents = false;
        if (calendarBuilder == null) {
            calendarBuilder = new TextBuilder2();
        }
        calendarBuilder.Clear();
        SetTransferredDataLimit(0);
    }
    /// <summary>
    /// Clears only response-derived values; the chained assignment empties etag, calendarData, url
    /// and responseStatus together.
    /// </summary>
    private void ClearResponse() {
        etag = calendarData = url = responseStatus = "";
        freeBusyEntries = new  Support.ObjectList();
        serverProductId = "";
        serverVersion = "";
    }
    /// <summary>
    /// Clears every item field and the cached text, then calls ClearResponse. Custom properties,
    /// display name, product id and the query filter are kept. With cachedCalendar empty,
    /// IsCalendarSnapshotCurrent returns false whatever the saved lists hold.
    /// </summary>
    private void ClearEvent() {
        serverProductId = "";
        serverVersion = "";
        cachedCalendar = "";
        freeBusyEntries = new  Support.ObjectList();
        alarms = new  Support.ObjectList();
        timeZone = new  TimeZoneComponent();
        version = DefaultVersion;
        serverProductId = "";
        attendees = "";
        categories = "";
        classification = "";
        completed = "";
        created = "";
        description = "";
        due = "";
        dtEnd = "";
        lastModified = "";
        location = "";
        organizer = "";
        recurrence = new  EventFields();
        dtStart = "";
        eventStatus = "";
        summary = "";
        dtStamp = "";
        transparency = "";
        uid = "";
        duration = "";
        eventType = 0;
        sequence = 0;
        priority = 0;
        ClearResponse();
    }
    /// <summary>
    /// Builds a mkcalendar set/prop body; each optional property is written only when non-empty or
    /// positive. For example maxInstances 0 omits max-instances, while 10 writes
    /// "&lt;C:max-instances&gt;10&lt;/C:max-instances&gt;".
    /// </summary>
    private string BuildMkCalendarBody() {
        TextBuilder2 body = new  TextBuilder2();
        string davPrefix = GetDavPrefix();
        string calDavPrefix = GetCalDavPrefix();
        body.Append(XmlHeader);
        body.Append("\r\n<" + calDavPrefix + "mkcalendar" + BuildNamespaceDeclarations() + ">\r\n");
        body.Append("<" + davPrefix + "set>\r\n<" + davPrefix + "prop>\r\n");
          if (GetDisplayName().Length > 0)
        {
            WriteElement(body, davPrefix, "displayname", GetDisplayName());
        }
        if (GetDescription().Length > 0)
        {
            // The description carries an xml:lang attribute, "en" unless descriptionLanguage is
            // set.
            String languageAttribute = "xml:lang=\"" + (descriptionLanguage.Length == 0?"en":descriptionLanguage) + "\"";
            WriteElementWithValue(body, calDavPrefix, "calendar-description", GetDescription(), languageAttribute);
        }
        if (timeZone.HasData())
        {
            body.Append("<" + calDavPrefix + "calendar-timezone><![CDATA[");
            WriteProperty(body, "BEGIN", "VCALENDAR");
            WriteProperty(body, "PRODID", GetProductId());
            WriteProperty(body, "VERSION", version);
            body.Append(timeZone.ToText());
            WriteProperty(body, "END", "VCALENDAR");
            body.Append("]]></" + calDavPrefix + "calendar-timezone>\r\n");
        }

        if (supportedContentType.Length > 0) {
            // supported-calendar-data holds an empty calendar-data element that carries the
            // version and content type as attributes.
            string dataAttributes = "version=\"" + version + "\" content-type=\"" + supportedContentType +
                "\"";
            body.Append("<" + calDavPrefix + "supported-calendar-data>\r\n");
            WriteElementWithValue(body, calDavPrefix, "calendar-data", "", dataAttributes);
            body.Append("</" + calDavPrefix + "supported-calendar-data>\r\n");
        }

        if (maxInstances > 0) {
            WriteIntElement(body, calDavPrefix, "max-instances", maxInstances);
        }

        if (maxResourceSize > 0) {
            WriteIntElement(body, calDavPrefix, "max-resource-size", maxResourceSize);
        }

        if (maxAttendeesPerInstance > 0) {
            WriteIntElement(body, calDavPrefix, "max-attendees-per-instance", maxAttendeesPerInstance);
        }

        if (maxDateTime.Length > 0) {
            WriteElement(body, calDavPrefix, "max-date-time", maxDateTime);
        }

        if (minDateTime.Length > 0) {
            WriteElement(body, calDavPrefix, "min-date-time", minDateTime);
        }

        body.Append("</" + davPrefix + "prop>\r\n</" + davPrefix + "set>\r\n</" + calDavPrefix +
            "mkcalendar>\r\n");
        return body.GetText();
    }
    /// <summary>
    /// The prop section takes one of three forms. A free-busy filter that returns data and has a
    /// range asks for limit-freebusy-set. A recurrence range asks for expand or
    /// limit-recurrence-set, chosen by expandRecurringEvents. Otherwise it asks for getetag and,
    /// when enabled, calendar-data. The filter then nests a VCALENDAR comp-filter, an optional type
    /// comp-filter, a time range, an optional VALARM range, and UID and named property filters.
    /// </summary>
    private string BuildCalendarQueryBody() {
        TextBuilder2 body = new  TextBuilder2();
        String davPrefix = GetDavPrefix();
        String calDavPrefix = GetCalDavPrefix();
        body.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<" + calDavPrefix + "calendar-query" + BuildNamespaceDeclarations() + ">\r\n");
        WriteStartElement(body, davPrefix, "prop");
        if (calendarFilter == null) {
          calendarFilter = new ExtendedProperty();
        }
        string start = calendarFilter.GetLocation();
        string end = calendarFilter.GetUrl();
        string recurrenceStart = calendarFilter.GetSummary();
        string recurrenceEnd = calendarFilter.GetDescription();
        string alarmStart = calendarFilter.GetName();
        string alarmEnd = calendarFilter.GetValue();
        int filterType = calendarFilter.GetEventType();
        if (filterType == EventTypeVFreeBusy && calendarFilter.IsEnabled() && (start.Length > 0 ||
            end.Length > 0)) {
            WriteStartElement(body, calDavPrefix, "calendar-data");
            WriteTimeRange(body, calDavPrefix, "limit-freebusy-set", start, end);
            WriteEndElement(body, calDavPrefix, "calendar-data");
        } else if (recurrenceStart.Length > 0 || recurrenceEnd.Length > 0) {
            // A recurrence range has no effect unless calendar data is returned, so the request is
            // refused with ErrorInvalidRequest.
            if (!calendarFilter.IsEnabled()) {
                throw new MailException(ErrorInvalidRequest, "The ReturnCalendarData field must be true when filtering by Recurrence dates.");
            }
            WriteStartElement(body, calDavPrefix, "calendar-data");
            WriteTimeRange(body, calDavPrefix, expandRecurringEvents ? "expand" : "limit-recurrence-set", recurrenceStart,
                recurrenceEnd);
            WriteEndElement(body, calDavPrefix, "calendar-data");
        }else {
            WriteElement(body, davPrefix, "getetag", "");
            if (calendarFilter.IsEnabled()) {
              WriteElement(body, calDavPrefix, "calendar-data", "");
            }
        }

        WriteEndElement(body, davPrefix, "prop");
        WriteStartElement(body, calDavPrefix, "filter");
        WriteStartElementWithAttributes(body, calDavPrefix, "comp-filter", "name=\"VCALENDAR\"");
        // The opening and closing of the inner comp-filter are guarded by the same test, so the
        // nesting stays balanced; filter types 0 to 3 choose the component name.
        if (filterType != EventTypeAll) {
          body.Append("<" + calDavPrefix + "comp-filter name=\"");
          if (filterType == EventTypeVEvent) {
                body.Append("VEVENT");
                }
            if (filterType == EventTypeVTodo) {
                body.Append("VTODO");
                }
            if (filterType == EventTypeVFreeBusy) {
                body.Append("VFREEBUSY");
                }
            if (filterType == EventTypeVJournal) {
                body.Append("VJOURNAL");
                }
            body.Append("\">\r\n");
        }
        // Left out when both start and end are empty, because WriteTimeRange returns without
        // writing.
        WriteTimeRange(body, calDavPrefix, "time-range", start, end);
        if (alarmStart.Length > 0 || alarmEnd.Length > 0) {
            WriteStartElementWithAttributes(body, calDavPrefix, "comp-filter", "name=\"VALARM\"");
            WriteTimeRange(body, calDavPrefix, "time-range", alarmStart, alarmEnd);
            WriteEndElement(body, calDavPrefix, "comp-filter");
        }

        // A non-empty Category becomes a text-match on the UID property.
        if (calendarFilter.GetCategory().Length > 0) {
            WriteStartElementWithAttributes(body, calDavPrefix, "prop-filter", "name=\"UID\"");
            WriteElement(body, calDavPrefix, "text-match", calendarFilter.GetCategory());
            WriteEndElement(body, calDavPrefix, "prop-filter");
        }

        // ParseParameters fills Names and Values, and index i pairs them. A non-empty value gives
        // a prop-filter with a text-match; an empty value gives a self-closing prop-filter that
        // carries only the name.
        if (calendarFilter.GetParameterText().Length > 0) {
          calendarFilter.ParseParameters();
            {
                string nameAttribute;
            int i = 0;
            for (; i < calendarFilter.Names.GetCount(); i++) {

                    nameAttribute = "name=\"" + (string)calendarFilter.Names.GetItem(i) +
                        "\"";
                    string matchText =
                        (string)calendarFilter.Values.GetItem(i);
                    if (matchText.Length > 0) {
                        WriteStartElementWithAttributes(body, calDavPrefix, "prop-filter", nameAttribute);
                        WriteElement(body, calDavPrefix, "text-match", matchText);
                        WriteEndElement(body, calDavPrefix, "prop-filter");
                    } else {
                        WriteElementWithValue(body, calDavPrefix, "prop-filter", "", nameAttribute);
                    }
                }
            }
        }

        if (filterType != EventTypeAll) {
            WriteEndElement(body, calDavPrefix, "comp-filter");
        }

        WriteEndElement(body, calDavPrefix, "comp-filter");
        WriteEndElement(body, calDavPrefix, "filter");
        // Organizer text is appended verbatim between the closing filter and the closing
        // calendar-query tag.
        body.Append(calendarFilter.GetOrganizer());
        WriteEndElement(body, calDavPrefix, "calendar-query");
        return body.GetText();
    }
    /// <summary>
    /// Starts with "C:" and scans all namespace entries; the last entry with the CalDAV URI and a
    /// non-empty prefix other than "C" wins. For example an entry registered under "cal" gives
    /// "cal:".
    /// </summary>
    private string GetCalDavPrefix() {
        string prefix = "C:";
        for (int i = 0; i < Namespaces.GetCount(); i++) {
            NamespaceNode node = (NamespaceNode) Namespaces.GetItem(i);
            if (node.GetNamespaceUri().Equals(CalDavNamespaceUri) && node.GetPrefix().Length > 0 &&
                !node.GetPrefix().Equals(CalDavNamespacePrefix)) {
                prefix = ((NamespaceNode) Namespaces.GetItem(i)).GetPrefix() + ":";
            }
        }
        return prefix;
    }
    /// <summary>
    /// Same scan as GetCalDavPrefix for the DAV namespace, with "D:" as the default.
    /// </summary>
    protected internal override string GetDavPrefix() {
        string prefix = "D:";
        for (int i = 0; i < Namespaces.GetCount(); i++) {
            NamespaceNode node = (NamespaceNode) Namespaces.GetItem(i);
            if (node.GetNamespaceUri().Equals(DavNamespace) && node.GetPrefix().Length > 0 &&
                !node.GetPrefix().Equals(DavNamespacePrefix)) {
                prefix = ((NamespaceNode) Namespaces.GetItem(i)).GetPrefix() + ":";
            }
        }
        return prefix;
    }

    /// <summary>
    /// For example start "S" alone gives start="S". End "E" alone gives " end="E"" with a leading
    /// space, which WriteElementWithValue keeps as is, since it adds a separator only when the
    /// first character is not a space.
    /// </summary>
    private void WriteTimeRange(TextBuilder2 builder, string prefix, string elementName, string start,
        string end) {
        if (start.Length == 0 && end.Length == 0) {
            return;
        }
        string attributes = "";
        if (start.Length > 0) {
            attributes = "start=\"" + start + "\"";
        }
        if (end.Length > 0) {
            attributes = attributes + " end=\"" + end + "\"";
        }
        WriteElementWithValue(builder, prefix, elementName, "", attributes);
    }
    /// <summary>
    /// The free-busy body holds only a time range taken from the filter's start (Location) and end
    /// (Url).
    /// </summary>
    private string BuildFreeBusyQueryBody() {
        TextBuilder2 body = new  TextBuilder2();
        string calDavPrefix = GetCalDavPrefix();
        body.Append(XmlHeader);
        body.Append("\r\n<" + calDavPrefix + "free-busy-query" + BuildNamespaceDeclarations() + ">\r\n");
        WriteTimeRange(body, calDavPrefix, "time-range", calendarFilter.GetLocation(), calendarFilter.GetUrl());
        WriteEndElement(body, calDavPrefix, "free-busy-query");
        return body.GetText();
    }
    /// <summary>
    /// Adds the DAV and CalDAV namespaces with the default prefixes only when no entry already has
    /// those URIs, whatever prefix that entry uses.
    /// </summary>
    protected internal override void  EnsureDavNamespace() {
        bool hasDav = false;
        bool hasCalDav = false;
        for (int i = 0; i < Namespaces.GetCount(); i++) {
            NamespaceNode node = (NamespaceNode) Namespaces.GetItem(i);
            if (DavNamespace.Equals(node.GetNamespaceUri())) {
                hasDav = true;
            }
            if (CalDavNamespaceUri.Equals(node.GetNamespaceUri())) {
                hasCalDav = true;
            }
        }
        if (!hasDav) {
            Namespaces.Add(new NamespaceNode(DavNamespace, DavNamespacePrefix));
        }
        if (!hasCalDav) {
            Namespaces.Add(new NamespaceNode(CalDavNamespaceUri, CalDavNamespacePrefix));
        }
    }
    /// <summary>
    /// Uploaded text has no METHOD line; GetCalendarData passes true to add one.
    /// </summary>
    private string BuildCalendarForPut() {
        return BuildCalendarText(false);
    }

    /// <summary>
    /// Writes one calendar holding exactly one component built from the current fields.
    /// </summary>
    private string BuildCalendarText(bool includeMethod) {
        TextBuilder2 builder = new TextBuilder2();
        WriteCalendarHeader(builder, includeMethod);
        WriteEventComponent(builder);
        WriteCalendarFooter(builder);
        return builder.GetText();
    }

    /// <summary>
    /// Sets the base content type to text/calendar as a side effect, including when called from the
    /// StartCalendar option. A null recurrence is replaced so WriteEventComponent can read it.
    /// </summary>
    private void WriteCalendarHeader(TextBuilder2 builder, bool includeMethod) {
        if (recurrence == null) {
            recurrence = new EventFields();
        }
        base.SetContentType("text/calendar");
        WriteProperty(builder, "BEGIN", "VCALENDAR");
        WriteProperty(builder, "PRODID", GetProductId());
        WriteProperty(builder, "VERSION", version);

        if (includeMethod) {
            WriteProperty(builder, "METHOD", "REQUEST");
        }

        if (timeZone != null) {
            builder.Append( timeZone.ToText());
        }
    }
    /// <summary>
    /// Maps the event type to a component name and throws ErrorInvalidValue for VFREEBUSY.
    /// Properties with empty values are skipped by WriteIcalProperty. PRIORITY and SEQUENCE are
    /// always written, for example "PRIORITY:0", because an int never turns into an empty string.
    /// Alarms and then custom properties come just before END.
    /// </summary>
    private void WriteEventComponent(TextBuilder2 builder) {
        string componentName = "VEVENT";
        int type = GetEventType();
        if (type == EventTypeVEvent) {
            componentName = "VEVENT";
        } else if (type == EventTypeVJournal) {
            componentName = "VJOURNAL";
        } else if (type == EventTypeVTodo) {
            componentName = "VTODO";
        } else if (type == EventTypeVFreeBusy) {
            throw new MailException(ErrorInvalidValue, "You cannot Put VFREEBUSY events.");
        }
        WriteProperty(builder, "BEGIN", componentName);
        WriteProperty(builder, "UID", GetUid());
        WriteProperty(builder, "DTSTAMP", GetDtStamp());
        WriteProperty(builder, "DTSTART", GetDtStart());
        // A comma-separated attendee list is written as one ATTENDEE line per entry.
        WriteListProperty(builder, "ATTENDEE", GetAttendees());
        WriteProperty(builder, "CATEGORIES", GetCategories());
        WriteProperty(builder, "CLASS", GetClassification());
        WriteProperty(builder, "COMPLETED", GetCompleted());
        WriteProperty(builder, "CREATED", GetCreated());
        WriteProperty(builder, "DESCRIPTION", GetDescription());
        WriteProperty(builder, "DURATION", GetDuration());
        WriteProperty(builder, "DUE", GetDue());
        WriteProperty(builder, "DTEND", GetDtEnd());
        WriteProperty(builder, "LAST-MODIFIED", GetLastModified());
        WriteProperty(builder, "LOCATION", GetLocation());
        WriteProperty(builder, "ORGANIZER", GetOrganizer());
        WriteIntProperty(builder, "PRIORITY", GetPriority());
        WriteProperty(builder, "RDATE", recurrence.GetUid());
        // EXDATE values are paired in order with the comma-separated parameter list kept in
        // recurrence Url.
        WriteListPropertyWithParams(builder, "EXDATE", recurrence.GetSummary(), recurrence.GetUrl());
        WriteProperty(builder, "EXRULE", recurrence.GetDescription());
        WriteProperty(builder, "RECURRENCE-ID", recurrence.GetCategory());
        WriteProperty(builder, "RRULE", recurrence.GetOrganizer());
        WriteIntProperty(builder, "SEQUENCE", GetSequence());
        WriteProperty(builder, "STATUS", GetEventStatus());
        WriteProperty(builder, "SUMMARY", GetSummary());
        WriteProperty(builder, "TRANSP", GetTransparency());
        WriteProperty(builder, "URL", url);
          if (alarms == null)
        {
          alarms = new Support.ObjectList();
        }
        if (customProperties == null)
        {
          customProperties = new Support.ObjectList();
        }
          // Each alarm writes its own component text through BuildComponent, nested inside this
          // component.
          for (int i = 0;i<alarms.GetCount();i++)
        {
            CalendarAlarm alarm = (CalendarAlarm) alarms.GetItem(i);
            builder.Append(alarm.BuildComponent());
        }
          for (int j = 0;j<customProperties.GetCount();j++)
        {
            CalendarProperty property = (CalendarProperty) customProperties.GetItem(j);
            WriteIcalProperty(builder, property.GetName(), property.GetValue(), property.GetParameters());
        }
        WriteProperty(builder, "END", componentName);
    }
    private void WriteCalendarFooter(TextBuilder2 builder) {
        WriteProperty(builder, "END", "VCALENDAR");
    }
    private void WriteListProperty(TextBuilder2 builder, string name, string values) {
        WriteListPropertyWithParams(builder, name, values, "");
    }
    /// <summary>
    /// Splits values and parameters at commas and pairs them in order. For example name X, values
    /// "a,b,c" and parameters "P1,P2" give "X;P1:a", "X;P2:b" and "X:c". A comma at index 0 is not
    /// treated as a separator, so ",a" is written as one value.
    /// </summary>
    private void WriteListPropertyWithParams(TextBuilder2 builder, string name, string values, string parameters) {
        if (values == null || values.Length <= 0) {
            return;
        }
        string value = "";
          string valueParameters = "";
        int valueComma = 0;
        int parameterComma = 0;
        do {
            valueComma = values.IndexOf(",", StringComparison.Ordinal);
            if (valueComma > 0) {
                value = CodecUtilities.SubstringRange(values, 0, valueComma);
                values = CodecUtilities.SubstringFrom(values, valueComma + 1);
                parameterComma = parameters.IndexOf(",", StringComparison.Ordinal);
                if (parameterComma >= 0) {
                    valueParameters = CodecUtilities.SubstringRange(parameters, 0, parameterComma);
                    parameters = CodecUtilities.SubstringFrom(parameters, parameterComma + 1);
                }else {
                    valueParameters = parameters;
                    parameters = "";
                }
            }else {
                value = values;
                values = "";
                valueParameters = parameters;
                parameters = "";
            }
            WriteIcalProperty(builder, name, value, valueParameters);
        } while (valueComma > 0);
    }
    /// <summary>
    /// An empty body reports ErrorCalendarEmpty through OnStatus and returns without throwing. The
    /// root element name only has to contain "multistatus", so any prefix is accepted. Each
    /// response child clears the fields, reads href, status, ETag and calendar data, and falls back
    /// to the response-level status when propstat has none.
    /// </summary>
    private void ProcessMultistatusResponse() {
        if (GetTransferredData().Length == 0) {
            OnStatus(ErrorCalendarEmpty, "Calendar is empty.");
            return;
        }
        XmlValueReader valueReader = new XmlValueReader();
        LenientXmlReader reader = new LenientXmlReader(events, new Object());
        reader.SetLenientMode(true);
        reader.SetBuildDom(true);
        reader.Load(CodecUtilities.DecodeUtf8TrimNull(GetTransferredData()));
        reader.SetPath("/");
        if (reader.GetElementName().IndexOf("multistatus", StringComparison.Ordinal) == -1) {
            throw new MailException(ErrorUnrecognizedResponse, "Unrecognized response.");
        }
        int responseCount = reader.GetChildCount();
        for (int i = 0;i<responseCount;i++) {
            ClearEvent();
            // The href becomes the item URL, which ParseCalendar passes to EventDetails as the
            // resource URL.
            url = valueReader.GetIndexedValue(reader, "/multistatus/[%i]/href", i);
            responseStatus = valueReader.GetIndexedValue(reader, "/multistatus/[%i]/propstat/status", i);
            SetEtag(valueReader.GetIndexedValue(reader, "/multistatus/[%i]/propstat/prop/getetag", i));
            calendarData = valueReader.GetIndexedValue(reader, "/multistatus/[%i]/propstat/prop/calendar-data", i);
            if (responseStatus.Length == 0) {
                responseStatus = valueReader.GetIndexedValue(reader, "/multistatus/[%i]/status", i);
            }
            // With calendar data, ParseCalendar raises EventDetails per component. Without it, one
            // EventDetails is raised here with empty data so status-only responses are still
            // reported.
            if (calendarData.Length > 0) {
                ParseCalendar(calendarData, ParseAllComponents);
            }else {
                RaiseEventDetails(GetRequestUrl(), GetResponseStatus(), GetEtag(), calendarData);
            }
            ProcessPending();
        }
    }

    /// <summary>
    /// Resets recurrence, alarms and attendees, because the child loop below appends to them.
    /// Unknown component names return early and leave the type as VEVENT. Scalar properties are
    /// read through the setters, each of which empties the cache. The element-name tests in the
    /// child loop are case-sensitive, unlike the component-name tests.
    /// </summary>
    private void ReadComponent(LenientXmlReader reader, string path) {
        XmlValueReader valueReader = new XmlValueReader();
        recurrence = new EventFields();
        alarms = new Support.ObjectList();
        SetAttendees("");
        if (freeBusyEntries == null) {
            freeBusyEntries = new Support.ObjectList();
        }
        SetEventType(EventTypeVEvent);
        reader.SetPath(path);
        string componentName = reader.GetElementName();
        if (CodecUtilities.EqualsIgnoreCase(componentName, "VEVENT")) {
            SetEventType(EventTypeVEvent);
        }else if (CodecUtilities.EqualsIgnoreCase(componentName, "VTODO")) {
            SetEventType(EventTypeVTodo);
        }else if (CodecUtilities.EqualsIgnoreCase(componentName, "VJOURNAL")) {
            SetEventType(EventTypeVJournal);
        }else if (CodecUtilities.EqualsIgnoreCase(componentName, "VFREEBUSY")) {
            SetEventType(EventTypeVFreeBusy);
        }else {
            return;
        }
        SetPriority(valueReader.ParseInt(valueReader.GetPropertyValue(reader, path, "/PRIORITY")));
        SetSequence(valueReader.ParseInt(valueReader.GetPropertyValue(reader, path, "/SEQUENCE")));
        SetCategories(valueReader.GetPropertyValue(reader, path, "/CATEGORIES"));
        SetClassification(valueReader.GetPropertyValue(reader, path, "/CLASS"));
        SetCompleted(valueReader.GetPropertyValue(reader, path, "/COMPLETED"));
        SetCreated(valueReader.GetPropertyValue(reader, path, "/CREATED"));
        SetDescription(valueReader.GetPropertyValue(reader, path, "/DESCRIPTION"));
        SetDuration(valueReader.GetPropertyValue(reader, path, "/DURATION"));
        SetDue(valueReader.GetPropertyValue(reader, path, "/DUE"));
        SetDtEnd(valueReader.GetPropertyValue(reader, path, "/DTEND"));
        SetLastModified(valueReader.GetPropertyValue(reader, path, "/LAST-MODIFIED"));
        SetLocation(valueReader.GetPropertyValue(reader, path, "/LOCATION"));
        SetOrganizer(valueReader.GetPropertyValue(reader, path, "/ORGANIZER"));
        recurrence.SetUid(valueReader.GetPropertyValue(reader, path, "/RDATE"));
        recurrence.SetDescription(valueReader.GetPropertyValue(reader, path, "/EXRULE"));
        recurrence.SetCategory(valueReader.GetPropertyValue(reader, path, "/RECURRENCE-ID"));
        recurrence.SetOrganizer(valueReader.GetPropertyValue(reader, path, "/RRULE"));
        SetDtStart(valueReader.GetPropertyValue(reader, path, "/DTSTART"));
        SetEventStatus(valueReader.GetPropertyValue(reader, path, "/STATUS"));
        SetSummary(valueReader.GetPropertyValue(reader, path, "/SUMMARY"));
        SetDtStamp(valueReader.GetPropertyValue(reader, path, "/DTSTAMP"));
        SetTransparency(valueReader.GetPropertyValue(reader, path, "/TRANSP"));
        SetUid(valueReader.GetPropertyValue(reader, path, "/UID"));
        // A URL property inside the component replaces the url field, but ParseCalendar has
        // already captured the resource URL before its loop.
        url = valueReader.GetPropertyValue(reader, path, "/URL");
        reader.SetPath(path);
        int childCount = reader.GetChildCount();
        // Children are indexed from 1 in the reader's paths.
        for (int i = 1;i <= childCount;i++) {
            reader.SetPath(path + "/[" + i + "]");
            if (reader.GetElementName().Equals("VALARM")) {
                CalendarAlarm alarm = new CalendarAlarm();
                alarm.ReadFrom(reader, path + "/[" + i + "]");
                alarms.AddItem(alarm);
            }else if (reader.GetElementName().Equals("FREEBUSY")) {
                // Each FREEBUSY child is stored with its FBTYPE attribute as the name and the
                // period text as the value, and raises FreeBusy right away.
                String freeBusy = reader.GetCurrentText();
                String busyType = reader.GetAttribute("FBTYPE");
                freeBusyEntries.AddItem(new NameValuePair(busyType, freeBusy));
                RaiseFreeBusy(busyType, freeBusy);
                ProcessPending();
            }else if (reader.GetElementName().Equals("ATTENDEE")) {
                if (reader.GetCurrentText().Length > 0) {
                    if (attendees.Length > 0) {
                        attendees += ",";
                    }
                    attendees += reader.GetCurrentText();
                }
            }else if (reader.GetElementName().Equals("EXDATE")) {
                if (reader.GetCurrentText().Length > 0) {
                    string exceptionDates = recurrence.GetSummary();
                    if (exceptionDates != null && exceptionDates.Length > 0) {
                        exceptionDates += ",";
                    }
                    exceptionDates += reader.GetCurrentText();
                    recurrence.SetSummary(exceptionDates);
                }
            }
        }
    }
    private void ParseSingleCalendar(string text) {
        ParseCalendar(text, ParseSingleComponent);
    }
    /// <summary>
    /// Converts the text to XML, loads it, parses the time zone, and reads PRODID and VERSION, with
    /// VERSION defaulting to 2.0 when absent. Single mode reads the first component path found and
    /// raises no event, or returns when none exists. All mode reads every recognized component,
    /// raises EventDetails and processes pending events after each one.
    /// </summary>
    private void ParseCalendar(string text, int mode) {
        text = ConvertToXml(text);
          if (debugTrace) {
              this.OnData(0, 0, CodecUtilities.EncodeUtf8Direct(text));
          }
        LenientXmlReader reader = new LenientXmlReader(events, new Object());
        reader.SetBuildDom(true);
        reader.SetLenientMode(true);
        reader.Load(text);
        timeZone.Parse(reader);
        XmlValueReader valueReader = new XmlValueReader();
        serverProductId = valueReader.GetValueOrEmpty(reader, "/VCALENDAR/PRODID");
        version = valueReader.GetValueOrEmpty(reader, "/VCALENDAR/VERSION"
            );
        if (version.Length == 0) {
            version = DefaultVersion;
        }
        if (mode == ParseSingleComponent) {
            SetEventType(EventTypeVEvent);
            string componentPath = "";
            if (reader.HasPath("/VCALENDAR/VEVENT")) {
                componentPath = "/VCALENDAR/VEVENT";
            }else if (reader.HasPath("/VCALENDAR/VTODO")) {
                componentPath = "/VCALENDAR/VTODO";
            }else if (reader.HasPath("/VCALENDAR/VJOURNAL")) {
                componentPath = "/VCALENDAR/VJOURNAL";
            }else if (reader.HasPath("/VCALENDAR/VFREEBUSY")) {
                componentPath = "/VCALENDAR/VFREEBUSY";
            }else {
                return;
            }
            ReadComponent(reader, componentPath);
        }else if (mode == ParseAllComponents) {
            // The ETag found in the multistatus is kept and used when the response has no ETag
            // header. Afterwards GetEtag reflects the header, or empty if there is none.
            string previousEtag = GetEtag();
            UpdateEtagFromResponse();
            // The multistatus status is preferred; the HTTP status line is used when it is empty.
            string status = GetResponseStatus().Length > 0 ? GetResponseStatus() : GetStatusLine();
            string currentEtag = GetEtag().Length > 0 ? GetEtag() : previousEtag;
            // Every component reports the whole calendar text unless debugTrace replaces it with
            // that component's raw text.
            string data = calendarData;
            string resourceUrl = url.Length > 0 ? url : base.GetRequestUrl();
            reader.SetPath("/VCALENDAR");
            int childCount = reader.GetChildCount();
            for (int i = 1;i <= childCount;i++) {
                String componentPath = "/VCALENDAR/[" + i + "]";
                reader.SetPath(componentPath);
                string componentName = reader.GetElementName();
                if (CodecUtilities.EqualsIgnoreCase(componentName, "VEVENT") || CodecUtilities.EqualsIgnoreCase(
                    componentName, "VTODO") || CodecUtilities.EqualsIgnoreCase(componentName,
                    "VJOURNAL") || CodecUtilities.EqualsIgnoreCase(
                    componentName, "VFREEBUSY")) {
                    if (debugTrace) {
                        data = reader.GetRawText();
                    }
                    ReadComponent(reader, componentPath);
                    RaiseEventDetails(resourceUrl, status, currentEtag, data);
                    ProcessPending();
                }
            }
        }
    }
    /// <summary>
    /// First makes every line end with CRLF, so a lone LF gets a CR and a lone CR gets an LF;
    /// "A\nB\r" becomes "A\r\nB\r\n". An LF at index 0 is left as is. Each parsed line then becomes
    /// XML: BEGIN:X opens &lt;X&gt;, END:X closes it, and any other line becomes an element with
    /// its parameters as attributes and its value as escaped text.
    /// </summary>
    private string ConvertToXml(string text) {
      TextBuilder2 xml = new  TextBuilder2();
      Support.ObjectList lines = new  Support.ObjectList();
      Support.TextBuilder normalized = new  Support.TextBuilder();
        for (int i = 0; i < text.Length; i++){
            if (i > 0 && text[i] == '\n' && text[i - 1] != '\r') {
                normalized.Append('\r');
            }

            normalized.Append(text[i]);
            if (text[i] == '\r') {
                if (i == text.Length - 1 || text[i + 1] != '\n') {
                    normalized.Append('\n');
                }
            }
        }
        HeaderParser.ParseHeaderList(lines, normalized.GetText());
        for (int j=0;j<lines.GetCount();j++) {
            FtpCommand line = (FtpCommand) lines.GetItem(j);
            if (line.MatchesCommand("BEGIN")) {
                xml.Append("<" + line.GetArgument() + ">\r\n");
            }else if (line.MatchesCommand("END")) {
                xml.Append("</" + line.GetArgument() + ">\r\n");
            }else {
                // The name part is split at semicolons: the first token is the element name and
                // the rest are parameters. For name part X;A=1 and value V the result is <X
                // A="1">V</X>.
                Support.StringTokenizer tokenizer = new  Support.StringTokenizer(line.GetCommand(),
                    ";");
                String elementName = tokenizer.NextToken();
                string attributes = "";
                while (tokenizer.HasMoreTokens()) {
                    String attribute = tokenizer.NextToken();
                    string[] pair = CodecUtilities.SplitByAnyChar(attribute, "=", false, false);
                    // Only parameters that split into exactly two parts are quoted and escaped;
                    // others are copied as they stand.
                    if (pair.Length == 2) {
                        attribute = pair[0] + "=\"" + XmlEscape(pair[1]) +
                            "\"";
                    }

                    attributes = attributes + " " + attribute;
                }
                xml.Append("<" + elementName + attributes + ">");
                // Removing "\r\n " rejoins folded continuation lines into one value before
                // escaping.
                xml.Append(XmlEscape(line.GetArgument().Replace("\r\n ","")));
                xml.Append("</" + elementName + ">\r\n");
            }
        }
        return xml.GetText();
    }

    /// <summary>
    /// The ETag comes from the last response's headers and becomes empty when the header is
    /// missing.
    /// </summary>
    private void UpdateEtagFromResponse() {
        FtpCommand etagHeader = HeaderParser.FindHeader(responseHeaders, "ETag");
        if (etagHeader == null) {
            SetEtag("");
            return;
        }
        SetEtag(etagHeader.GetArgument());
    }

    /// <summary>
    /// Null or empty text clears the snapshot. Otherwise it stores the text and builds fresh saved
    /// lists from CloneFrom/FromObject results of each current alarm, free-busy entry and custom
    /// property, along with the time zone and recurrence.
    /// </summary>
    private void SaveCalendarSnapshot(string calendar) {
        if (calendar == null || calendar.Length == 0) {
            ClearCalendarSnapshot();
            return;
        }
        cachedCalendar = calendar;
        savedAlarms = new Support.ObjectList();
        savedFreeBusyEntries = new Support.ObjectList();
        savedCustomProperties = new Support.ObjectList();
        for (int i = 0;alarms != null && i<alarms.GetCount();i++) {
            CalendarAlarm alarm = (CalendarAlarm)alarms.GetItem(i);
            savedAlarms.AddItem(CalendarAlarm.CloneFrom(alarm));
        }
        for (int j = 0;freeBusyEntries != null && j<freeBusyEntries.GetCount();j++) {
            NameValuePair entry = (NameValuePair)freeBusyEntries.GetItem(j);
            savedFreeBusyEntries.AddItem(NameValuePair.FromObject(entry));
        }
        for (int k = 0;customProperties != null && k<customProperties.GetCount();k++) {
            CalendarProperty property = (CalendarProperty) customProperties.GetItem(k);
            savedCustomProperties.AddItem(CalendarProperty.CloneFrom(property));
        }
        savedTimeZone = TimeZoneComponent.FromObject(timeZone);
        savedRecurrence = EventFields.FromObject(recurrence);
    }

    private void ClearCalendarSnapshot() {
        cachedCalendar = "";
        savedAlarms = null;
        savedFreeBusyEntries = null;
        savedCustomProperties = null;
        savedTimeZone = null;
        savedRecurrence = null;
    }
    /// <summary>
    /// Null lists count as empty. Each list must match in count and, item by item in order, by
    /// AreEqual; the time zone and recurrence must match as well. Any mismatch clears the snapshot,
    /// so it stays stale until the next save. For example adding one alarm gives counts 2 and 1, so
    /// the result is false. Scalar fields are not compared here because their setters already empty
    /// cachedCalendar.
    /// </summary>
    private bool IsCalendarSnapshotCurrent() {
        if (cachedCalendar == null || cachedCalendar.Length <= 0) {
            ClearCalendarSnapshot();
            return false;
        }
        Support.ObjectList current = alarms;
        Support.ObjectList saved = savedAlarms;
        if (current == null) {
            current = new  Support.ObjectList();
        }
        if (saved == null) {
            saved = new  Support.ObjectList();
        }
        if (current.GetCount() != saved.GetCount()) {
            ClearCalendarSnapshot();
            return false;
        }
        for (int i = 0;i<current.GetCount();i++) {
            if (!CalendarAlarm.AreEqual((CalendarAlarm) current.GetItem(i),
                    (CalendarAlarm) saved.GetItem(i))) {
                ClearCalendarSnapshot();
                return false;
            }
        }
        current = freeBusyEntries;
        saved = savedFreeBusyEntries;
        if (current == null) {
            current = new  Support.ObjectList();
        }
        if (saved == null) {
            saved = new  Support.ObjectList();
        }
        if (current.GetCount() != saved.GetCount()) {
            ClearCalendarSnapshot();
            return false;
        }
        for (int j = 0;j<current.GetCount();j++) {
            if (!NameValuePair.AreEqual((NameValuePair) current.GetItem(j),
                    (NameValuePair) saved.GetItem(j))) {
                ClearCalendarSnapshot();
                return false;
            }
        }
        current = customProperties;
        saved = savedCustomProperties;
        if (current == null) {
            current = new  Support.ObjectList();
        }
        if (saved == null) {
            saved = new  Support.ObjectList();
        }
        if (current.GetCount() != saved.GetCount()) {
            ClearCalendarSnapshot();
            return false;
        }
        for (int k = 0;k<current.GetCount();k++) {
            if (!CalendarProperty.AreEqual((CalendarProperty) current.GetItem(k),
                    (CalendarProperty) saved.GetItem(k))) {
                ClearCalendarSnapshot();
                return false;
            }
        }
        if (!TimeZoneComponent.AreEqual(timeZone, savedTimeZone)) {
            ClearCalendarSnapshot();
            return false;
        }
        if (!EventFields.AreEqual(recurrence, savedRecurrence)) {
            ClearCalendarSnapshot();
            return false;
        }
        return true;
    }
    /// <summary>
    /// Replaces the five XML special characters; "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c".
    /// </summary>
    private string XmlEscape(string text) {
        Support.TextBuilder escaped = new  Support.TextBuilder();
        char current;
        int i = 0;
        for (; i < text.Length; i++) {
            current = text[i];
            if (current == '<'){
                escaped.Append("&lt;");
            } else if (current == '>') {
                escaped.Append("&gt;");
            }else if (current == '\'') {
                escaped.Append("&apos;");
            }else if (current == '"') {
                escaped.Append("&quot;");
            }else if (current == '&') {
                escaped.Append("&amp;");
            }else {
                escaped.Append(current);
            }
        }
        return escaped.GetText();
    }
    internal static void WriteStartElement(TextBuilder2 builder, String prefix, string name) {
        WriteStartElementWithAttributes(builder, prefix, name, "");
    }
    /// <summary>
    /// A space is inserted before the attributes unless they already start with one.
    /// </summary>
    internal static void WriteStartElementWithAttributes(TextBuilder2 builder, String prefix, string name, string attributes) {
        builder.Append("<" + prefix + name);
        if (attributes.Length > 0) {
            if (attributes[0] != ' ') {
                builder.Append(' ');
            }
            builder.Append(attributes);
        }
        builder.Append(">\r\n");
    }
    internal static void WriteEndElement(TextBuilder2 builder, String prefix, string name) {
        builder.Append("</" + prefix + name + ">\r\n");
    }
    internal static void WriteIntElement(TextBuilder2 builder, String prefix, string name, int value) {
        WriteIntElementWithAttributes(builder, prefix, name, value, "");
    }
    /// <summary>
    /// The int becomes a decimal string through concatenation, so 0 is written as "0" and never as
    /// a self-closing element.
    /// </summary>
    internal static void WriteIntElementWithAttributes(TextBuilder2 builder, String prefix, string name, int value,
        string attributes) {
        WriteElementWithValue(builder, prefix, name, value + "", attributes);
    }
    internal static void WriteElement(TextBuilder2 builder, String prefix, string name, string value) {
        WriteElementWithValue(builder, prefix, name, value, "");
    }
    /// <summary>
    /// A null or empty value gives a self-closing element; any other value is appended as given
    /// between the tags.
    /// </summary>
    internal static void WriteElementWithValue(TextBuilder2 builder, String prefix, string name, string value,
        string attributes) {
        builder.Append("<" + prefix + name);
        if (attributes.Length > 0) {
            if (attributes[0] != ' ') {
                builder.Append(' ');
            }
            builder.Append(attributes);
        }
        if (value == null || value.Length == 0) {
            builder.Append("/>\r\n");
        }else {
            builder.Append(">" + value + "</" + prefix + name + ">\r\n");
        }
    }
    internal static void WriteIntProperty(TextBuilder2 builder, string name, int value) {
        WriteIntPropertyWithParams(builder, name, value, "");
    }
    internal static void WriteProperty(TextBuilder2 builder, string name, string value) {
        WriteIcalProperty(builder, name, value, "");
    }
    internal static void WriteIntPropertyWithParams(TextBuilder2 builder, string name, int value, string parameters) {
        WriteIcalProperty(builder, name, value + "", parameters);
    }
    /// <summary>
    /// Writes nothing when the value is null or empty. Otherwise it writes name, then ";" and
    /// parameters when present, then ":" and the value, and ends with Crlf. For example name
    /// EXDATE, value V and parameters VALUE=DATE give "EXDATE;VALUE=DATE:V".
    /// </summary>
    internal static void WriteIcalProperty(TextBuilder2 builder, string name, string value, string parameters) {
        if (value != null && value.Length > 0) {
            builder.Append(name);
            if (parameters.Length > 0) {
                builder.Append(";" + parameters);
            }
            builder.Append(":" + value + Crlf);
        }
    }
          /// <summary>
          /// Handles configuration by name. For settable options a query returns the current value
          /// and any other request sets it from the request and returns "". StartCalendar,
          /// BuildEvent and EndCalendar act only when queried and must run in that order:
          /// StartCalendar clears the builder and writes the header, and each BuildEvent adds the
          /// current fields as one more component. EndCalendar appends the footer and returns the
          /// text without clearing the builder. Unknown names go to the base class.
          /// </summary>
          protected internal override string ApplyOption(PropertyRequest request)
          {
          if (request.Matches("FullRequest"))
          {
              // The full request is the decoded request bytes followed by the decoded transferred
              // request buffer.
              return CodecUtilities.DecodeUtf8TrimNull(requestBytes) + CodecUtilities.DecodeUtf8TrimNull(transferredRequestBuffer.ToArray());
          }
          else if (request.Matches("FullResponse"))
          {
              // Status line, headers and body are joined with Crlf.
              return GetStatusLine() + Crlf + GetTransferredHeaders() + Crlf + CodecUtilities.DecodeUtf8TrimNull(GetTransferredData());
          }
          else if (request.Matches("Version"))
          {
            if (request.IsQuery())
            {
              return version;
            }
            // The version is written into VERSION lines and the MKCALENDAR supported-data
            // attributes; ParseCalendar replaces it with each loaded calendar's VERSION.
            version = request.GetValue();
            return "";
          }
          else if (request.Matches("ServerVersion"))
          {
            if (request.IsQuery())
            {
              return serverVersion;
            }
            serverVersion = request.GetValue();
            return "";
          }
          else if (request.Matches("ProductId"))
          {
            if (request.IsQuery())
            {
              return productId;
            }
            productId = request.GetValue();
            return "";
          }
          else if (request.Matches("ServerProductId"))
          {
            if (request.IsQuery())
            {
              return serverProductId;
            }
            serverProductId = request.GetValue();
            return "";
          }
          else if (request.Matches("DebugTrace"))
          {
            if (request.IsQuery())
            {
              return debugTrace ? "True" : "False";
            }
            debugTrace = request.GetBool();
            return "";
          }
          else if (request.Matches("AuthScheme"))
          {
            if (request.IsQuery())
            {
              return GetAuthScheme() + "";
            }
            SetAuthScheme(request.GetInt());
            return "";
          }
          else if (request.Matches("ExpandRecurringEvents"))
          {
            if (request.IsQuery())
            {
              return expandRecurringEvents ? "True" : "False";
            }
            expandRecurringEvents = request.GetBool();
            return "";
          }
          else if (request.Matches("StartCalendar"))
          {
            if (request.IsQuery())
            {
              // Clearing first makes each StartCalendar begin a new calendar text.
              calendarBuilder.Clear();
                WriteCalendarHeader(calendarBuilder, false);
            }
              return "";
          }
          else if (request.Matches("BuildEvent"))
          {
          if (request.IsQuery()){
            // Can be queried several times, changing the fields in between, to put several items
            // in one calendar.
            WriteEventComponent(calendarBuilder);
          }
            return "";
          }
          else if (request.Matches("EndCalendar"))
          {
            if (request.IsQuery()){
            WriteCalendarFooter(calendarBuilder);
            return calendarBuilder.GetText();
          }
            return "";
          }
          else if (request.Matches("RecurrenceExceptionDatesAttrs"))
          {
            if (request.IsQuery())
            {
              return recurrence.GetUrl();
            }
            recurrence.SetUrl(request.GetValue());
            return "";
          }
          else
          {
          return base.ApplyOption(request);
          }
          }
}
}
