/*
 * Runs an LDAP client session on top of TransferSession. Public methods such as Bind, Search, Add,
 * Modify and the directory helpers set request fields and call StartAction, which passes the
 * action to PerformAction. PerformAction claims currentAction under SyncRoot and binds first if
 * there is no connection. It then calls ConstructRequest, whose SendRequest BER-encodes one
 * LDAPMessage, sends it and, when a SessionToken exists, blocks until that token is marked active.
 * Responses come in through RaiseDataIn, which decodes each message from receiveBuffer, fills the
 * result fields, attributes, references, controls and page cookie, raises component events and
 * marks the token. The attributes list is shared both ways: it supplies names and values for
 * search, add, modify and compare requests, and each received search entry overwrites it.
 */
using System;
using System.Text;

namespace Asn1Codec
{
	/// <summary>
	/// Holds the request parameters, the last result and the decoding state for one connection.
	/// Events reach the outside only through component, which stays null when the event target is
	/// not an IIPWorksComponent. In that case every Raise method below does nothing.
	/// </summary>
	internal class LdapSession : TransferSession
    {

        public const int ErrorBase = 7000;
        public const int ErrorNotConnected = 331;
        public const int ErrorBusy = 332;
        public const int ErrorTimeout = 333;
        /// <summary>
        /// PerformAction throws this when currentAction is already nonzero, so a second action
        /// cannot start while one is running.
        /// </summary>
        public const int ErrorAlreadyBusy = 334;
        public const int ErrorInvalidState = 335;
        /// <summary>
        /// Used for a connection that drops while a response is awaited, for an unknown response
        /// tag, and for every failed StartTLS step. PerformAction, Disconnect2 and RaiseDataIn all
        /// compare against it.
        /// </summary>
        public const int ErrorProtocol = 336;
        public const int ErrorDisconnected = 7301;

        /// <summary>
        /// 0 means no StartTLS. Disconnect2 sets it to 1 while the StartTLS extended request is
        /// pending. RaiseDataIn moves it to 2 only after TLS has started. Any other outcome leaves
        /// it at 1 and records the error, and Disconnect2 then waits for the connection to drop or
        /// the error to surface.
        /// </summary>
        private int startTlsState = 0; // StartTLS step. 
        /// <summary>
        /// Holds the server's token after a saslBindInProgress response, then the client's next
        /// token once GetAuthInfo has run. SendRequest sends whatever it holds at that moment. The
        /// bind loop sets it to null first, so each bind starts with no challenge.
        /// </summary>
        private byte[] saslToken = null; // Previous peer token for an in progress DIGEST-MD5 or NTLM authentication exchange. 
        /// <summary>
        /// Created on the first DIGEST-MD5 pass and reused on later passes of the same bind, so its
        /// challenge state carries across round trips.
        /// </summary>
        private DigestAuthMechanism digestClient = null; // DIGEST-MD5 Client. 

        /// <summary>
        /// Each tag is the whole BER identifier octet: 0x40 for the application class, plus 0x20
        /// when the element is constructed, plus the operation number. For example, BindRequest 96
        /// is 0x40 + 0x20 + 0. UnbindRequest, DelRequest and AbandonRequest are primitive, so
        /// UnbindRequest 66 is 0x40 + 2.
        /// </summary>
        private const int BindRequestTag = 96; // kldap_BindRequest  
        private const int UnbindRequestTag = 66; // kldap_UnbindRequest 
        private const int SearchRequestTag = 99; // kldap_SearchRequest
        private const int ModifyRequestTag = 102; // kldap_ModifyRequest
        private const int AddRequestTag = 104; // kldap_AddRequest
        private const int DelRequestTag = 74; // kldap_DelRequest applicationnum 
        private const int ModifyDnRequestTag = 108; // kldap_ModifyDNRequest
        private const int CompareRequestTag = 110; // kldap_CompareDNRequest
        private const int AbandonRequestTag = 80; // kldap_AbandonRequest
        private const int ExtendedRequestTag = 119; // kldap_ExtendedReq
        /// <summary>
        /// Response tags use the same arithmetic. For example, SearchResultEntry 100 is 0x40 + 0x20
        /// + 4. RaiseDataIn switches on these values as literals.
        /// </summary>
        private const int BindResponseTag = 97; // kldap_BindResponse
        private const int SearchResultEntryTag = 100; // kldap_SearchResEntry
        private const int SearchResultDoneTag = 101; // kldap_SearchResDone
        private const int ModifyResponseTag = 103; // kldap_ModifyResponse
        private const int AddResponseTag = 105; // kldap_AddResponse
        private const int DelResponseTag = 107; // kldap_DelResponse
        private const int ModifyDnResponseTag = 109; // kldap_ModifyDNResponse
        private const int CompareResponseTag = 111; // kldap_CompareResponse
        private const int SearchResultReferenceTag = 115; // kldap_SearchResRef
        private const int ExtendedResponseTag = 120; // kldap_ExtnResponse

        private const int ContextTagNumber = 7;
        private const int SaslCredentialsTag = 14;
        private const int UniversalSequenceType = 0;
        private const int ContextSpecificClass = 0;
        /// <summary>
        /// Written as the tag of the simple-bind password, newSuperior in a ModifyDN request, the
        /// extended request name and a sort key's orderingRule.
        /// </summary>
        private const int ContextSpecificTag = 128; // context specific  0x80
        private const int TagMask = 255;
        /// <summary>
        /// Tag [1] for the reverseOrder boolean in each sort key written by SetSortKeys.
        /// </summary>
        private const int ContextSpecificTag1 = 129;
        private const int ContextSpecificTag2 = 130;
        /// <summary>
        /// 0xA3 is context class, constructed, number 3. That is the SaslCredentials choice in a
        /// bind request, holding the mechanism name and an optional token.
        /// </summary>
        private const int SaslCredentialsConstructedTag = 163; // 10 1 00011 

        public const int ScopeBase = 0;
        public const int ScopeOneLevel = 1;
        public const int ScopeSubtree = 2;
        public const int ScopeChildren = 3;
        public const int ScopeExtra = 4;
        public const int ScopeSixth = 6;

        private const int SearchScopeBaseObject = 0;
        private const int SearchScopeSingleLevel = 1;
        private const int SearchScopeWholeSubtree = 2;

        /// <summary>
        /// The public methods pass these values to StartAction as the literals 1 to 14. Actions 11
        /// to 14 are sent as a search or a modify, but they stay in currentAction so RaiseDataIn
        /// can tell them apart.
        /// </summary>
        private const int ActionNone = 0;
        private const int ActionBind = 1;
        private const int ActionUnbind = 2;
        private const int ActionSearch = 3;
        private const int ActionModify = 4;
        private const int ActionModifyRdn = 5;
        private const int ActionAdd = 6;
        private const int ActionDelete = 7;
        private const int ActionCompare = 8;
        private const int ActionAbandon = 9;
        private const int ActionExtended = 10;
        private const int ActionListGroups = 11;
        private const int ActionListGroupMembers = 12;
        private const int ActionListComputers = 13;
        private const int ActionChangePassword = 14;

        private const int DerefNever = 0;
        private const int DerefInSearching = 1;
        private const int DerefFindingBaseObject = 2;

        private const int ProtocolVersionDefault = 0;
        private const int ProtocolVersion1 = 1;
        private const int ProtocolVersion2 = 2;
        private const int ProtocolVersion3 = 3;

        private const int DefaultPort = 389;
        private const int DefaultSslPort = 636;

        public const int ControlModeDefault = 0;
        public const int ControlModeCritical = 1;
        public const int ControlModeOptional = 2;

        /// <summary>
        /// Nonzero only while PerformAction runs an action. RaiseDataIn reads it to choose which
        /// event a search entry raises, and BuildModifications reads it for the empty-delete rule.
        /// </summary>
        private int currentAction = 0;

        /// <summary>
        /// The message ID of an earlier request, written by Abandon and read by SendRequest when it
        /// encodes the AbandonRequest.
        /// </summary>
        private int abandonMessageId = 0;

        /// <summary>
        /// When true, each SearchResultReference URL is also raised as a SearchResult with the URL
        /// as the DN.
        /// </summary>
        private bool reportReferencesAsResults;
        /// <summary>
        /// True only while RaiseDataIn sends a follow-up page request. It tells SendRequest to take
        /// the attribute names from pagedAttributeNames.
        /// </summary>
        private bool pagingInProgress;
        private int resultCode = 0;
        private int derefAliases = 0;
        private int sizeLimit = 0;
        private int timeLimit = 0;
        private int pageSize = 0;
        /// <summary>
        /// Set through the IgnoreUnidentifiedPackets option. RaiseDataIn checks it to skip messages
        /// that do not belong to the pending token.
        /// </summary>
        private bool ignoreUnidentifiedPackets;
        private bool friendlyGuid = false;
        private bool friendlySid = false;
        /// <summary>
        /// Set only during GetUserGroupsCore. Search entries then fill attributes without raising
        /// SearchResult events.
        /// </summary>
        private bool suppressSearchResults;

        private IIPWorksComponent component;

        private int protocolVersion = 3; // LDAPProtocolVersion 
        /// <summary>
        /// The ID for the next request. SendRequest writes it and then increments it, which is why
        /// the trail shows messageId - 1 for the message just built.
        /// </summary>
        private int messageId = 1; // LDAPMessageID 
        private int pendingCount;
        /// <summary>
        /// Caps how many DirectoryAttribute entries ReadAttributes keeps per entry. Unnamed extra
        /// values count against the cap.
        /// </summary>
        private int maxAttributes = -1; // LDAPMaxAttributes 
        /// <summary>
        /// A flat list: each named entry is followed by unnamed entries for its further values.
        /// Requests read it and search entries overwrite it.
        /// </summary>
        private Support.ObjectList attributes = new Support.ObjectList(); // LDAPAttribute
        /// <summary>
        /// Copy of the requested attribute names from the first paged search. Later pages need it
        /// because received entries replace attributes.
        /// </summary>
        private Support.ObjectList pagedAttributeNames = new Support.ObjectList();
        /// <summary>
        /// Filled by ReadReferences from either a result's referral or a SearchResultReference.
        /// </summary>
        private Support.ObjectList references = new Support.ObjectList(); // LDAPReference 
        private string baseDn = ""; // LDAPDistingushedName 
        private string newRdn = ""; // LDAPNewRDN 
        private bool deleteOldRdn = true; // LDAPDeleteOldRDN 
        private string newSuperior = ""; // LDAPNewSuperior 
        private string password = ""; // LDAPSimpleAuthPasswd 
        private string resultDescription = ""; // LDAPResultDescription 
        private string matchedDn = ""; // LDAPResultMatchedDN 
        private string searchFilter = "";
        /// <summary>
        /// SendRequest writes the inverse as attrsOnly, so the default true asks the server for
        /// values as well as types.
        /// </summary>
        private bool typesOnly = true; // SearchTypesOnly
        /// <summary>
        /// The wire value of the search scope enumeration. 2 is wholeSubtree, which is also what
        /// InitializeState restores.
        /// </summary>
        private int searchScope = 2;
        /// <summary>
        /// Accumulates raw bytes across RaiseDataIn calls until whole messages can be decoded.
        /// </summary>
        private BerCodec receiveBuffer = new BerCodec(new byte[0]); // Receive buffer. 
        private string sortKeys = "";

        /// <summary>
        /// The encoded sort control, or an empty codec when there are no sort keys. SendRequest
        /// treats a base offset of 0 as no control.
        /// </summary>
        private BerCodec sortControl = new BerCodec();

        /// <summary>
        /// The paged-results cookie. It is empty at the start of each action and updated from
        /// SearchResultDone controls.
        /// </summary>
        private byte[] pageCookie = new byte[0];

        /// <summary>
        /// The encoded paged-results control, rebuilt by BuildPageControl. It stays empty while
        /// pageSize is 0.
        /// </summary>
        private BerCodec pageControl = new BerCodec();

        /// <summary>
        /// Holds the request name before a send and the response name after an ExtendedResponse, so
        /// it changes meaning over one exchange.
        /// </summary>
        private byte[] extendedName = new byte[0];

        private byte[] extendedValue = new byte[0];
        /// <summary>
        /// Parallel lists: index i of the OIDs goes with index i of the values. SendRequest clears
        /// them and ReadControls fills them.
        /// </summary>
        private Support.ObjectList responseControlOids = new Support.ObjectList();
        private Support.ObjectList responseControlValues = new Support.ObjectList();
        /// <summary>
        /// Parallel lists filled only through the RequestControls option. Every request sends each
        /// pair as a control.
        /// </summary>
        private Support.ObjectList requestControlOids = new Support.ObjectList();
        private Support.ObjectList requestControlValues = new Support.ObjectList();
        /// <summary>
        /// The helper filters may be given with or without outer parentheses. The Core methods add
        /// them when they are missing.
        /// </summary>
        private string listGroupsFilter = "objectclass=group";
        private string listGroupMembersFilter = "objectclass=user";
        private string listComputersFilter = "objectclass=computer";
        /// <summary>
        /// Empty means EnsureDns must discover it through DiscoverDefaultDns before a helper call
        /// can run.
        /// </summary>
        private string usersDn = "";
        private string computersDn = "";
        private bool useDefaultDc = false;

        /// <summary>
        /// The controls and the StartTLS request carry an OID as the octet string of its dotted
        /// text. Latin-1 gives one byte per character, which is what ReadControls compares against.
        /// </summary>
        static byte[] PagedResultsOid = CodecUtilities.EncodeLatin1Bytes("1.2.840.113556.1.4.319"); // LDAP_PAGED_RESULT_OID
        static byte[] SortControlOid = CodecUtilities.EncodeLatin1Bytes("1.2.840.113556.1.4.473"); // sort request control
        static byte[] StartTlsOid = CodecUtilities.EncodeLatin1Bytes("1.3.6.1.4.1.1466.20037"); // START_TLS_OID 

        /// <summary>
        /// eventTarget becomes the event receiver only if it implements IIPWorksComponent. The base
        /// class gets it either way.
        /// </summary>
        public LdapSession(object eventTarget, object syncRoot) : base(eventTarget, syncRoot)
        {
            if (eventTarget is IIPWorksComponent)
            {
                component = (IIPWorksComponent)eventTarget;
            }
            InitializeState();
        }
        /// <summary>
        /// Reset and construction share InitializeState, so a reset session starts with the same
        /// defaults as a new one.
        /// </summary>
        public override void Reset()
        {
            InitializeState();
        }
        /// <summary>
        /// Restores request, result, paging, control and protocol state to defaults. The helper
        /// filters, usersDn, computersDn and suppressSearchResults are not touched. The lists are
        /// replaced with new instances rather than cleared, so a list a caller got earlier from
        /// GetAttributes or GetReferences keeps its old contents.
        /// </summary>
        private void InitializeState()
        {
            startTlsState = 0;
            saslToken = null;
            digestClient = null;
            protocolVersion = 3;
            currentAction = 0;
            abandonMessageId = 0;
            messageId = 1;
            maxAttributes = -1;
            attributes = new Support.ObjectList();
            pagedAttributeNames = new Support.ObjectList();
            references = new Support.ObjectList();
            reportReferencesAsResults = false;
            pagingInProgress = false;
            baseDn = "";
            newRdn = "";
            deleteOldRdn = true;
            newSuperior = "";
            password = "";
            resultCode = 0;
            resultDescription = "";
            matchedDn = "";
            derefAliases = 0;
            searchFilter = "";
            typesOnly = true;
            searchScope = 2;
            sizeLimit = 0;
            timeLimit = 0;
            receiveBuffer = new BerCodec(new byte[0]);
            sortKeys = "";
            sortControl = new BerCodec();
            pageSize = 0; // MaxPageSize 
            pageCookie = new byte[0];
            pageControl = new BerCodec();
            extendedName = new byte[0];
            extendedValue = new byte[0];
            ignoreUnidentifiedPackets = false;
            responseControlOids = new Support.ObjectList();
            responseControlValues = new Support.ObjectList();
            requestControlOids = new Support.ObjectList();
            requestControlValues = new Support.ObjectList();
            friendlyGuid = false;
            friendlySid = false;
            useDefaultDc = false;
            // A MailException from setting the port is swallowed so the rest of the reset still
            // completes. The port then keeps its previous value.
            try
            {
                SetRemotePort(DefaultPort);
            }
            catch (MailException)
            {
            }
            // Timeout count 60 is the default restored on every reset.
            SetTimeoutCount(60);
            DefaultMode = DefaultPort;
        }
        /// <summary>
        /// Replaces component under the same rule as the constructor. If the new target is not an
        /// IIPWorksComponent, the previous component is kept.
        /// </summary>
        public override void SetEventTargets(object eventTarget)
        {
            if (eventTarget is IIPWorksComponent)
            {
                component = (IIPWorksComponent)eventTarget;
            }
            base.SetEventTargets(eventTarget);
        }
        /// <summary>
        /// Returns the decoded value of the first attribute whose name matches exactly, by ordinal
        /// and case-sensitive comparison. Further values are stored as unnamed entries, so only the
        /// first value is seen. Returns "" when no attribute has the name.
        /// </summary>
        public string GetAttributeValue(string name)
        {
            for (int index = 0; index < attributes.GetCount(); index++)
            {
                if (((DirectoryAttribute)attributes.GetItem(index)).GetName().Equals(name))
                {
                    return DecodeString(GetAttributeValues((DirectoryAttribute)attributes.GetItem(index), false));
                }
            }
            return "";
        }
        /// <summary>
        /// The ID must be the message ID of an earlier request. SendRequest returns right after
        /// sending an abandon, without waiting for a reply.
        /// </summary>
        public void Abandon(int id)
        {
            abandonMessageId = id;
            StartAction(9);
        }
        /// <summary>
        /// The entry DN comes from baseDn and its contents from attributes. Names and values are
        /// grouped by BuildModifications without modify operations.
        /// </summary>
        public void Add()
        {
            StartAction(6);
        }
        /// <summary>
        /// The bind DN is baseDn and the secret is password. The mechanism comes from the
        /// AuthMechanism setting.
        /// </summary>
        public void Bind()
        {
            StartAction(1);
        }
        /// <summary>
        /// Only the first attribute is used for the assertion, so attributes must hold at least one
        /// entry or GetAttribute throws 202.
        /// </summary>
        public void Compare()
        {
            StartAction(8);
        }
        public void Delete()
        {
            StartAction(7);
        }
        /// <summary>
        /// Each named attribute's modify operation, from GetModOp, goes into its change.
        /// </summary>
        public void Modify()
        {
            StartAction(4);
        }
        /// <summary>
        /// Renames the entry at baseDn in place. newSuperior is cleared so the request carries no
        /// move.
        /// </summary>
        public void ModifyRdn(string rdn)
        {
            newRdn = rdn;
            newSuperior = "";
            deleteOldRdn = true;
            StartAction(5);
        }
        public void ModifyRdnKeepingOld(string superior)
        {
            newSuperior = superior;
            // The entry keeps its current RDN and moves under the new superior. newSuperior is
            // cleared afterwards so a later rename does not move the entry by accident.
            newRdn = GetFirstRdn(baseDn);
            deleteOldRdn = true;
            try
            {
                StartAction(5);
            }
            finally
            {
                newSuperior = "";
            }
        }
        /// <summary>
        /// The filter is wrapped in parentheses unless it starts with "(" and ends with ")". For
        /// example, "cn=a" becomes "(cn=a)". "(a)(b)" is left as it is, because only its first and
        /// last characters are checked. Null becomes "".
        /// </summary>
        public void Search(string filter)
        {
            if (filter == null)
            {
                searchFilter = "";
            }
            else if (!filter.StartsWith("(", System.StringComparison.Ordinal) || !filter.EndsWith(")", System.StringComparison.Ordinal))
            {
                searchFilter = "(" + filter + ")";
            }
            else
            {
                searchFilter = filter;
            }
            StartAction(3);
        }
        public void Unbind()
        {
            StartAction(2);
        }
        /// <summary>
        /// The name is encoded as UTF-8. The value is kept as given, and SendRequest leaves it out
        /// when it is null or empty.
        /// </summary>
        public void ExtendedRequest(string name, byte[] value)
        {
            extendedName = CodecUtilities.StringToUtf8Bytes(name);
            extendedValue = value;
            StartAction(10);
        }
        /// <summary>
        /// Uses the same wrapping rule as Search. ActionListGroups in currentAction makes
        /// RaiseDataIn raise GroupFound for each entry instead of SearchResult.
        /// </summary>
        private void ListGroupsCore()
        {
            if (!listGroupsFilter.StartsWith("(", System.StringComparison.Ordinal) || !listGroupsFilter.EndsWith(")", System.StringComparison.Ordinal))
            {
                searchFilter = "(" + listGroupsFilter + ")";
            }
            else
            {
                searchFilter = listGroupsFilter;
            }
            StartAction(ActionListGroups);
        }
        public void ListGroups()
        {
            // If the session was not already connected, it binds here and always unbinds
            // afterwards, even when the listing throws.
            bool mustBind = !IsConnected2();
            // DN discovery runs before this session binds, because DiscoverDefaultDns uses its own
            // helper session.
            EnsureDns(false, true);
            if (mustBind)
            {
                Bind();
            }
            try
            {
                // baseDn is left set to usersDn after the call returns. Nothing restores the
                // caller's value.
                SetBaseDn(usersDn);
                ListGroupsCore();
            }
            finally
            {
                if (mustBind)
                {
                    Unbind();
                }
            }
        }
        /// <summary>
        /// The filter combines the configured member filter with a group test. For example, group
        /// "Sales" with baseDn "CN=Users,DC=x" and the default filter gives
        /// "(&amp;(objectclass=user)(memberOf=CN=Sales,CN=Users,DC=x))".
        /// </summary>
        private void ListGroupMembersCore(string group)
        {
            if (!listGroupMembersFilter.StartsWith("(", System.StringComparison.Ordinal) || !listGroupMembersFilter.EndsWith(")", System.StringComparison.Ordinal))
            {
                // Members of Domain Users usually hold it as their primary group (RID 513), not
                // through memberOf, so they are matched by primaryGroupID.
                if (group.Equals("Domain Users"))
                {
                    searchFilter = "(&(" + listGroupMembersFilter + ")(primaryGroupID=513))";
                }
                else
                {
                    // The group name is DN-escaped first, then filter-escaped, so a backslash
                    // added by DN escaping is itself escaped. For example, "A,B" becomes "A\,B"
                    // and then "A\5c,B".
                    searchFilter = "(&(" + listGroupMembersFilter + ")(memberOf=CN=" + EscapeFilterValue(EscapeDnValue(group)) + "," + baseDn + "))";
                }
            }
            else if (group.Equals("Domain Users"))
            {
                // The filter already has its own parentheses here, so it is put into the AND
                // without another pair.
                searchFilter = "(&" + listGroupMembersFilter + "(primaryGroupID=513))";
            }
            else
            {
                searchFilter = "(&" + listGroupMembersFilter + "(memberOf=CN=" + EscapeFilterValue(EscapeDnValue(group)) + "," + baseDn + "))";
            }
            StartAction(ActionListGroupMembers);
        }
        /// <summary>
        /// Binds and unbinds like ListGroups. baseDn is left set to usersDn afterwards.
        /// </summary>
        public void ListGroupMembers(string group)
        {
            bool mustBind = !IsConnected2();
            EnsureDns(false, true);
            if (mustBind)
            {
                Bind();
            }
            try
            {
                SetBaseDn(usersDn);
                ListGroupMembersCore(group);
            }
            finally
            {
                if (mustBind)
                {
                    Unbind();
                }
            }
        }
        private void GetUserGroupsCore(string user)
        {
            // Turns off SearchResult events for the internal lookups. The finally block turns them
            // back on even if a lookup throws.
            suppressSearchResults = true;
            // baseDn is changed for each group lookup and restored in the finally block, so the
            // caller's base DN survives.
            string savedBaseDn = baseDn;
            try
            {
                // Search runs the request once and StartAction(3) runs it again. The attributes of
                // the user entry then give memberOf and primaryGroupID.
                Search("(&(objectClass=user)(distinguishedName=CN=" + EscapeFilterValue(EscapeDnValue(user)) + "," + baseDn + "))");
                StartAction(3);
                // Collects the user's group DNs as decoded strings before attributes is
                // overwritten by the group searches.
                Support.ObjectList groups = new Support.ObjectList();
                // Read before the group loop, because each group search clears and then replaces
                // attributes.
                string primaryGroupId = GetAttributeValue("primaryGroupID");
                for (int index = 0; index < attributes.GetCount(); index++)
                {
                    if (((DirectoryAttribute)attributes.GetItem(index)).GetName().Equals("memberOf"))
                    {
                        // memberOf values come back as a named attribute followed by unnamed ones,
                        // so the loop collects values until the next named attribute.
                        groups.Add(DecodeString(GetAttributeValues((DirectoryAttribute)attributes.GetItem(index), false)));
                        index++;
                        for (; index < attributes.GetCount() && ((DirectoryAttribute)attributes.GetItem(index)).GetName().Equals(""); index++)
                        {
                            groups.Add(DecodeString(GetAttributeValues((DirectoryAttribute)attributes.GetItem(index), false)));
                        }
                        // Only the first memberOf run is used. The loop stops after collecting it.
                        break;
                    }
                }
                for (int groupIndex = 0; groupIndex < groups.GetCount(); groupIndex++)
                {
                    attributes.Clear();
                    // The base DN for each group lookup is the group's DN with its first RDN
                    // removed.
                    baseDn = CodecUtilities.SubstringFrom((string)groups.GetItem(groupIndex), ((string)groups.GetItem(groupIndex)).IndexOf(",", System.StringComparison.Ordinal) + 1);
                    // For example, group "CN=Sales,OU=G,DC=x" has its first comma at 8, so baseDn
                    // becomes "OU=G,DC=x". A DN with no comma gives -1 + 1 = 0, which keeps the
                    // whole DN. The filter then matches the group by its full, filter-escaped DN.
                    searchFilter = "(&(objectclass=group)(distinguishedName=" + EscapeFilterValue((string)groups.GetItem(groupIndex)) + "))";
                    StartAction(3);
                    // attributes was cleared before the search. If no entry comes back, every
                    // value is "" and the event is still raised with empty fields.
                    RaiseGroupFound(GetAttributeValue("name"), GetAttributeValue("description"), GetAttributeValue("distinguishedName"));
                }
                // Domain Users is looked up directly under the saved base DN, since it is not
                // found through the memberOf values.
                if (primaryGroupId.Equals("513"))
                {
                    attributes.Clear();
                    baseDn = savedBaseDn;
                    searchFilter = "(&(objectclass=group)(distinguishedName=CN=Domain Users," + baseDn + "))";
                    StartAction(3);
                    RaiseGroupFound(GetAttributeValue("name"), GetAttributeValue("description"), GetAttributeValue("distinguishedName"));
                }
            }
            finally
            {
                suppressSearchResults = false;
                baseDn = savedBaseDn;
            }
        }
        public void GetUserGroups(string user)
        {
            bool mustBind = !IsConnected2();
            EnsureDns(false, true);
            if (mustBind)
            {
                Bind();
            }
            try
            {
                SetBaseDn(usersDn);
                GetUserGroupsCore(user);
            }
            finally
            {
                if (mustBind)
                {
                    Unbind();
                }
            }
        }
        /// <summary>
        /// Same wrapping rule as ListGroupsCore. ActionListComputers makes RaiseDataIn raise
        /// ComputerFound for each entry.
        /// </summary>
        private void ListComputersCore()
        {
            if (!listComputersFilter.StartsWith("(", System.StringComparison.Ordinal) || !listComputersFilter.EndsWith(")", System.StringComparison.Ordinal))
            {
                searchFilter = "(" + listComputersFilter + ")";
            }
            else
            {
                searchFilter = listComputersFilter;
            }
            StartAction(13);
        }
        public void ListComputers()
        {
            bool mustBind = !IsConnected2();
            // Passing false as forUsers makes EnsureDns check computersDn instead of usersDn.
            EnsureDns(false, false);
            if (mustBind)
            {
                Bind();
            }
            try
            {
                // baseDn is left set to computersDn after the call returns.
                SetBaseDn(computersDn);
                ListComputersCore();
            }
            finally
            {
                if (mustBind)
                {
                    Unbind();
                }
            }
        }
        private void ChangePasswordCore(string user, string oldPassword, string newPassword)
        {
            // baseDn points at the user entry only for this call and is restored in the finally
            // block.
            string savedBaseDn = baseDn;
            try
            {
                // For example, user "Jo Smith" with usersDn "CN=Users,DC=x" gives "CN=Jo
                // Smith,CN=Users,DC=x". The user name is DN-escaped first.
                baseDn = "CN=" + EscapeDnValue(user) + "," + savedBaseDn;
                // Any attributes the caller had set are discarded so the modify carries only the
                // password changes.
                attributes.Clear();
                if (!CodecUtilities.IsNullOrEmpty(oldPassword))
                {
                    DirectoryAttribute oldValue = new DirectoryAttribute("unicodePwd");
                    // unicodePwd values must be the password in double quotes, encoded as
                    // UTF-16LE. With an old password, the change is a delete of the old value plus
                    // an add of the new one. Without one, it is a single replace.
                    string quotedOld = "\"" + oldPassword + "\"";
                    oldValue.SetEncodedValue(System.Text.Encoding.Unicode.GetBytes(quotedOld));
                    oldValue.SetModOp(1); // Delete 
                    attributes.Add(oldValue);
                }
                DirectoryAttribute newValue = new DirectoryAttribute("unicodePwd");
                string quotedNew = "\"" + newPassword + "\"";
                newValue.SetEncodedValue(System.Text.Encoding.Unicode.GetBytes(quotedNew));
                newValue.SetModOp(CodecUtilities.IsNullOrEmpty(oldPassword) ? 2 : 0); // Add / Replace 
                attributes.Add(newValue);
                // PerformAction sends this as a modify. currentAction stays 14 instead of
                // ActionModify, so the empty-delete rule in BuildModifications does not apply
                // here.
                StartAction(14);
            }
            finally
            {
                baseDn = savedBaseDn;
            }
        }
        public void ChangePassword(string user, string oldPassword, string newPassword)
        {
            bool mustBind = !IsConnected2();
            // The first argument makes any DN discovery bind over SSL on this session's port.
            EnsureDns(true, true);
            if (mustBind)
            {
                Bind();
            }
            try
            {
                SetBaseDn(usersDn);
                ChangePasswordCore(user, oldPassword, newPassword);
            }
            finally
            {
                if (mustBind)
                {
                    Unbind();
                }
            }
        }
        public int GetProtocolVersion()
        {
            return protocolVersion;
        }
        /// <summary>
        /// The version is sent in bind requests and also selects the string encoding used by
        /// EncodeString, DecodeString and GetEncoding.
        /// </summary>
        public void SetProtocolVersion(int version)
        {
            protocolVersion = version;
        }
        /// <summary>
        /// Each recognized name either stores the request's value and returns "", or returns the
        /// current value as text when the request is a query. Names not recognized here go to the
        /// base class.
        /// </summary>
        protected internal override string ApplyOption(PropertyRequest request)
        {
            if (request.Matches("IgnoreUnidentifiedPackets"))
            {
                if (!request.IsQuery())
                {
                    ignoreUnidentifiedPackets = request.GetBool();
                }
                else
                {
                    // bool.ToString gives "True" or "False".
                    return ignoreUnidentifiedPackets.ToString() ?? "";
                }
            }
            else if (request.Matches("RequestControls"))
            {
                if (!request.IsQuery())
                {
                    // Parses the text into the request control lists, replacing whatever they held
                    // before.
                    ParseRequestControls(request.GetValue(), requestControlOids, requestControlValues);
                }
                else
                {
                    return BuildControlsString(requestControlOids, requestControlValues);
                }
            }
            else if (request.Matches("ResponseControls"))
            {
                if (!request.IsQuery())
                {
                    // Values set here last only until the next request, because SendRequest clears
                    // the response control lists before sending.
                    ParseRequestControls(request.GetValue(), responseControlOids, responseControlValues);
                }
                else
                {
                    return BuildControlsString(responseControlOids, responseControlValues);
                }
            }
            else if (request.Matches("MaxAttributes"))
            {
                if (!request.IsQuery())
                {
                    maxAttributes = request.GetInt();
                }
                else
                {
                    return maxAttributes.ToString() ?? "";
                }
            }
            else if (request.Matches("AuthMechanism") || request.Matches("AuthScheme"))
            {
                // The mechanism is stored through SetRetryCount, which maps values it does not
                // accept to 0 (simple bind).
                if (!request.IsQuery())
                {
                    SetRetryCount(request.GetInt());
                }
                else
                {
                    return GetRetryCount().ToString() ?? "";
                }
            }
            else if (request.Matches("FriendlyGUID"))
            {
                if (request.IsQuery())
                {
                    return GetFriendlyGuid().ToString() ?? "";
                }
                SetFriendlyGuid(request.GetBool());
            }
            else if (request.Matches("FriendlySID"))
            {
                if (request.IsQuery())
                {
                    return GetFriendlySid().ToString() ?? "";
                }
                SetFriendlySid(request.GetBool());
            }
            else if (request.Matches("ListGroupsFilter"))
            {
                if (request.IsQuery())
                {
                    return listGroupsFilter;
                }
                listGroupsFilter = request.GetValue();
            }
            else if (request.Matches("ListGroupMembersFilter"))
            {
                if (request.IsQuery())
                {
                    return listGroupMembersFilter;
                }
                listGroupMembersFilter = request.GetValue();
            }
            else if (request.Matches("ListComputersFilter"))
            {
                if (request.IsQuery())
                {
                    return listComputersFilter;
                }
                listComputersFilter = request.GetValue();
            }
            else if (request.Matches("UsersDN"))
            {
                if (request.IsQuery())
                {
                    return usersDn;
                }
                usersDn = request.GetValue();
            }
            else if (request.Matches("ComputersDN"))
            {
                if (request.IsQuery())
                {
                    return computersDn;
                }
                computersDn = request.GetValue();
            }
            else if (EmptyBytes.IsWindowsPlatform() && request.Matches("DomainController") && request.IsQuery())
            {
                return DomainLocator.FindDomainController(null);
            }
            else if (EmptyBytes.IsWindowsPlatform() && request.Matches("UseDefaultDC"))
            {
                if (request.IsQuery())
                {
                    return useDefaultDc.ToString() ?? "";
                }
                useDefaultDc = request.GetBool();
            }
            else
            {
                return base.ApplyOption(request);
            }
            return "";
        }
        /// <summary>
        /// When auto-read is switched on, the empty call makes RaiseDataIn parse any messages that
        /// were held back in receiveBuffer while it was off.
        /// </summary>
        public override void SetAutoRead(bool autoRead)
        {
            base.SetAutoRead(autoRead);
            if (IsAutoRead())
            {
                RaiseDataIn(new byte[0], false);
            }
        }
        /// <summary>
        /// True only while no action holds currentAction.
        /// </summary>
        public bool IsIdle()
        {
            return currentAction == 0;
        }
        internal override void Disconnect2()
        {
            // With UseDefaultDC set and no host, the host is filled from domain controller lookup
            // before the base step runs.
            if (useDefaultDc && string.IsNullOrEmpty(GetHost()))
            {
                SetHost(DomainLocator.FindDomainController(null));
            }
            // If the resolved SSL mode is 2 (explicit), StartTLS is sent right after connecting.
            // The loop then waits until the extended response moves startTlsState out of 1 or the
            // connection drops.
            base.Disconnect2();
            if (sslModeResolved == 2)
            {
                // The StartTLS request is sent through ConstructRequest directly, not through
                // PerformAction, so currentAction does not change.
                extendedName = StartTlsOid;
                extendedValue = new byte[0];
                startTlsState = 1;
                // Auto-read must be on here, or RaiseDataIn would leave the StartTLS response
                // unparsed and the loop below would never end.
                SetAutoRead(true);
                try
                {
                    ConstructRequest(10);
                }
                catch (MailException error)
                {
                    // A protocol error from the send is rethrown with StartTLS-specific text.
                    // Other errors are rethrown unchanged.
                    if (error.ErrorCode() == ErrorProtocol)
                    {
                        throw new MailException(ErrorProtocol, "Explicit SSL Failed. Protocol Error.");
                    }
                    throw error;
                }
                while (startTlsState == 1)
                {
                    if (!IsConnected2())
                    {
                        throw new MailException(ErrorProtocol, "Explicit SSL Failed. Protocol Error.");
                    }
                    WaitRemaining();
                }
            }
        }
        /// <summary>
        /// pendingCount goes back to 0 along with the base session state at the start of every
        /// action.
        /// </summary>
        internal override void ResetSession()
        {
            base.ResetSession();
            pendingCount = 0;
        }
        public int GetCurrentAction()
        {
            return currentAction;
        }
        /// <summary>
        /// The only entry point to PerformAction for callers. The value must be one of the action
        /// codes.
        /// </summary>
        public void StartAction(int action)
        {
            PerformAction(action);
        }
        private void DiscoverDefaultDns(bool useSsl)
        {
            // A separate session binds with the same host and credentials and reads
            // defaultNamingContext from the root DSE (empty base, base scope).
            LdapSession helper = new LdapSession(null, SyncRoot);
            // The helper copies the timeout, host and credentials. Its baseDn is this session's
            // baseDn, so it binds with the same DN that SendRequest uses as the bind name.
            helper.SetTimeoutCount(GetTimeoutCount());
            helper.SetHost(GetHost());
            helper.SetBaseDn(GetBaseDn());
            helper.SetPassword(GetPassword());
            // Without SSL the helper keeps its default port.
            if (useSsl)
            {
                helper.SetSslEnabled(true);
                helper.SetPort2(GetPort2());
            }
            helper.Bind();
            try
            {
                helper.SetBaseDn("");
                // Scope 0 is baseObject. With an empty base DN, this reads the root DSE entry
                // itself.
                helper.SetSearchScope(0);
                helper.Search("objectClass=*");
                // For example, defaultNamingContext "DC=x,DC=y" gives usersDn "CN=Users,DC=x,DC=y"
                // and computersDn "CN=Computers,DC=x,DC=y". A single discovery fills both DNs.
                usersDn = "CN=Users," + helper.GetAttributeValue("defaultNamingContext");
                computersDn = "CN=Computers," + helper.GetAttributeValue("defaultNamingContext");
            }
            finally
            {
                // The helper unbinds even when the search throws. This session's connection is
                // never touched.
                helper.Unbind();
            }
        }
        private void EnsureDns(bool useSsl, bool forUsers)
        {
            // Discovery runs only when the DN needed for the call is empty. It throws if the DN is
            // still empty afterwards.
            if (usersDn.Length == 0 & forUsers)
            {
                DiscoverDefaultDns(useSsl);
                if (usersDn.Length == 0)
                {
                    throw new MailException(-1, "Failed to find Users DN, please set the 'UsersDN' configuration setting.");
                }
            }
            if (computersDn.Length == 0 && !forUsers)
            {
                // The same discovery also fills usersDn, so a later users call finds it already
                // set.
                DiscoverDefaultDns(useSsl);
                if (computersDn.Length == 0)
                {
                    throw new MailException(-1, "Failed to find Computers DN, please set the 'ComputersDN' configuration setting.");
                }
            }
        }
        /// <summary>
        /// Moves the entry at baseDn under superior and keeps its current RDN. deleteOldRdn is
        /// false, so the old RDN value stays on the entry.
        /// </summary>
        private void MoveEntry(string superior)
        {
            newSuperior = superior;
            newRdn = GetFirstRdn(baseDn);
            deleteOldRdn = false;
            try
            {
                StartAction(5);
            }
            finally
            {
                newSuperior = "";
            }
        }

        private void PerformAction(int action)
        {
            // Action 0 interrupts the current operation without taking the lock or touching
            // currentAction.
            if (action == ActionNone)
            {
                RaiseInterrupt();
                return;
            }
            object syncRoot = SyncRoot;
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                // Only one action may run at a time. The busy check and the claim of currentAction
                // are made under SyncRoot. An implicit bind runs first for any action other than
                // Bind or Unbind when there is no connection.
                if (currentAction != 0)
                {
                    throw new MailException(ErrorAlreadyBusy, "Busy performing current action.");
                }
                ResetSession();
                // RestorePreviousThread is called here when WaitStart is 0, and in the finally
                // block below when it is nonzero.
                if (WaitStart == 0L)
                {
                    RestorePreviousThread();
                }
                if (!IsConnected2() && (action != ActionBind && action != ActionUnbind))
                {
                    // The implicit bind is a recursive call made while SyncRoot is held. Monitor
                    // is reentrant, so the inner Enter succeeds. The inner call's finally resets
                    // currentAction to 0 before this one claims it, and a failed bind rethrows
                    // here before the action starts.
                    PerformAction(ActionBind);
                }
                currentAction = action;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
            // Result fields and the page cookie are cleared so each operation starts fresh and the
            // first search page is sent without a cookie.
            matchedDn = "";
            resultDescription = "";
            resultCode = 0;
            pageCookie = new byte[0];
            try
            {
                switch (action)
                {
                    case ActionBind:
                        {
                            // Auto-read is forced on so every bind response is parsed. The
                            // caller's setting is restored however the bind ends.
                            bool autoRead = IsAutoRead();
                            try
                            {
                                if (!IsConnected2())
                                {
                                    // Disconnect2 runs the base connection step and, when explicit
                                    // SSL is resolved, the StartTLS exchange above.
                                    Disconnect2();
                                }
                                SetAutoRead(true);
                                // A null token makes GetAuthInfo start a new exchange on its first
                                // pass.
                                saslToken = null;
                                // SASL binds take several round trips. Each pass builds a new
                                // token from the server's last challenge and repeats while the
                                // server answers 14.
                                do
                                {
                                    GetAuthInfo();
                                    ConstructRequest(action);
                                    if (!IsConnected2())
                                    {
                                        // A dropped connection ends the loop quietly. Any recorded
                                        // LastError is still rethrown by the finally block.
                                        return;
                                    }
                                }
                                while (resultCode == 14/*sasl bind in progress */);
                            }
                            finally
                            {
                                SetAutoRead(autoRead);
                            }
                            return;
                        }
                    case ActionUnbind:
                        // Unbind sends the request and then calls ConnectInternal(false). With no
                        // connection it does nothing.
                        if (IsConnected2())
                        {
                            ConstructRequest(action);
                            ConnectInternal(false);
                            return;
                        }
                        break;
                    case ActionSearch:
                    case ActionModify:
                    case ActionModifyRdn:
                    case ActionAdd:
                    case ActionDelete:
                    case ActionCompare:
                    case ActionAbandon:
                    case ActionExtended:
                        ConstructRequest(action);
                        return;
                    case ActionListGroups:
                    case ActionListGroupMembers:
                    case ActionListComputers:
                        {
                            // Each helper is sent as a plain search, while currentAction keeps the
                            // helper code for RaiseDataIn.
                            ConstructRequest(ActionSearch);
                            return;
                        }
                    case ActionChangePassword:
                        {
                            // break instead of return, so the flow still passes through the
                            // finally block like every other case.
                            ConstructRequest(ActionModify);
                            break;
                        }
                }
            }
            finally
            {
                object finalSyncRoot = SyncRoot;
                bool finalLockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(finalSyncRoot, ref finalLockTaken);
                    try
                    {
                        // LastError is whatever an event or RaiseDataIn recorded during the
                        // action. It becomes the caller's exception here.
                        if (LastError != null)
                        {
                            // Error 201 causes a disconnect before the error is rethrown, so the
                            // connection is not reused. currentAction is always reset, even if the
                            // rethrow happens.
                            if (LastError.ErrorCode() == 201)
                            {
                                try
                                {
                                    DisconnectInternal(false, true);
                                }
                                catch (MailException)
                                {

                                }
                            }
                            RethrowLastError();
                        }
                    }
                    finally
                    {
                        // Runs even when RethrowLastError throws, so the session never stays busy
                        // after a failure.
                        currentAction = 0;
                        if (WaitStart != 0L)
                        {
                            RestorePreviousThread();
                        }
                    }
                }
                finally
                {
                    if (finalLockTaken)
                    {
                        System.Threading.Monitor.Exit(finalSyncRoot);
                    }
                }
            }
        }
        private void GetAuthInfo()
        {
            // The mechanism is chosen by the retry-count setting, reused as AuthMechanism: 0
            // simple, 1 DIGEST-MD5, 2 NTLM, 3 or 6 Kerberos. The challenge is the server's
            // previous token as base64, or empty on the first pass.
            string challenge = CodecUtilities.EncodeBase64ToString(saslToken == null ? new byte[0] : saslToken);
            // Used only for DIGEST-MD5. The authorization ID is "u:" followed by the bind DN, for
            // example "u:CN=a,DC=x".
            string authorizationId = "u:" + GetBaseDn();
            string response = null;
            switch (GetRetryCount())
            {
                case 1:
                    // The first pass creates a new DIGEST-MD5 client and answers the server's
                    // challenge with the DN and password.
                    if (saslToken == null)
                    {
                        digestClient = new DigestAuthMechanism();
                        digestClient.SetSecurityLayer(1);
                        digestClient.ProcessChallenge(challenge);
                        response = digestClient.BuildResponse(GetBaseDn(), GetPassword(), authorizationId);
                    }
                    else
                    {
                        digestClient.ProcessChallenge(challenge);
                        // On a later pass the response comes from the client's
                        // server-authentication step.
                        response = digestClient.GetServerAuth();
                    }
                    break;
                case 2:
                case 3:
                case 6:
                    // Without a configured service principal, the default is "LDAP/" plus the
                    // host. For example, host "dc1" gives "LDAP/dc1".
                    string servicePrincipal = GetServicePrincipalName();
                    if (servicePrincipal == null || servicePrincipal.Length == 0)
                    {
                        servicePrincipal = "LDAP/" + GetRemoteHost();
                    }
                    // Mechanism 2 uses NTLM, and 3 and 6 both use Kerberos. Each gets the previous
                    // challenge and returns the next base64 token.
                    response = AuthToken(GetRetryCount() == 2 ? "NTLM" : "Kerberos", GetBaseDn(), GetPassword(), servicePrincipal, challenge);
                    break;
            }
            // The base64 response is decoded into raw bytes for SendRequest. Simple bind leaves
            // the token null, so no SASL token is sent.
            if (response != null)
            { saslToken = CodecUtilities.DecodeBase64FromBytes(CodecUtilities.EncodeLatin1Bytes(response)); }
            else
            { saslToken = null; }
        }
        private void ConstructRequest(int action)
        {
            // The token gets the ID the request is about to use, because SendRequest increments
            // messageId only after writing it. RaiseDataIn compares response IDs with it. With
            // WaitStart 0 there is no token and the send does not wait.
            Token = WaitStart != 0L ? new SessionToken(messageId) : null;
            SendRequest(action, Token);
        }
        /// <summary>
        /// Builds LDAPMessage as a sequence of the message ID, the operation element and optional
        /// [0] controls, sends it and raises an outbound trail. When a token is given, it then
        /// waits for the matching response.
        /// </summary>
        private void SendRequest(int action, SessionToken token)
        {
            TextBuilder2 trail = new TextBuilder2();
            // Response controls from the previous exchange are dropped, so after this call they
            // describe only the reply to this request.
            responseControlOids.SetSize(0);
            responseControlValues.SetSize(0);
            BerCodec message = new BerCodec();
            BerCodec operation = new BerCodec();
            BerCodec list = new BerCodec();
            BerCodec controls;
            // The ID is written and then incremented, so this message carries the old value and
            // the next request gets the new one.
            message.WriteIntegerValue(messageId++);
            switch (action)
            {
                case ActionBind:
                    AppendOperation("bindRequest", messageId - 1, trail);
                    AppendField(null, baseDn, trail);
                    // The bind name is baseDn. The same field is the search base and the entry DN
                    // in other operations.
                    operation.WriteIntegerValue(protocolVersion);
                    operation.WriteOctetStringValue(EncodeString(baseDn));
                    // Mechanism 0 sends a simple bind: the password as context tag [0] (128). The
                    // others send SaslCredentials [3] (163) holding the mechanism name and any
                    // token.
                    if (GetRetryCount() == 0)
                    {
                        AppendField("simple", null, trail);
                        // The password goes straight into the [0] element as encoded string bytes.
                        operation.WriteBytesWithLength(EncodeString(password), ContextSpecificTag);
                    }
                    else
                    {
                        BerCodec credentials = new BerCodec();
                        string mechanism = null;
                        switch (GetRetryCount())
                        {
                            case 1:
                                mechanism = "DIGEST-MD5";
                                AppendField("sasl DIGEST-MD5", null, trail);
                                break;
                            case 2:
                            case 3:
                            case 6:
                                mechanism = "GSS-SPNEGO";
                                AppendField("sasl GSS-SPNEGO", null, trail);
                                break;
                        }
                        // The mechanism name is always sent. The token is added only when
                        // GetAuthInfo produced one.
                        credentials.WriteOctetStringValue(EncodeString(mechanism));
                        if (saslToken != null)
                        {
                            credentials.WriteOctetStringValue(saslToken);
                            AppendField("saslToken", EncodeForTrail(saslToken), trail);
                        }
                        operation.WriteOctetBytes(credentials.GetEncodedBytes(), SaslCredentialsConstructedTag);
                    }
                    // SetOffset gives the operation its tag. RaiseDataIn reads the same value back
                    // with GetBaseOffset.
                    operation.SetOffset(BindRequestTag);
                    break;
                case ActionUnbind:
                    AppendOperation("unbindRequest", messageId - 1, trail);
                    // UnbindRequest is an empty primitive element, so only its tag is written.
                    operation.WriteTagOnly(UnbindRequestTag);
                    break;
                case ActionSearch:
                    AppendOperation("searchRequest", messageId - 1, trail);
                    AppendField(null, baseDn, trail);
                    operation.WriteOctetStringValue(EncodeString(baseDn));
                    // Scope and deref are enumerations. The size and time limits are integers
                    // where 0 means the client asks for no limit.
                    operation.WriteEnumerated(searchScope);
                    operation.WriteEnumerated(derefAliases);
                    operation.WriteIntegerValue(sizeLimit);
                    operation.WriteIntegerValue(timeLimit);
                    // The wire field is attrsOnly, the opposite of typesOnly as stored here.
                    operation.WriteBool(!typesOnly);
                    // The filter text is parsed into its BER form. A malformed filter fails here,
                    // before anything is sent.
                    FilterParser parser = new FilterParser(EncodeString(searchFilter), 0);
                    operation.AppendReader(parser.GetParsedNode());
                    AppendField("filter", searchFilter, trail);
                    // Follow-up page requests reuse the attribute names saved from the first
                    // request, because attributes is overwritten by the entries received.
                    if (pagingInProgress)
                    {
                        AppendField("size", pageSize.ToString() ?? "", trail);
                        AppendField("pageCookie", EncodeForTrail(pageCookie), trail);
                        for (int index = 0; index < pagedAttributeNames.GetCount(); index++)
                        {
                            list.WriteOctetStringValue(EncodeString((string)pagedAttributeNames.GetItem(index)));
                        }
                    }
                    else
                    {
                        // Only the names of the current attributes are requested, and their values
                        // are ignored. An empty list asks for all attributes.
                        for (int index = 0; index < GetAttributeCount(); index++)
                        {
                            list.WriteOctetStringValue(EncodeString(GetAttribute(index).GetName()));
                        }
                        // When paging is on, the names are saved now because the first page's
                        // entries will replace attributes.
                        if (pageSize > 0)
                        {
                            AppendField("size", pageSize.ToString() ?? "", trail);
                            pagedAttributeNames.Clear();
                            for (int index = 0; index < GetAttributeCount(); index++)
                            {
                                pagedAttributeNames.Add(GetAttribute(index).GetName());
                            }
                        }
                    }
                    list.MarkAsSequence();
                    operation.AppendReader(list);
                    operation.SetOffset(SearchRequestTag);
                    break;
                case ActionModify:
                    AppendOperation("modifyRequest", messageId - 1, trail);
                    AppendField(null, baseDn, trail);
                    operation.WriteOctetStringValue(EncodeString(baseDn));
                    // Modify uses each attribute's operation and add does not. BuildModifications
                    // groups the flat attribute list in both cases.
                    operation.AppendReader(BuildModifications(true));
                    operation.SetOffset(ModifyRequestTag);
                    break;
                case ActionModifyRdn:
                    AppendOperation("modifyRDNRequest", messageId - 1, trail);
                    AppendField(null, baseDn, trail);
                    AppendField("newRDN", newRdn, trail);
                    operation.WriteOctetStringValue(EncodeString(baseDn));
                    operation.WriteOctetStringValue(EncodeString(newRdn));
                    // deleteOldRdn goes out as a boolean. newSuperior follows as a [0] element
                    // only when it is non-empty.
                    operation.WriteBool(deleteOldRdn);
                    if (newSuperior.Length != 0)
                    {
                        operation.WriteBytesWithLength(EncodeString(newSuperior), ContextSpecificTag);
                    }
                    operation.SetOffset(ModifyDnRequestTag);
                    break;
                case ActionAdd:
                    AppendOperation("addRequest", messageId - 1, trail);
                    AppendField(null, baseDn, trail);
                    operation.WriteOctetStringValue(EncodeString(baseDn));
                    operation.AppendReader(BuildModifications(false));
                    operation.SetOffset(AddRequestTag);
                    break;
                case ActionDelete:
                    AppendOperation("delRequest", messageId - 1, trail);
                    AppendField(null, baseDn, trail);
                    // DelRequest is primitive: its content is the DN bytes themselves, with no
                    // inner octet string.
                    operation.WriteBytesWithLength(EncodeString(baseDn), DelRequestTag);
                    break;
                case ActionCompare:
                    AppendOperation("compareDNRequest", messageId - 1, trail);
                    AppendField(null, baseDn, trail);
                    // The assertion is the first attribute's name and raw value, in a sequence
                    // after the entry DN.
                    list.WriteOctetStringValue(EncodeString(GetAttribute(0).GetName()));
                    list.WriteOctetStringValue(GetAttributeValues(GetAttribute(0), true));
                    list.MarkAsSequence();
                    operation.WriteOctetStringValue(EncodeString(baseDn));
                    operation.AppendReader(list);
                    operation.SetOffset(CompareRequestTag);
                    break;
                case ActionAbandon:
                    AppendOperation("abandonRequest", messageId - 1, trail);
                    AppendField("abandonMessageId", abandonMessageId.ToString() ?? "", trail);
                    // AbandonRequest is an integer element carrying the abandoned message ID under
                    // application tag 80.
                    operation.WriteIntegerCore(abandonMessageId, AbandonRequestTag);
                    break;
                case ActionExtended:
                    AppendOperation("extendedReq", messageId - 1, trail);
                    operation.SetOffset(ExtendedRequestTag);
                    // The request name is sent as [0]. A value is appended only when one was
                    // given.
                    operation.WriteBytesWithLength(extendedName, ContextSpecificTag);
                    if (extendedValue != null && extendedValue.Length != 0)
                    {
                        operation.WriteBytesWithLength(extendedValue, ContextSpecificTag);
                    }
                    break;
            }
            message.AppendReader(operation);
            controls = null;
            if (action == ActionSearch)
            {
                // Page and sort controls are attached only to searches. The helper list actions
                // reach here as ActionSearch, so they get them too.
                if (pageControl.GetBaseOffset() != 0 || sortControl.GetBaseOffset() != 0)
                {
                    controls = new BerCodec();
                    controls.AppendReader(pageControl);
                    controls.AppendReader(sortControl);
                }
            }
            if (requestControlOids.GetCount() > 0)
            {
                if (controls == null)
                {
                    controls = new BerCodec();
                }
                for (int index = 0; index < requestControlOids.GetCount(); index++)
                {
                    BerCodec control = new BerCodec();
                    control.WriteOctetStringValue((byte[])requestControlOids.GetItem(index));
                    // User request controls are always sent as non-critical. An empty value leaves
                    // out the controlValue field.
                    control.WriteBool(false);
                    byte[] controlValue = (byte[])requestControlValues.GetItem(index);
                    if (controlValue.Length != 0)
                    {
                        control.WriteOctetStringValue(controlValue);
                    }
                    control.MarkAsSequence();
                    controls.AppendReader(control);
                }
            }
            if (controls != null)
            {
                // 160 is 0xA0, the constructed context tag [0] that marks the controls field of
                // LDAPMessage.
                controls.SetOffset(160);
                message.AppendReader(controls);
            }
            message.MarkAsSequence();
            byte[] encoded = message.GetEncodedBytes();
            SendRaw2(encoded);
            // Direction 0 marks outbound traffic. The trail text and a hex dump of the exact bytes
            // are both raised.
            RaisePiTrail(0, trail.GetText(), FormatHexDump(encoded));
            // Unbind and abandon get no response. Without a token, the request is fire-and-forget.
            if (action == ActionUnbind || action == ActionAbandon || token == null)
            {
                return;
            }
            // Blocks until RaiseDataIn marks the token done. A dropped connection ends the wait
            // with a protocol error.
            while (!token.IsActive())
            {
                if (!IsConnected2())
                {
                    throw new MailException(ErrorProtocol, "Protocol error.");
                }
                WaitRemaining();
            }
        }
        /// <summary>
        /// Each line shows the offset, 16 hex byte columns and the same bytes as text. For example,
        /// 20 bytes give two lines: the second shows 4 bytes and 12 blank columns. Bytes outside 32
        /// to 126 show as "." in the text part.
        /// </summary>
        private string FormatHexDump(byte[] data)
        {
            Support.TextBuilder dump = new Support.TextBuilder();
            Support.TextBuilder text = new Support.TextBuilder();
            int length = data.Length;
            // The length is rounded up to a multiple of 16 so the last dump line is padded. For
            // example, 20 bytes gives 32, which is two lines.
            int paddedLength = ((length % 16) == 0) ? length : length + (16 - (length % 16));
            int column;
            for (int offset = 0; offset < paddedLength; offset += 16)
            {
                if (offset > 0)
                {
                    dump.Append(LineBreak);
                }
                dump.Append(CodecUtilities.FormatLongAsHexText(offset, 4, true));
                dump.Append("  ");
                text.SetLength(0);
                for (column = 0; column < 16; ++column)
                {
                    char shown;
                    if (offset + column < length)
                    {
                        dump.Append(CodecUtilities.FormatLongAsHexText(data[offset + column], 1, true));
                        int code;
                        if (data[offset + column] >= 32 && data[offset + column] <= 126)
                        {
                            code = data[offset + column];
                        }
                        else
                        {
                            code = '.';
                        }
                        shown = (char)code;
                    }
                    else
                    {
                        dump.Append("  ");
                        shown = ' ';
                    }
                    dump.Append(' ');
                    text.Append(shown);
                }
                dump.Append("  ").Append(text.GetText());
            }
            return dump.GetText();
        }
        /// <summary>
        /// Gives the trail's name for an LDAP result code. For example, 49 gives
        /// "invalidCredentials(49)" and an unlisted code such as 9 gives "unknown(9)".
        /// </summary>
        private string DescribeResultCode(int code)
        {
            switch (code)
            {
                case 0:
                    return "success(" + code + ")";
                case 1:
                    return "operationsError(" + code + ")";
                case 2:
                    return "protocolError(" + code + ")";
                case 3:
                    return "timeLimitExceeded(" + code + ")";
                case 4:
                    return "sizeLimitExceeded(" + code + ")";
                case 5:
                    return "compareFalse(" + code + ")";
                case 6:
                    return "compareTrue(" + code + ")";
                case 7:
                    return "authMethodNotSupported(" + code + ")";
                case 8:
                    return "strongerAuthRequired(" + code + ")";
                case 10:
                    return "referral(" + code + ")";
                case 11:
                    return "adminLimitExceeded(" + code + ")";
                case 12:
                    return "unavailableCriticalExtension(" + code + ")";
                case 13:
                    return "confidentialityRequired(" + code + ")";
                case 14:
                    return "saslBindInProgress(" + code + ")";
                case 16:
                    return "noSuchAttribute(" + code + ")";
                case 17:
                    return "undefinedAttributeType(" + code + ")";
                case 18:
                    return "inappropriateMatching(" + code + ")";
                case 19:
                    return "constraintViolation(" + code + ")";
                case 20:
                    return "attributeOrValueExists(" + code + ")";
                case 21:
                    return "invalidAttributeSyntax(" + code + ")";
                case 32:
                    return "noSuchObject(" + code + ")";
                case 33:
                    return "aliasProblem(" + code + ")";
                case 34:
                    return "invalidDNSyntax(" + code + ")";
                case 36:
                    return "aliasDereferencingProblem(" + code + ")";
                case 48:
                    return "inappropriateAuthentication(" + code + ")";
                case 49:
                    return "invalidCredentials(" + code + ")";
                case 50:
                    return "insufficientAccessRights(" + code + ")";
                case 51:
                    return "busy(" + code + ")";
                case 52:
                    return "unavailable(" + code + ")";
                case 53:
                    return "unwillingToPerform(" + code + ")";
                case 54:
                    return "loopDetect(" + code + ")";
                case 64:
                    return "namingViolation(" + code + ")";
                case 65:
                    return "objectClassViolation(" + code + ")";
                case 66:
                    return "notAllowedOnNonLeaf(" + code + ")";
                case 67:
                    return "notAllowedOnRDN(" + code + ")";
                case 68:
                    return "entryAlreadyExists(" + code + ")";
                case 69:
                    return "objectClassModsProhibited(" + code + ")";
                case 71:
                    return "affectsMultipleDSAs(" + code + ")";
                case 80:
                    return "other(" + code + ")";
                default:
                    return "unknown(" + code + ")";
            }
        }
        /// <summary>
        /// Encodes bytes for the trail with ByteStream format 8, the same format
        /// ParseRequestControls decodes and BuildControlsString encodes.
        /// </summary>
        private string EncodeForTrail(byte[] data)
        {
            ByteStream encoder = new ByteStream(null,new object());
            encoder.SetDecodedData(data);
            encoder.SetFormat(8);
            encoder.Encode();
            return CodecUtilities.DecodeLatin1Bytes(encoder.GetEncodedData());
        }
        /// <summary>
        /// Writes the operation name and message ID. For example, "searchRequest" and 5 give
        /// "searchRequest(5)".
        /// </summary>
        private void AppendOperation(string operation, int id, TextBuilder2 trail)
        {
            trail.Append(string.Concat(new object[]
			{
				operation,
				"(",
				id,
				")"
			}));
        }
        /// <summary>
        /// Both empty adds nothing. Only a value adds " \"value\"". Only a name adds " name". Both
        /// add " name=\"value\"", for example ` filter="(cn=a)"`.
        /// </summary>
        private void AppendField(string name, string value, TextBuilder2 trail)
        {
            if (CodecUtilities.IsNullOrEmpty(name) && CodecUtilities.IsNullOrEmpty(value))
            {
                return;
            }
            if (CodecUtilities.IsNullOrEmpty(name) && !CodecUtilities.IsNullOrEmpty(value))
            {
                trail.Append(" \"" + value + "\"");
                return;
            }
            if (!CodecUtilities.IsNullOrEmpty(name) && CodecUtilities.IsNullOrEmpty(value))
            {
                trail.Append(" " + name);
                return;
            }
            trail.Append(" " + name + "=\"" + value + "\"");
        }
        /// <summary>
        /// Escapes the filter special characters backslash, "*", "(", ")" and NUL as \XX hex so
        /// user text cannot change the filter's structure.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (value == null)
            {
                return "";
            }
            // For example, "a*(b)" becomes "a\2a\28b\29". Null input gives "".
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char character in value)
            {
                switch (character)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(character);
                        break;
                }
            }
            return escaped.ToString();
        }
        /// <summary>
        /// Escapes an RDN value per RFC 4514 (backslash before " + , ; &lt; &gt; \, a leading "#" or
        /// space and a trailing space; NUL as \00) so user text cannot change the DN's structure.
        /// </summary>
        private static string EscapeDnValue(string value)
        {
            if (value == null)
            {
                return "";
            }
            // For example, " #a,b " becomes "\ #a\,b\ ": the leading space and the trailing space
            // are escaped, the "#" is not because it is at index 1, and the comma is escaped. A
            // single space " " becomes "\ ".
            StringBuilder escaped = new StringBuilder(value.Length);
            for (int index = 0; index < value.Length; index++)
            {
                char character = value[index];
                switch (character)
                {
                    case '"':
                    case '+':
                    case ',':
                    case ';':
                    case '<':
                    case '>':
                    case '\\':
                        escaped.Append('\\').Append(character);
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    case '#':
                        escaped.Append(index == 0 ? "\\#" : "#");
                        break;
                    case ' ':
                        escaped.Append(index == 0 || index == value.Length - 1 ? "\\ " : " ");
                        break;
                    default:
                        escaped.Append(character);
                        break;
                }
            }
            return escaped.ToString();
        }
        private BerCodec BuildModifications(bool withOperations)
        {
            BerCodec modifications = new BerCodec();
            BerCodec attribute = null;
            BerCodec values = null;
            int operation = -1;
            // The loop runs one step past the last attribute so the final attribute group gets
            // written. An entry with an empty name is an extra value of the named attribute before
            // it. For example, [cn=a, ""=b, sn=c] becomes cn{a,b} and sn{c}.
            for (int index = 0; index <= GetAttributeCount(); index++)
            {
                // A group closes when the next named attribute is reached or when the loop runs
                // past the end.
                if (index == GetAttributeCount() || GetAttribute(index).GetName().Length > 0)
                {
                    if (values != null)
                    {
                        values.MarkAsSet();
                        attribute.AppendReader(values);
                        attribute.MarkAsSequence();
                        // Modify wraps each attribute in a change sequence with its operation. Add
                        // uses -1, which writes plain attribute sequences.
                        if (operation != -1)
                        {
                            BerCodec change = new BerCodec();
                            // Context tag 10 is the universal ENUMERATED tag, used here for the
                            // modify operation (0 add, 1 delete, 2 replace).
                            change.WriteIntegerCore(operation, 10);
                            change.AppendReader(attribute);
                            change.MarkAsSequence();
                            modifications.AppendReader(change);
                        }
                        else
                        {
                            modifications.AppendReader(attribute);
                        }
                    }
                    // A new attribute and value set start for the next group. At the end index
                    // they are created but never written.
                    attribute = new BerCodec();
                    values = new BerCodec();
                    if (index < GetAttributeCount())
                    {
                        attribute.WriteOctetStringValue(EncodeString(GetAttribute(index).GetName()));
                        operation = withOperations ? GetAttribute(index).GetModOp() : -1;
                    }
                }
                if (index < GetAttributeCount())
                {
                    // Raw bytes are used, so string values are first encoded with the session's
                    // encoding by GetAttributeValues.
                    byte[] value = GetAttributeValues(GetAttribute(index), true);
                    // During a modify, a delete (operation 1) with an empty value is sent with no
                    // values, which removes the whole attribute.
                    if (currentAction != ActionModify || operation != 1 || (value != null && value.Length != 0))
                    {
                        values.WriteOctetStringValue(value);
                    }
                }
            }
            modifications.MarkAsSequence();
            return modifications;
        }
        /// <summary>
        /// Returns the first RDN of the DN, up to the first unquoted comma after "=". For example,
        /// "CN=a\"b,c\",OU=x" gives "CN=a\"b,c\"".
        /// </summary>
        private string GetFirstRdn(string dn)
        {
            // A DN with no unquoted comma after "=" returns the whole DN, and an empty DN returns
            // "". Every character up to the first "=" belongs to the attribute type, even a comma.
            string rdn = "";
            bool inType = true;
            bool inQuotes = false;
            for (int index = 0; index < dn.Length; index++)
            {
                char character = dn[index];
                if (inType)
                {
                    if (character == '=')
                    {
                        inType = false;
                    }
                    rdn += character.ToString();
                }
                else if (inQuotes)
                {
                    if (character == '"')
                    {
                        inQuotes = false;
                    }
                    rdn += character.ToString();
                }
                else if (character == '"')
                {
                    inQuotes = true;
                    rdn += character.ToString();
                }
                else
                {
                    if (character == ',')
                    {
                        inType = true;
                        break;
                    }
                    rdn += character.ToString();
                }
            }
            return rdn;
        }
        private void ReadAttributes(BerCodec list)
        {
            // The list is replaced rather than cleared, so a list reference taken before the entry
            // arrived still holds the previous entry.
            attributes = new Support.ObjectList();
            for (int index = 0; ; index++)
            {
                // Each PartialAttribute becomes one DirectoryAttribute named after its type plus
                // one unnamed attribute for each further value. This is the same flat layout
                // BuildModifications reads back. maxAttributes of -1 means no limit.
                BerCodec entry = list.TryReadChildReader(index, 447);
                if (entry == null)
                {
                    return;
                }
                // In each PartialAttribute, element 0 is the type and element 1 is the value set.
                BerCodec values = entry.ReadChildReaderAt(1);
                byte[] firstValue = new byte[0];
                // An attribute with an empty value set is still added, with an empty first value.
                try
                {
                    firstValue = values.ReadBytesAt(0);
                }
                catch (MailException)
                {
                }
                // For example, with maxAttributes 2, an entry with cn values {a, b, c} keeps cn=a
                // and an unnamed b and drops c. Later values are still read, only not kept.
                if (maxAttributes == -1 || attributes.GetCount() < maxAttributes)
                {
                    attributes.Add(new DirectoryAttribute(this, DecodeString(entry.ReadBytesAt(0)), firstValue, UniversalSequenceType));
                }
                int valueIndex = 1;
                while (true)
                {
                    byte[] value = values.TryReadBytes(valueIndex++, 447);
                    if (value == null)
                    {
                        break;
                    }
                    if (maxAttributes == -1 || attributes.GetCount() < maxAttributes)
                    {
                        attributes.Add(new DirectoryAttribute(this, "", value, UniversalSequenceType));
                    }
                }
            }
        }
        /// <summary>
        /// Throws 202 for an index outside the list, so Compare with no attributes fails this way.
        /// </summary>
        public DirectoryAttribute GetAttribute(int index)
        {
            CheckAttributeIndex(index);
            return (DirectoryAttribute)attributes.GetItem(index);
        }
        internal void CheckAttributeIndex(int index)
        {
            if (index < 0 || index >= attributes.GetCount())
            {
                throw new MailException(202, "Invalid LDAPAttributeIndex.");
            }
        }
        public Support.ObjectList GetAttributes()
        {
            return attributes;
        }
        public int GetAttributeCount()
        {
            return attributes.GetCount();
        }
        private void SetAttributeCount(int count)
        {
            if (count < 0)
            {
                throw new MailException(202, "Invalid LDAPAttributeCount.");
            }
            attributes.SetSize(count);
        }
        /// <summary>
        /// Setting the provider makes the attribute's values use this session's string encoding.
        /// </summary>
        public void AddAttribute(DirectoryAttribute attribute)
        {
            attribute.SetProvider(this);
            attributes.Add(attribute);
        }
        public void RemoveAttribute(int index)
        {
            attributes.RemoveAt(index);
        }
        public StringValue GetReference(int index)
        {
            CheckReferenceIndex(index);
            return (StringValue)references.GetItem(index);
        }
        /// <summary>
        /// Besides the range check, this fills an empty slot with a blank StringValue so
        /// GetReference never returns null.
        /// </summary>
        internal void CheckReferenceIndex(int index)
        {
            if (index < 0 || index >= references.GetCount())
            {
                throw new MailException(202, "Invalid LDAPReferenceIndex.");
            }
            if (references.GetItem(index) == null)
            {
                references.SetItem(new StringValue(), index);
            }
        }
        public Support.ObjectList GetReferences()
        {
            return references;
        }
        public int GetReferenceCount()
        {
            return references.GetCount();
        }
        public string GetBaseDn()
        {
            return baseDn;
        }
        public void SetBaseDn(string dn)
        {
            // Null becomes "", so baseDn is never null when SendRequest encodes it.
            baseDn = ((dn != null) ? dn : "");
        }
        public bool GetDeleteOldRdn()
        {
            return deleteOldRdn;
        }
        public void SetDeleteOldRdn(bool value)
        {
            deleteOldRdn = value;
        }
        public int GetMessageId()
        {
            return messageId;
        }
        /// <summary>
        /// The next request uses this ID, and later requests count up from it.
        /// </summary>
        public void SetMessageId(int id)
        {
            messageId = id;
        }
        public string GetNewRdn()
        {
            return newRdn;
        }
        public void SetNewRdn(string rdn)
        {
            newRdn = ((rdn != null) ? rdn : "");
        }
        public string GetPassword()
        {
            return password;
        }
        public void SetPassword(string value)
        {
            password = ((value != null) ? value : "");
        }
        /// <summary>
        /// Values outside 0 to 3, other than 6, fall back to 0 (simple bind).
        /// </summary>
        public override void SetRetryCount(int mechanism)
        {
            if (mechanism != 6)
            {
                if (mechanism < 0 || mechanism >= 4)
                {
                    mechanism = 0;
                }
            }
            base.SetRetryCount(mechanism);
        }
        public override string GetEncoding()
        {
            // Protocol version 3 uses UTF-8. Older versions use the platform's default charset.
            if (protocolVersion >= 3)
            {
                return "UTF-8";
            }
            return TextEncoder.GetDefaultCharset();
        }
        public int GetResultCode()
        {
            return resultCode;
        }
        /// <summary>
        /// Holds the server's diagnostic message, or the bracketed name from GetResultCodeName when
        /// the server sent none.
        /// </summary>
        public string GetResultDiagnostic()
        {
            return resultDescription;
        }
        /// <summary>
        /// Set from the matchedDN of the last result, or from the DN of the last search entry
        /// received.
        /// </summary>
        public string GetMatchedDn()
        {
            return matchedDn;
        }
        public int GetDerefAliases()
        {
            return derefAliases;
        }
        public void SetDerefAliases(int value)
        {
            derefAliases = value;
        }
        public bool GetTypesOnly()
        {
            return typesOnly;
        }
        public void SetTypesOnly(bool value)
        {
            typesOnly = value;
        }
        public int GetSearchScope()
        {
            return searchScope;
        }
        public void SetSearchScope(int scope)
        {
            searchScope = scope;
        }
        public int GetSizeLimit()
        {
            return sizeLimit;
        }
        public void SetSizeLimit(int limit)
        {
            sizeLimit = limit;
        }
        public int GetTimeLimit()
        {
            return timeLimit;
        }
        public void SetTimeLimit(int limit)
        {
            timeLimit = limit;
        }
        public string GetHost()
        {
            return GetRemoteHost();
        }
        /// <summary>
        /// Host and port pass straight through to the remote-host and remote-port settings of the
        /// base session.
        /// </summary>
        public void SetHost(string host)
        {
            SetRemoteHost(host);
        }
        public int GetPort2()
        {
            return GetRemotePort();
        }
        public void SetPort2(int port)
        {
            SetRemotePort(port);
        }
        /// <summary>
        /// Input is space-separated OID and base64-value pairs. A missing value becomes an empty
        /// array.
        /// </summary>
        public void ParseRequestControls(string text, Support.ObjectList oids, Support.ObjectList values)
        {
            // Both lists are emptied first, so the text replaces all earlier controls.
            Support.StringTokenizer tokens = new Support.StringTokenizer(text);
            ByteStream decoder = new ByteStream(null, SyncRoot);
            decoder.SetFormat(8);
            oids.SetSize(0);
            values.SetSize(0);
            while (tokens.HasMoreTokens())
            {
                string oid = tokens.NextToken();
                byte[] value = new byte[0];
                // Tokens are taken in pairs. For example, "oidA valueA oidB" gives two controls,
                // and the second has an empty value.
                if (tokens.HasMoreTokens())
                {
                    decoder.SetEncodedData(CodecUtilities.EncodeLatin1Bytes(tokens.NextToken()));
                    decoder.PerformAction(1);
                    value = decoder.GetDecodedData();
                }
                // The OID is stored as Latin-1 bytes, the form SendRequest writes and ReadControls
                // compares.
                oids.Add(CodecUtilities.EncodeLatin1Bytes(oid));
                values.Add(value);
            }
        }
        public string BuildControlsString(Support.ObjectList oids, Support.ObjectList values)
        {
            Support.TextBuilder result = new Support.TextBuilder();
            ByteStream encoder = new ByteStream(null, SyncRoot);
            encoder.SetFormat(8);
            // Produces "oid value" pairs separated by spaces, the same layout ParseRequestControls
            // reads.
            for (int index = 0; index < oids.GetCount(); index++)
            {
                if (index > 0)
                {
                    result.Append(' ');
                }
                encoder.SetDecodedData((byte[])values.GetItem(index));
                encoder.PerformAction(2);
                result.Append(CodecUtilities.DecodeLatin1Bytes((byte[])oids.GetItem(index)));
                result.Append(' ');
                byte[] encoded = encoder.GetEncodedData();
                // An empty value is written as "-".
                string text = (encoded.Length != 0) ? CodecUtilities.DecodeLatin1Bytes(encoded) : "-";
                result.Append(text);
            }
            return result.GetText();
        }
        public string GetSortKeys()
        {
            return sortKeys;
        }
        public void SetSortKeys(string keys)
        {
            // The old control is dropped first, so empty or null keys leave no sort control at
            // all.
            sortControl = new BerCodec();
            sortKeys = CodecUtilities.NullToEmptyString(keys);
            if (sortKeys.Length == 0)
            {
                return;
            }
            Support.StringTokenizer tokens = new Support.StringTokenizer(CodecUtilities.NullToEmptyString(sortKeys));
            BerCodec keyList = new BerCodec();
            while (tokens.HasMoreTokens())
            {
                string matchingRule = null;
                string attribute = tokens.NextToken();
                // Sort key syntax is [-]attribute[/matchingRule]. A leading "-" sets reverseOrder
                // [1], and the rule is sent as orderingRule [0].
                bool reverse = attribute.StartsWith("-", System.StringComparison.Ordinal);
                if (reverse)
                {
                    attribute = CodecUtilities.SubstringFrom(attribute, 1);
                }
                int slash = attribute.IndexOf("/", System.StringComparison.Ordinal);
                if (slash != -1)
                {
                    matchingRule = CodecUtilities.SubstringFrom(attribute, slash + 1);
                    attribute = CodecUtilities.SubstringRange(attribute, 0, slash);
                }
                BerCodec key = new BerCodec();
                // Key names and rules use TextEncoder, not EncodeString, so they do not depend on
                // the protocol version.
                key.WriteOctetStringValue(TextEncoder.GetBytes(attribute));
                if (matchingRule != null)
                {
                    key.WriteBytesWithLength(TextEncoder.GetBytes(matchingRule), ContextSpecificTag);
                }
                key.WriteBoolWithTag(reverse, ContextSpecificTag1);
                key.MarkAsSequence();
                keyList.AppendReader(key);
            }
            keyList.MarkAsSequence();
            // The control is non-critical. Its value is the encoded key list as an octet string.
            sortControl.WriteOctetStringValue(SortControlOid);
            sortControl.WriteBool(false);
            sortControl.WriteOctetStringValue(keyList.GetEncodedBytes());
            sortControl.MarkAsSequence();
        }
        internal void BuildPageControl()
        {
            pageControl = new BerCodec();
            // A page size of 0 leaves the page control empty, so no paged-results control is sent.
            if (pageSize == 0)
            {
                return;
            }
            // The control value is a sequence of the page size and the current cookie. An empty
            // cookie asks for the first page.
            BerCodec value = new BerCodec();
            value.WriteIntegerValue(pageSize);
            value.WriteOctetStringValue(pageCookie);
            value.MarkAsSequence();
            pageControl.WriteOctetStringValue(PagedResultsOid);
            pageControl.WriteBool(false);
            pageControl.WriteOctetStringValue(value.GetEncodedBytes());
            pageControl.MarkAsSequence();
        }
        public int GetPageSize()
        {
            return pageSize;
        }
        /// <summary>
        /// Changing the page size discards any cookie, so the next search starts from the first
        /// page.
        /// </summary>
        public void SetPageSize(int size)
        {
            pageSize = size;
            pageCookie = new byte[0];
            BuildPageControl();
        }
        /// <summary>
        /// Supplies a diagnostic when the server sends an empty one. Codes not listed, such as 10
        /// or 14, give "".
        /// </summary>
        internal static string GetResultCodeName(int code)
        {
            switch (code)
            {
                case 0:
                    return "[ok]";
                case 1:
                    return "[operations error]";
                case 2:
                    return "[protocol error]";
                case 3:
                    return "[time limit exceeded]";
                case 4:
                    return "[size limit exceeded]";
                case 5:
                    return "[false]";
                case 6:
                    return "[true]";
                case 7:
                    return "[auth method not supported]";
                case 8:
                    return "[strong auth required]";
                case 16:
                    return "[no such attribute]";
                case 17:
                    return "[undefined attribute type]";
                case 18:
                    return "[inappropriate matching]";
                case 19:
                    return "[constraint violation]";
                case 20:
                    return "[attribute or value exists]";
                case 21:
                    return "[invalid attribute syntax]";
                case 32:
                    return "[no such object]";
                case 33:
                    return "[alias problem]";
                case 34:
                    return "[invalid dn syntax]";
                case 35:
                    return "[is leaf]";
                case 36:
                    return "[alias dereferencing problem]";
                case 48:
                    return "[inappropriate authentication]";
                case 49:
                    return "[invalid credentials]";
                case 50:
                    return "[insufficient access rights]";
                case 51:
                    return "[busy]";
                case 52:
                    return "[unavailable]";
                case 53:
                    return "[unwilling to perform]";
                case 54:
                    return "[loop detect]";
                case 64:
                    return "[naming violation]";
                case 65:
                    return "[object class violation]";
                case 66:
                    return "[not allowed on non leaf]";
                case 67:
                    return "[not allowed on rdn]";
                case 68:
                    return "[entry already exists]";
                case 69:
                    return "[object class mods prohibited]";
                case 80:
                    return "[other]";
            }
            return "";
        }
        /// <summary>
        /// Reads the controls until ReadChildReaderAt fails past the last one. An error inside one
        /// control is swallowed so later controls are still read.
        /// </summary>
        internal void ReadControls(BerCodec list)
        {
            BerCodec control;
            BerCodec value = null;
            for (int index = 0; ; index++)
            {
                try
                {
                    control = list.ReadChildReaderAt(index);
                    byte[] oid = control.ReadBytesAt(0);
                    int position = 1;
                    try
                    {
                        value = control.ReadChildReaderAt(position);
                    }
                    catch (MailException)
                    {
                    }
                    // A control is a sequence of OID, optional criticality boolean, and optional
                    // value. If the element at 1 is the boolean, the value is read from the next
                    // position.
                    if (value != null && value.GetBaseOffset() == 1)
                    {
                        try
                        {
                            value = control.ReadChildReaderAt(++position);
                        }
                        catch (MailException)
                        {
                        }
                    }
                    // The value is taken as raw bytes at its position, or as an empty array when
                    // the control has none.
                    byte[] valueBytes = (value != null) ? control.ReadBytesAt(position) : new byte[0];
                    try
                    {
                        // For the paged-results response, the cookie is element 1 of the inner
                        // sequence. While a page control is active, this control is used by paging
                        // and is not added to ResponseControls.
                        if (ByteBuffer.AreEqual(oid, PagedResultsOid))
                        {
                            value.TrimToContent();
                            pageCookie = value.ReadBytesAt(1);
                            if (pageControl.GetBaseOffset() != 0)
                            {
                                continue;
                            }
                        }
                        responseControlOids.Add(oid);
                        responseControlValues.Add(valueBytes);
                    }
                    catch (MailException)
                    {
                    }
                }
                catch (MailException)
                {
                    break;
                }
            }
        }
        private void ReadReferences(int tag, BerCodec list, int responseId)
        {
            try
            {
                // Previous references are cleared, so the list holds only this message's referrals
                // or reference URLs.
                references.Clear();
                int index = 0;
                while (true)
                {
                    // The loop ends when ReadBytesAt fails past the last element, and that
                    // exception is swallowed.
                    string reference = DecodeString(list.ReadBytesAt(index));
                    references.Add(new StringValue(reference));
                    // Referrals inside a result, passed in as tag 101, are only stored. A
                    // SearchResultReference also raises events for each URL.
                    if (tag == SearchResultReferenceTag)
                    {
                        RaiseSearchReference(responseId, reference);
                        if (reportReferencesAsResults)
                        {
                            RaiseSearchResult(responseId, reference);
                        }
                    }
                    index++;
                }
            }
            catch (MailException)
            {

            }
        }
        /// <summary>
        /// A string value is written into the raw value on each call. raw selects the raw bytes or
        /// the attribute's own GetValue form.
        /// </summary>
        public byte[] GetAttributeValues(DirectoryAttribute attribute, bool raw)
        {
            // A string value is encoded with the session's encoding before the raw bytes are
            // returned.
            if (attribute.GetStringValue() != null)
            {
                byte[] encoded = EncodeString(attribute.GetStringValue());
                attribute.SetRawValue(encoded);
                attribute.SetProvider(this);
            }
            if (!raw)
            {
                return attribute.GetValue();
            }
            return attribute.GetRawValue();
        }
        /// <summary>
        /// Version 3 and above decode with DecodeUtf8TrimNull and encode with EncodeUtf8Direct.
        /// Lower versions use the other helper pair.
        /// </summary>
        public string DecodeString(byte[] data)
        {
            if (protocolVersion >= 3)
            {
                return CodecUtilities.DecodeUtf8TrimNull(data);
            }
            return CodecUtilities.DecodeUtf8Bytes(data);
        }
        public byte[] EncodeString(string text)
        {
            if (protocolVersion >= 3)
            {
                return CodecUtilities.EncodeUtf8Direct(text);
            }
            return CodecUtilities.EncodeUtf8Bytes(text);
        }
        public bool GetFriendlyGuid()
        {
            return friendlyGuid;
        }
        public void SetFriendlyGuid(bool value)
        {
            friendlyGuid = value;
        }
        public bool GetFriendlySid()
        {
            return friendlySid;
        }
        public void SetFriendlySid(bool value)
        {
            friendlySid = value;
        }
        /// <summary>
        /// Incoming bytes are added to receiveBuffer and decoded one whole LDAPMessage at a time.
        /// Consumed bytes are dropped only at the end, so a partial message stays buffered until
        /// more data arrives.
        /// </summary>
        public override void RaiseDataIn(byte[] data, bool endOfData)
        {
            receiveBuffer.AppendBytes(data);
            try
            {
                while (receiveBuffer.HasMoreData())
                {
                    // When auto-read is off, parsing stops and the remaining bytes stay buffered.
                    // SetAutoRead(true) calls RaiseDataIn with an empty array to resume parsing
                    // them.
                    if (!IsAutoRead())
                    {
                        return;
                    }
                    BerCodec message = receiveBuffer.ReadSequenceReader();
                    // Element 0 of each message is its message ID, which is matched against the
                    // pending token.
                    int responseId = message.SkipAndReadInt(0);
                    // With IgnoreUnidentifiedPackets set, a message is skipped if its ID does not
                    // match the pending token or the token has already completed. Parsing then
                    // goes on with any further messages in the buffer.
                    if (ignoreUnidentifiedPackets && Token != null)
                    {
                        if (Token.GetId() != responseId || Token.IsActive())
                        {
                            continue;
                        }
                    }
                    // Element 1 is the protocol operation. Its tag selects the trail label and the
                    // handling below.
                    BerCodec operation = message.ReadChildReaderAt(1);
                    int tag = operation.GetBaseOffset();
                    TextBuilder2 trail = new TextBuilder2();
                    switch (tag)
                    {
                        case 97/*kldap_BindResponse*/:
                            AppendOperation("bindResponse", responseId, trail);
                            break;
                        case 103/*kldap_ModifyResponse*/:
                            AppendOperation("modifyResponse", responseId, trail);
                            break;
                        case 105/*kldap_AddResponse*/:
                            AppendOperation("addResponse", responseId, trail);
                            break;
                        case 107/*kldap_DelResponse*/:
                            AppendOperation("delResponse", responseId, trail);
                            break;
                        case 109/*kldap_ModifyDNResponse*/:
                            AppendOperation("modifyRDNResponse", responseId, trail);
                            break;
                        case 111/*kldap_CompareResponse*/:
                            AppendOperation("compareDNResponse", responseId, trail);
                            break;
                        case 101/*kldap_SearchResDone*/:
                            AppendOperation("searchResDone", responseId, trail);
                            break;
                        case 115/*kldap_SearchResRef*/:
                            AppendOperation("searchResRef", responseId, trail);
                            break;
                        case 100/*kldap_SearchResEntry*/:
                            AppendOperation("searchResEntry", responseId, trail);
                            break;
                        case 120:
                            AppendOperation("extendedResp", responseId, trail);
                            break;
                    }
                    switch (tag)
                    {
                        case 97:
                        case 101:
                        case 103:
                        case 105:
                        case 107:
                        case 109:
                        case 111:
                            // LDAPResult layout: result code at 0, matchedDN at 1, diagnostic
                            // message at 2, and an optional referral or SASL credentials at 3.
                            resultCode = operation.SkipAndReadInt(0);
                            AppendField(DescribeResultCode(resultCode), null, trail);
                            matchedDn = DecodeString(operation.ReadBytesAt(1));
                            AppendField(null, matchedDn, trail);
                            resultDescription = DecodeString(operation.ReadBytesAt(2));
                            if (resultDescription.Length == 0)
                            {
                                resultDescription = GetResultCodeName(resultCode);
                            }
                            else
                            {
                                AppendField("desc", resultDescription, trail);
                            }
                            // Result code 14 (saslBindInProgress) carries the server's next SASL
                            // token at index 3. Bind keeps looping while resultCode is 14 and
                            // feeds this token back through GetAuthInfo.
                            if (resultCode == 14/*sasl bind in progress */)
                            {
                                // Marking the token makes SendRequest return, and the bind loop in
                                // PerformAction then sends the next token.
                                saslToken = operation.ReadBytesAt(3);
                                AppendField("saslToken", EncodeForTrail(saslToken), trail);
                                if (Token != null)
                                {
                                    Token.SetActive(true);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Element 3 holds the referral when present. Tag 101 stores
                                    // the URLs without raising reference events. A missing element
                                    // throws, and that is ignored.
                                    ReadReferences(101, operation.ReadChildReaderAt(3), responseId);
                                }
                                catch (Exception)
                                {

                                }
                                // SearchResultDone (101) is not reported through RaiseResult here.
                                // The control-handling switch below completes it, either by asking
                                // for the next page or by raising SearchComplete.
                                if (tag != 101)
                                {
                                    RaiseResult(responseId, matchedDn, resultCode, resultDescription);
                                    // references is replaced only after the event, so a Result
                                    // handler can still read the referrals.
                                    references = new Support.ObjectList();
                                    if (Token != null)
                                    {
                                        Token.SetActive(true);
                                    }
                                }
                            }
                            break;
                        case 115:
                            // A SearchResultReference is itself the sequence of URLs, so the
                            // operation is passed directly.
                            ReadReferences(SearchResultReferenceTag, operation, responseId);
                            break;
                        case 100:
                            // The entry's DN is kept in matchedDn, which the SearchResult event
                            // then reports.
                            matchedDn = DecodeString(operation.ReadBytesAt(0));
                            AppendField(null, matchedDn, trail);
                            BerCodec entryAttributes = operation.ReadChildReaderAt(1);
                            ReadAttributes(entryAttributes);
                            // For the list helpers, each entry is turned into a typed event using
                            // fixed attribute names. Plain search results are raised only when
                            // GetUserGroups has not suppressed them.
                            if (currentAction == ActionListGroups)
                            {
                                RaiseGroupFound(GetAttributeValue("name"), GetAttributeValue("description"), GetAttributeValue("distinguishedName"));
                            }
                            else if (currentAction == ActionListGroupMembers)
                            {
                                RaiseUserFound(GetAttributeValue("name"), GetAttributeValue("description"), GetAttributeValue("lastLogon"), GetAttributeValue("memberOf"), GetAttributeValue("distinguishedName"));
                            }
                            else if (currentAction == ActionListComputers)
                            {
                                string logonCountText = GetAttributeValue("logonCount");
                                // logonCount becomes 0 when the attribute is missing. int.Parse
                                // throws on any non-numeric text.
                                int logonCount = (logonCountText.Length == 0) ? 0 : int.Parse(logonCountText);
                                RaiseComputerFound(GetAttributeValue("name"), GetAttributeValue("operatingSystem"), GetAttributeValue("lastLogon"), logonCount, GetAttributeValue("distinguishedName"));
                            }
                            else if (!suppressSearchResults)
                            {
                                RaiseSearchResult(responseId, matchedDn);
                            }
                            break;
                        case 120:
                            // ExtendedResponse starts with the LDAPResult fields, followed by the
                            // optional response name and value at positions 3 and 4. A missing one
                            // becomes an empty array.
                            resultCode = operation.SkipAndReadInt(0);
                            AppendField(DescribeResultCode(resultCode), null, trail);
                            matchedDn = DecodeString(operation.ReadBytesAt(1));
                            AppendField(null, matchedDn, trail);
                            resultDescription = DecodeString(operation.ReadBytesAt(2));
                            if (resultDescription.Length == 0)
                            {
                                resultDescription = GetResultCodeName(resultCode);
                            }
                            else
                            {
                                AppendField("desc", resultDescription, trail);
                            }
                            try
                            {
                                extendedName = operation.ReadBytesAt(3);
                            }
                            catch (MailException)
                            {
                                extendedName = new byte[0];
                            }
                            try
                            {
                                extendedValue = operation.ReadBytesAt(4);
                            }
                            catch (MailException)
                            {
                                extendedValue = new byte[0];
                            }
                            // startTlsState 1 means a StartTLS request is pending. The response
                            // must be successful, and the OID must either be empty or equal to
                            // StartTlsOid, before TLS starts. On success the state moves to 2,
                            // which ends the wait loop in Disconnect2.
                            if (startTlsState == 1)
                            {
                                if (extendedName.Length != 0 && !ByteBuffer.AreEqual(extendedName, StartTlsOid))
                                {
                                    SetLastError(new MailException(ErrorProtocol, "Protocol error."));
                                }
                                else if (resultCode != 0)
                                {
                                    string errorText = "Cannot establish secure connection. Server error code [" + resultCode + "]";
                                    SetLastError(new MailException(ErrorProtocol, errorText));
                                }
                                else
                                {
                                    StartSslDefault();
                                    startTlsState = 2;
                                }
                                // The StartTLS name and value are cleared so they do not carry
                                // over into a later ExtendedRequest.
                                extendedName = extendedValue = new byte[0];
                            }
                            else
                            {
                                // Outside StartTLS, the response name is decoded with TextEncoder
                                // and raised together with the raw value.
                                RaiseExtendedResponse(responseId, matchedDn, resultCode, resultDescription, TextEncoder.GetString(extendedName), extendedValue);
                            }
                            if (Token != null)
                            {
                                Token.SetActive(true);
                            }
                            break;
                        default:
                            // Any other tag records a protocol error in the result fields, sets
                            // LastError and passes it to HandleError.
                            resultCode = ErrorProtocol;
                            resultDescription = "unknown response type: " + operation.GetBaseOffset() + ".";
                            AppendField(resultDescription, null, trail);
                            SetLastError(new MailException(ErrorProtocol, "LDAP protocol error. " + resultDescription));
                            HandleError(LastError);
                            break;
                    }
                    switch (tag)
                    {
                        case 97:
                        case 103:
                        case 105:
                        case 107:
                        case 109:
                        case 111:
                            try
                            {
                                // Element 2 of the message holds the optional controls. Its
                                // absence throws, and that is ignored.
                                ReadControls(message.ReadChildReaderAt(2));
                            }
                            catch (MailException)
                            {

                            }
                            break;
                        case 101:
                            // The cookie is cleared before the controls are read. A
                            // SearchResultDone with no paged-results control therefore counts as
                            // the last page.
                            pageCookie = new byte[0];
                            try
                            {
                                ReadControls(message.ReadChildReaderAt(2));
                            }
                            catch (MailException)
                            {

                            }
                            if (pageCookie.Length != 0)
                            {
                                AppendField("pageCookie", EncodeForTrail(pageCookie), trail);
                                bool[] cancel = new bool[1];
                                // The handler can set cancel[0] to true to stop fetching further
                                // pages.
                                RaiseSearchPage(responseId, matchedDn, resultCode, resultDescription, cancel);
                                // The next page is requested only if paging is set up and the
                                // SearchPage handler did not cancel. pagingInProgress makes
                                // SendRequest reuse the saved attribute names. The break leaves
                                // the token unset so the caller keeps waiting for the next page.
                                if (pageControl.GetBaseOffset() != 0 && !cancel[0])
                                {
                                    BuildPageControl();
                                    try
                                    {
                                        pagingInProgress = true;
                                        // The next page goes out with no token, so this call does
                                        // not block inside RaiseDataIn. Its responses arrive
                                        // through later RaiseDataIn calls, and pagingInProgress is
                                        // cleared in the finally block.
                                        SendRequest(ActionSearch, null);
                                        break;
                                    }
                                    finally
                                    {
                                        pagingInProgress = false;
                                    }
                                }
                                // Paging is not set up or was cancelled, so the wait ends here. No
                                // SearchComplete event is raised on this path.
                                if (Token != null)
                                {
                                    Token.SetActive(true);
                                }
                            }
                            else
                            {
                                // The last page. The page control is rebuilt from the now empty
                                // cookie, so the next search starts from the first page again.
                                RaiseSearchComplete(responseId, matchedDn, resultCode, resultDescription);
                                BuildPageControl();
                                references = new Support.ObjectList();
                                if (Token != null)
                                {
                                    Token.SetActive(true);
                                }
                            }
                            break;
                    }
                    // Direction 1 marks inbound traffic. The dump shows the bytes of this one
                    // message.
                    RaisePiTrail(1, trail.GetText(), FormatHexDump(message.Buffer));
                }
            }
            catch (MailException error)
            {
                // Any decoding error stops parsing of the current buffer and is passed to
                // HandleError.
                HandleError(error);
            }
            // Runs after every call, whether or not parsing stopped early, to drop the bytes
            // already consumed.
            receiveBuffer.DiscardConsumed();
        }
        /// <summary>
        /// Each Raise and On method below forwards to component when it is set and is silently
        /// dropped otherwise.
        /// </summary>
        public override void RaiseConnected(int code, string description)
        {
            if (component != null)
            {
                component.FireConnected(code, description);
            }
        }
        /// <summary>
        /// The extra argument is not passed on to the component.
        /// </summary>
        public override void RaiseConnectionStatus(string connectionEvent, int code, string description, string extra)
        {
            if (component != null)
            {
                component.FireConnectionStatus(connectionEvent, code, description);
            }
        }
        public override void RaiseDisconnected(int code, string description)
        {
            if (component != null)
            {
                component.FireDisconnected(code, description);
            }
        }
        /// <summary>
        /// Status callbacks reach the component as its error event.
        /// </summary>
        public override void OnStatus(int code, string description)
        {
            if (component != null)
            {
                component.FireError(code, description);
            }
        }
        /// <summary>
        /// The Raise methods are virtual, so a subclass can intercept any event before the
        /// component sees it.
        /// </summary>
        public virtual void RaiseResult(int id, string dn, int code, string description)
        {
            if (component != null)
            {
                component.FireResult(id, dn, code, description);
            }
        }
        public virtual void RaiseSearchResult(int id, string dn)
        {
            if (component != null)
            {
                component.FireSearchResult(id, dn);
            }
        }
        public virtual void RaiseSearchReference(int id, string reference)
        {
            if (component != null)
            {
                component.FireSearchResultReference(id, reference);
            }
        }
        public virtual void RaiseSearchComplete(int id, string dn, int code, string description)
        {
            if (component != null)
            {
                component.FireSearchComplete(id, dn, code, description);
            }
        }
        public virtual void RaiseSearchPage(int id, string dn, int code, string description, bool[] cancel)
        {
            if (component != null)
            {
                component.FireSearchPage(id, dn, code, description, cancel);
            }
        }
        public virtual void RaiseExtendedResponse(int id, string dn, int code, string description, string name, byte[] value)
        {
            if (component != null)
            {
                component.FireExtendedResponse(id, dn, code, description, name, value);
            }
        }
        public virtual void RaisePiTrail(int direction, string description, string dump)
        {
            if (component != null)
            {
                component.FirePITrail(direction, description, dump);
            }
        }
        public virtual void RaiseGroupFound(string name, string description, string dn)
        {
            if (component != null)
            {
                component.FireGroupList(name, description, dn);
            }
        }
        public virtual void RaiseUserFound(string name, string description, string lastLogon, string memberOf, string dn)
        {
            if (component != null)
            {
                component.FireUserList(name, description, lastLogon, memberOf, dn);
            }
        }
        public virtual void RaiseComputerFound(string name, string operatingSystem, string lastLogon, int logonCount, string dn)
        {
            if (component != null)
            {
                component.FireComputerList(name, operatingSystem, lastLogon, logonCount, dn);
            }
        }
    }
}
