namespace Asn1Codec
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;
    using Support;

    /// <summary>
    ///   The PKCS11 component provides functions to work with 1 and 2 factor certificates and smart cards.
    /// </summary>
    internal class Pkcs11Client : ScriptedSession
    {
        #region Constants

        /// <summary>
        /// Status values compared with library return codes; the same numbers appear by name in the
        /// CheckResult table further down.
        /// </summary>
        public const int NoErrorCode = 0;
        /// <summary>
        /// C_WaitForSlotEvent returns this value when nothing changed, and MonitorSlots then sleeps
        /// before polling again.
        /// </summary>
        public const int NoEventCode = 8;
        /// <summary>
        /// Verify maps this value and the next (0xC0 and 0xC1 in CheckResult) to a single
        /// invalid-signature error instead of the generic message.
        /// </summary>
        public const int SignatureInvalidCode = 192;
        public const int SignatureLenRangeCode = 193;
        /// <summary>
        /// Login accepts this value (0x100) from C_Login as if it were success.
        /// </summary>
        public const int UserAlreadyLoggedInCode = 256;
        /// <summary>
        /// InitializeLibrary treats this value from C_Initialize (0x191 in CheckResult) as success.
        /// </summary>
        public const int AlreadyInitializedCode = 401;
        /// <summary>
        /// This bit is tested on SlotInfo.Flags in LoadSlots to report whether a token is present
        /// in the slot.
        /// </summary>
        public const int SlotTokenPresentFlag = 1;
        public const int SlotRemovableFlag = 2;
        public const int SlotHardwareFlag = 4;
        public const int TokenRngFlag = 1;
        public const int TokenWriteProtectedFlag = 2;
        public const int TokenLoginRequiredFlag = 4;
        public const int UserTypeSo = 0;
        public const int UserTypeUser = 1;
        public const int UserTypeContextSpecific = 2;
        public const int ObjectDataClass = 1;
        public const int ObjectCertificateClass = 2;
        public const int ObjectPublicKeyClass = 3;
        public const int ObjectPrivateKeyClass = 4;
        public const int EmptyFlags = 0;
        public const int AttrTokenFlag = 1;
        public const int AttrPrivateFlag = 3;
        /// <summary>
        /// The attribute read for secret key values in LoadKeysAndCertificates and for certificate
        /// bytes in GetCertificatePem.
        /// </summary>
        public const int AttrValueId = 17;
        public const int AttrFlagMask = 128;
        public const int AttrClassId = 256;
        public const int AttrValueBytesId = 258;
        public const int AttrKeyTypeId = 260;
        public const int AttrSensitiveId = 261;
        public const int AttrEncryptId = 262;
        public const int AttrDecryptId = 263;
        public const int AttrSignId = 264;
        public const int AttrVerifyId = 266;
        public const int AttrModulusId = 288;
        public const int AttrModulusBitsId = 289;
        public const int AttrPublicExponentId = 290;
        /// <summary>
        /// GenerateSecretKey sets this attribute to KeyLength only when KeyLength is positive.
        /// </summary>
        public const int AttrKeySizeId = 353;
        public const int AttrWrapId = 354;
        public const int AttrCertValueId = 384;
        public const int AttrCertLabelId = 385;
        public const int KeyTypeRsa = 0;
        public const int ModeThree = 3;
        public const int OpenNone = 0;
        public const int OpenRwFlag = 1;
        public const int OpenSerialFlag = 2;
        public const int ModeThreeAlt = 3;
        public const int ModeFour = 4;
        public const int ModeFive = 5;
        public const int ModeSix = 6;
        public const int ModeSeven = 7;
        public const int ModeEight = 8;
        public const int ModeThirteen = 13;
        public const int ModeFourteen = 14;
        public const int FormatPemBase = 64;
        public const int FormatPemCert = 65;
        public const int FormatPemKey = 66;
        public const int FormatPemPublic = 67;
        public const int FormatPemPrivate = 68;
        public const int FormatPemSecret = 69;
        public const int FormatPemOther = 70;
        public const int FormatPemExtra = 71;
        public const int StatusCodeA = 257;
        public const int StatusCodeB = 258;
        public const int StatusCodeC = 273;
        public const int StatusCodeD = 289;
        public const int StatusCodeE = 290;
        public const int StatusCodeF = 306;
        public const int StatusCodeG = 307;
        public const int StatusCodeH = 4161;
        public const int CertTypeX509 = 0;
        /// <summary>
        /// Exception code used for every CheckResult failure, for the empty-slot error in LoadSlots
        /// and for invalid signatures in Verify.
        /// </summary>
        public const int GeneralErrorCode = 900;
        public const int ResultOk = 0;
        public const int ResultAlt = 1;
        public const string UnknownLabel = "Unknown";
        /// <summary>
        /// Type string that LoadKeysAndCertificates passes to NotifyKeyFound for public key
        /// objects.
        /// </summary>
        public const string PublicKeyLabel = "PublicKey";
        public const string PrivateKeyLabel = "PrivateKey";
        /// <summary>
        /// Type string that LoadKeysAndCertificates passes to NotifyKeyFound for secret key
        /// objects.
        /// </summary>
        public const string SecretKeyLabel = "SecretKey";

        #endregion Constants

        #region Public Constructors

#pragma warning disable

        /// <summary>
        ///   Creates an instance of this class.
        /// </summary>
        public Pkcs11Client(object eventSink, object o) : base(o)
        {
            // The sink is optional. If it does not implement IRecordEvents, recordEvents stays
            // null and every Notify method below does nothing.
            if (eventSink is IRecordEvents)
            {
                recordEvents = (IRecordEvents)eventSink;
            }
        }

#pragma warning restore
        #endregion Public Constructors

        #region Public Instance Properties
        /// <summary>
        ///   Path of the PKCS#11 library, also known as the middleware or driver.
        ///   Setting it loads and initializes the library.
        /// </summary>
        public  void SetLibraryPath(String newDllPath)
        {
            // The path is stored before InitializeLibrary runs because that method reads
            // libraryPath. Reset inside it does not clear the path, so a good path survives, but a
            // failed load sets it back to an empty string.
            libraryPath = newDllPath;
            InitializeLibrary();
        }
        public  String GetLibraryPath()
        {
            return libraryPath;
        }
        /// <summary>
        ///   Slot ID of the PKCS#11 device's slot.
        /// </summary>
        /// <remarks>
        ///   A negative value marks the slot as not set.
        /// </remarks>
        /// 
        public  void SetSlotId(int newSlotId)
        {
            // ResetState runs first, so choosing a slot also drops the login flag, pin, selected
            // key, certificate list, mechanism, key id, key length and data buffers. Callers must
            // Login and load keys again after a slot change, and the native session handle is not
            // touched here.
            ResetState();

            // Any negative value is stored as InvalidSlot (-1), which Login rejects. For example,
            // SetSlotId(-5) makes GetSlotId return -1.
            slotId = (newSlotId < 0) ? InvalidSlot : new IntPtr(newSlotId);
        }
        public  int GetSlotId()
        {
            // Narrows the pointer-sized id to int, so InvalidSlot reads back as -1.
            return (int)slotId;
        }
        /// <summary>
        ///   Input data of the next operation.
        /// </summary>
        /// <remarks>
        ///   This byte array must have the raw data to be signed. Depending on the 1 and 2
        ///   factor device, you may also have to pass in the hash value rather that a raw
        ///   data. Verify the capability of the 1 and 2 factor device first.
        /// </remarks>
        public  void SetDataToSign(byte[] newSignData)
        {
            // The array reference is stored, not copied. Sign, Verify, Encrypt, Decrypt,
            // SignAndEncrypt, DecryptAndVerify and UnwrapKey all read it as their input.
            inputData = newSignData;
        }
        public  byte[] GetDataToSign()
        {
            return inputData;
        }
        /// <summary>
        ///   Output data produced by the last operation.
        /// </summary>
        public  byte[] GetSignedData()
        {
            // Each operation that produces output first sets this to an empty array, so after a
            // failed call it is empty rather than holding the previous result. Verify leaves it
            // empty even when it succeeds.
            return outputData;
        }
        /// <summary>
        ///   Index of the current key in the certificate list, a 0-based index.
        /// </summary>
        public  int GetSelectedKeyIndex()
        {
            return selectedKeyIndex;
        }
        public  void SetSelectedKeyIndex(int newKeyIndex)
        {
            // No range check is done here. A negative index makes the operations throw their "No
            // key is selected" error, and an index past the list end is rejected by the handle
            // lookups.
            selectedKeyIndex = newKeyIndex;
        }

        /// <summary>
        ///   Gets or Sets the mechanism type to use in cryptographic operations.
        /// </summary>
        public  int GetMechanismType()
        {
            return mechanismType;
        }
        public  void SetMechanismType(int newAlgorithmParameter)
        {
            // Used as the mechanism number in CreateMechanism for every operation. ResetState puts
            // it back to 1.
            mechanismType = newAlgorithmParameter;
        }
        /// <summary>
        ///   Indicates if the PKCS#11 device is currently logged in.
        /// </summary>
        public  bool IsLoggedIn()
        {
            return loggedIn;
        }
        internal void SetLoggedIn(bool value)
        {
            loggedIn = value;
        }
        public  void SetEventMonitoring(bool value)
        {
            // Requesting the current state is a no-op, which keeps the two stop calls in Reset
            // harmless.
            if (value == IsEventMonitoring())
            {
                return;
            }

            if (value)
            {
                // The thread runs MonitorSlots, which needs the library delegates bound. Marking
                // it as a background thread means it will not keep the process alive.
                monitorThread = new Thread(MonitorSlots);
                monitorThread.IsBackground = true;
                monitorThread.Start();
            }
            else
            {
                // Stopping sets the flag and then blocks in Join until MonitorSlots sees it. With
                // no slot events pending, that takes at most about one 200 ms sleep plus one poll.
                stopMonitoring = true;
                monitorThread.Join();

                // The flag is cleared after the join so a later start is not stopped at once. A
                // null thread is what IsEventMonitoring reports as off.
                stopMonitoring = false;
                monitorThread = null;
            }
        }
        public  bool IsEventMonitoring()
        {
            return monitorThread != null;
        }
        /// <summary>
        ///   A collection of keys and certificates.
        /// </summary>
        public  Support.ObjectList GetCertificates()
        {
            return certificates;
        }

        /// <summary>
        ///   Clears (resets) all properties to their default values.
        /// </summary>
        public  void Reset()
        {
            // Monitoring is stopped before the delegates are dropped, because the monitor thread
            // calls waitForSlotEventFunc and getSlotListFunc.
            SetEventMonitoring(false);
            initializeFunc = null;
            getSlotListFunc = null;
            getSlotInfoFunc = null;
            openSessionFunc = null;
            closeSessionFunc = null;
            loginFunc = null;
            logoutFunc = null;
            findObjectsInitFunc = null;
            findObjectsFunc = null;
            findObjectsFinalFunc = null;
            getAttributeValueFunc = null;
            getTokenInfoFunc = null;
            signInitFunc = null;
            signFunc = null;
            verifyInitFunc = null;
            verifyFunc = null;
            encryptInitFunc = null;
            encryptFunc = null;
            decryptInitFunc = null;
            decryptFunc = null;

            signEncryptUpdateFunc = null;

            decryptVerifyUpdateFunc = null;

            generateKeyPairFunc = null;
            wrapKeyFunc = null;
            unwrapKeyFunc = null;
            destroyObjectFunc = null;

            // Managed state returns to the field defaults: not logged in, slot -1, user type 1, an
            // empty certificate list, empty buffers and key id, and no selected key. Unlike
            // ResetState, this leaves pin, mechanism, key length and algorithm parameter as they
            // are.
            loggedIn = false;
            slotId = InvalidSlot;
            userType = new IntPtr(1);
            certificates.Clear();

            inputData = EmptyBytes.NoBytes;
            outputData = EmptyBytes.NoBytes;
            currentKeyId = EmptyBytes.NoBytes;

            selectedKeyIndex = -1;
            SetEventMonitoring(false);

            if (sessionHandle != IntPtr.Zero && closeSessionFunc != null)
            {
                closeSessionFunc(sessionHandle);
            }
            sessionHandle = IntPtr.Zero;

            // C_Finalize gets a null reserved pointer and must run before FreeLibrary, because the
            // delegate points into the library's code.
            if (finalizeFunc != null)
            {
                finalizeFunc(IntPtr.Zero);
            }
            finalizeFunc = null;

            if (libraryHandle != IntPtr.Zero)
            {
                // Errors from unloading are swallowed so Reset can still clear the handle and
                // finish.
                try
                {
                    FreeLibrary(libraryHandle);
                }
                catch (Exception) { }
            }
            libraryHandle = IntPtr.Zero;
        }

        protected internal override string ApplyOption(PropertyRequest request)
        {
            // Options are matched by name. AlgorithmParameter and KeyId carry raw bytes passed
            // through the Latin-1 text helpers in both directions, KeyLength is a decimal integer,
            // and any other name goes to the base class.
            if (request.Matches("AlgorithmParameter")) {
                if (request.IsQuery()) {
                    return CodecUtilities.EncodeBytesToLatin1Text(algorithmParameter);
                } else {
                    // This becomes the mechanism parameter that CreateMechanism copies into native
                    // memory for every later operation. An empty value means no parameter.
                    algorithmParameter = CodecUtilities.DecodeLatin1ToBytes(request.GetValue());
                    return "";
                }			}else if (request.Matches("KeyId")) {
				    if(request.IsQuery()){
					    return CodecUtilities.EncodeBytesToLatin1Text(currentKeyId);
				    }else{
					    // The key id is placed as attribute 258 in the templates of
					    // GenerateSecretKey and GenerateKeyPair. CreateKeyCertificate records it
					    // as PKCS11_KEY_ID and uses it to look up the other half of a key pair.
					    currentKeyId = CodecUtilities.DecodeLatin1ToBytes(request.GetValue());
                        return "";
                }
			}else if (request.Matches("KeyLength")) {
				    if (request.IsQuery()) {
					    return "" + keyLength;
				    } else {
					    // Zero or less means unset. GenerateSecretKey then leaves out its length
					    // attribute, and GenerateKeyPair falls back to 1024.
					    keyLength = request.GetInt();
                        return "";
                    }
            }else {
            	return base.ApplyOption(request);
            }
        }
        #endregion Public Instance Properties

        #region Public Instance Methods

        /// <summary>
        ///   Logs in to the PKCS#11 device.
        /// </summary>
        public  void Login(String password){
            // Only the stored path is checked, not the delegates themselves.
            EnsureLibraryPath();

            // A second Login while logged in returns without touching the session, so a different
            // password is ignored until Logout.
            if (loggedIn) {
                return;
            }

            if (slotId == InvalidSlot)
            {
                throw new MailException(202, "Please set the slot id first");
            }

            // Opens a session on the chosen slot with the fixed flags value 6, no application
            // pointer and no notify callback. The library writes the new handle into
            // sessionHandle.
            int status = openSessionFunc(slotId, new IntPtr(6), IntPtr.Zero, null, ref sessionHandle);
            CheckResult(status, "C_OpenSession");

            // userType is 1 unless changed elsewhere. The pin length passed is the string's
            // character count.
            status = loginFunc(sessionHandle, userType, password, new IntPtr(password.Length ));
            // Status 0 and 256 are both accepted. Any other status throws through CheckResult
            // before loggedIn is set.
            switch (status) {
                case (0):
                case (256):
                    break;
                default:
                    CheckResult(status, "C_Login");
                    break;
            }

            loggedIn = true;
            // The pin is kept because BuildKeyParameters packs store strings with it, and the
            // certificates created in this class receive it as their password.
            pin = password;
        }
        ///
        ///   Logs out of the PKCS#11 device.
        ///
        public  void Logout()
        {
            EnsureLibraryPath();

            if (!loggedIn) {
                throw new MailException(202, "Please login first");
            }

            // C_Logout comes before C_CloseSession. If either call throws, the login flag stays
            // set and sessionHandle keeps its value.
            int status = logoutFunc(sessionHandle);
            CheckResult(status, "C_Logout");

            status = closeSessionFunc(sessionHandle);
            CheckResult(status, "C_CloseSession");

            // The handle is cleared only after a successful close, so Reset later does not see an
            // open session.
            sessionHandle = IntPtr.Zero;

            // ResetState also clears the slot, pin and certificate list, so the next Login needs
            // SetSlotId first.
            ResetState();
        }
        /// <summary>
        /// Obtaining the slot list
        /// C_GetSlotList is called to get the slot list.
        /// </summary>
        public  void LoadSlots(){
            EnsureLibraryPath();

            // The slot id list is rebuilt from scratch on every call; ScanTokens walks it
            // afterwards.
            slotIds.Clear();

            IntPtr slotCount = IntPtr.Zero;
            uint[] slotList = null;

            // to get both the slot ids and the slot count
            int status = getSlotListFunc(false, null, ref slotCount);
            CheckResult(status, "C_GetSlotList");

            // The count comes back in a pointer-sized value. For example, a library reporting 3
            // slots yields a 3-entry uint array for the second call.
            int count = (int)slotCount;
            slotList = new uint[count];
            // This second call passes false as well, so it fills all count entries that the loop
            // below walks.
            status = getSlotListFunc(false, slotList, ref slotCount);
            CheckResult(status, "C_GetSlotList");

            // Zero slots is rejected only after both list calls, with a general error asking for a
            // present token.
            if (count <= 0) { //not enough slot
                throw new MailException(GeneralErrorCode, "Cannot connect to token, verify a token is present.");
            }

            for (int i = 0; i < count; i ++) {
                //get slot information
                IntPtr slotinfoPtr = IntPtr.Zero;
                try
                {
                    // One unmanaged SlotInfo buffer per slot. The finally below frees it even when
                    // the library call or the event handler throws.
                    slotinfoPtr = Marshal.AllocHGlobal(
                        Marshal.SizeOf(typeof(SlotInfo))
                    );
                    status = getSlotInfoFunc(new IntPtr((long)slotList[i]), slotinfoPtr);
                    CheckResult(status, "C_GetSlotInfo");

                    //get token information
                    TokenInfo token;
                    try
                    {
                        // Token information is optional. When GetTokenInfo throws, for example for
                        // an empty slot, the default TokenInfo has null byte arrays, and the
                        // label, model and serial lines below turn those into empty strings.
                        token = GetTokenInfo((int)slotList[i]);
                    }
                    catch (Exception) { token = new TokenInfo(); }

                    SlotInfo si = (SlotInfo)Marshal.PtrToStructure(slotinfoPtr, typeof(SlotInfo));
                    // The fixed-size fields are space padded, so they are decoded as Latin-1 and
                    // trimmed of spaces. For example, a 64-byte description of "Reader" followed
                    // by 58 spaces becomes "Reader".
                    String sSlotDesc = CodecUtilities.TrimChars(CodecUtilities.DecodeLatin1Bytes(si.Description), new char[] { ' ' });
                    String sManf = CodecUtilities.TrimChars(CodecUtilities.DecodeLatin1Bytes(si.ManufacturerId), new char[] { ' ' });
                    long flags = si.Flags;

                    String sLabel = (token.Label == null) ? "" : CodecUtilities.TrimChars(CodecUtilities.DecodeLatin1Bytes(token.Label), new char[] { ' ' });
                    String sModel = (token.Model == null) ? "" : CodecUtilities.TrimChars(CodecUtilities.DecodeLatin1Bytes(token.Model), new char[] { ' ' });
                    String sSerial = (token.SerialNumber == null) ? "" : CodecUtilities.TrimChars(CodecUtilities.DecodeLatin1Bytes(token.SerialNumber), new char[] { ' ' });

                    // SlotTokenPresentFlag is bit value 1 of the slot flags. For example, flags
                    // 0x5 gives true and flags 0x4 gives false.
                    Boolean bTokenPresent = (flags & SlotTokenPresentFlag) != 0;

                    // The event fires before the id is added. A handler that throws stops the
                    // loop, and that slot is not recorded.
                    NotifySlotEntry((int)slotList[i], sSlotDesc, sManf, bTokenPresent, sLabel, sModel, sSerial);
                    slotIds.Add((int)slotList[i]);

                }
                finally
                {
                    if (slotinfoPtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(slotinfoPtr);
                    }
                }
            }
        }
        /// <summary>
        /// Obtaining the PKCS#11 objects or certificates.
        /// </summary>
        public  void LoadKeysAndCertificates()
        {
            EnsureLibraryPath();

            if (!loggedIn) {
                throw new MailException(202, "Please login first.");
            }

            // The list is cleared first. Only public key objects are added below; secret keys are
            // only reported through NotifyKeyFound.
            certificates.Clear();

            // Enumerate all secret key objects
            AttributeStruct[] tplt = null;
            try {
                // Matches token objects whose class attribute (0) equals 4, given as BitConverter
                // bytes, and whose token attribute (1) is true.
                AttributeStruct item1 = CreateAttribute(0, BitConverter.GetBytes(4));
                AttributeStruct item2 = CreateAttribute(1, new byte[] { 1 });
                tplt = new AttributeStruct[] { item1, item2 };

                ulong[] hOjbs = FindObjects(tplt);
                // Requested attributes: class, key type, id and label. The value is read on its
                // own below, because reading a sensitive value fails on the device; such a key is
                // then reported with an empty value.
                int[] typeList = { 0, 256, 258, 3 };
                for (int i = 0; i < hOjbs.Length; i++)
                {
                    AttributeStruct[] tplt2 = null;
                    try
                    {
                        tplt2 = GetAttributeValues(hOjbs[i], typeList);

                        // The second requested attribute (256) is read as a 32-bit integer and
                        // passed on to NotifyKeyFound.
                        int key_type = Marshal.ReadInt32(tplt2[1].Value);

                        // Lengths come from the first pass of GetAttributeValues. An empty id or
                        // label gives a zero-length array.
                        byte[] key_id = new byte[tplt2[2].Length];
                        Marshal.Copy(tplt2[2].Value, key_id, 0, tplt2[2].Length);

                        byte[] key_label = new byte[tplt2[3].Length];
                        Marshal.Copy(tplt2[3].Value, key_label, 0, tplt2[3].Length);

                        byte[] key_value = EmptyBytes.NoBytes;
                        AttributeStruct[] tplt3 = null;
                        try
                        {
                            // The value is fetched in a separate call, so a failure here does not
                            // lose the id and label already read.
                            tplt3 = GetAttributeValues(hOjbs[i], new int[] { AttrValueId });
                            key_value = new byte[tplt3[0].Length];
                            Marshal.Copy(tplt3[0].Value, key_value, 0, key_value.Length);
                        }
                        catch (MailException) { }
                        finally
                        {
                            if (tplt3 != null) { FreeAttributes(tplt3); }
                        }

                        String label = CodecUtilities.DecodeLatin1Bytes(key_label);

                        // Reported with index -1 because secret keys get no entry in the
                        // certificate list.
                        NotifyKeyFound(key_id, label, key_value, SecretKeyLabel, key_type, -1);
                    }
                    finally
                    {
                        if (tplt2 != null) { FreeAttributes(tplt2); }
                    }
                }
            }
            finally
            {
                if (tplt != null) { FreeAttributes(tplt); }
            }

           // Enumerate All Public Key Objects with C_GetAttributeValue
            tplt = null;
            try {
                // The second pass uses the same token filter with class 2; LoadKeysAndCertificates
                // treats these as public key objects.
                AttributeStruct item1 = CreateAttribute(0, BitConverter.GetBytes(2));
                AttributeStruct item2 = CreateAttribute(1, new byte[] { 1 });
                tplt = new AttributeStruct[] { item1, item2 };

                ulong[] hOjbs = FindObjects(tplt);
                int[] typeList = { 0, 256, 258, 3 };
                for (int i = 0; i < hOjbs.Length; i++) {
                    AttributeStruct[] tplt2 = null;
                    try {
                        tplt2 = GetAttributeValues(hOjbs[i], typeList);

                        // Objects without an id are skipped, because the id is what links a public
                        // key to its certificate and private key in the lookups below.
                        if (tplt2[2].Length <= 0) {
                            continue;
                        }

                        int class_value = Marshal.ReadInt32(tplt2[1].Value);

                        byte[] cert_id = new byte[tplt2[2].Length];
                        Marshal.Copy(tplt2[2].Value, cert_id, 0, tplt2[2].Length);

                        byte[] cert_label = new byte[tplt2[3].Length];
                        Marshal.Copy(tplt2[3].Value, cert_label, 0, tplt2[3].Length);

                        String strLabel = CodecUtilities.DecodeLatin1Bytes(cert_label);

                        // The PEM is the certificate stored under this id if there is one;
                        // otherwise it is the public key exported from a key object with this id.
                        String publicKeyPEM = GetPublicKeyPem(cert_id);

                        // This table becomes the store string of the new entry. Its PKCS11_* keys
                        // are the ones that LoadCertificateFromStore, DestroyKey and the handle
                        // getters look up.
                        Hashtable table = new Hashtable();
                        SystemUtil.SetDictionaryValue(table, "PKCS11_PUBLIC_KEY_PEM", publicKeyPEM);
                        SystemUtil.SetDictionaryValue(table, "PKCS11_CERT_NAME", strLabel);
                        SystemUtil.SetDictionaryValue(table, "PKCS11_KEY_ID", cert_id);

                        // Zero when no private key object has this id. GetPrivateKeyHandle later
                        // turns that zero into an error.
                        ulong privateKeyObject = FindKeyHandle(cert_id, true);
                        SystemUtil.SetDictionaryValue(table, "PKCS11_PRIVATE_KEY_HANDLE", privateKeyObject);

                        SystemUtil.SetDictionaryValue(table, "PKCS11_PUBLIC_KEY_HANDLE", hOjbs[i]);

                        // BuildKeyParameters adds library, slot and token details to the table and
                        // packs it with the current pin.
                        Certificate2 ckey = new Certificate2(22, BuildKeyParameters(table), pin, "*");
                        certificates.Add(ckey);

                        // The index passed is the new entry's position in the list, which is the
                        // value SetSelectedKeyIndex expects.
                        NotifyKeyFound(cert_id, strLabel, CodecUtilities.EncodeLatin1Bytes(publicKeyPEM), PublicKeyLabel, class_value, certificates.Count - 1);
                    }
                    finally
                    {
                        if (tplt2 != null) { FreeAttributes(tplt2); }
                    }
                }
            }
            finally
            {
                if (tplt != null) { FreeAttributes(tplt); }
            }
        }
        /// <summary>
        /// High level wrapper function of discovery.
        /// </summary>
        /// <param name="pkcs11Path">PKCS#11 file path.</param>
        /// <param name="password">Pin.</param>
        public  void ScanTokens(String pkcs11Path, String password)
        {
            // Reset unloads any earlier library. SetLibraryPath then resets again and loads the
            // new one.
            Reset();

            // Keys are gathered in a separate list because each slot's Logout runs ResetState,
            // which clears certificates.
            Support.ObjectList list = new Support.ObjectList();

            SetLibraryPath (pkcs11Path);

            LoadSlots();

            for (int i = 0; i < slotIds.GetCount(); i++)
            {
                try
                {
                    // SetSlotId also runs ResetState, which wipes the previous slot's state before
                    // the login.
                    SetSlotId((int)slotIds.GetItem(i));
                    Login(password);

                    LoadKeysAndCertificates();

                    // The keys are copied out here, before the finally block logs out and clears
                    // the certificate list.
                    list.AddAll(certificates);

                    // An exception on a slot, such as a wrong pin or a missing token, is swallowed
                    // so the scan moves on to the next slot. The finally block still runs.
                    continue;
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Errors from Logout are ignored as well, so one bad slot cannot stop the
                    // scan.
                    if (IsLoggedIn())
                    {
                        try
                        {
                            Logout();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // The keys from all slots replace the list. The slot and login state are whatever the
            // last iteration left, which is normally logged out with no slot, so operations need a
            // new SetSlotId and Login.
            certificates = list;
        }
        /// <summary>
        /// Adds the library, slot and token details to the table and packs it into a store string.
        /// </summary>
        /// <returns>A store string generated from the configured parameters.</returns>
        public  String BuildKeyParameters(Hashtable table)
        {
            // The slot id is stored as an int, -1 when no slot is set.
            SystemUtil.SetDictionaryValue(table, "PKCS11_DLL_PATH", libraryPath);
            SystemUtil.SetDictionaryValue(table, "PKCS11_SLOT_ID", (int)slotId);

            IntPtr slotinfoPtr = IntPtr.Zero;

            try
            {
                slotinfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SlotInfo)));

                // A failure to read slot info throws out of this method; the token info below is
                // optional.
                this.CheckResult(this.getSlotInfoFunc(slotId, slotinfoPtr), "C_GetSlotInfo");
                SlotInfo si = (SlotInfo)Marshal.PtrToStructure(slotinfoPtr, typeof(SlotInfo));

                //get token information
                TokenInfo token;
                try
                {
                    token = this.GetTokenInfo(this.GetSlotId());
                }
                catch (Exception) { token = new TokenInfo(); }

                SystemUtil.SetDictionaryValue(table, "PKCS11_SLOT_DESC", si.Description);
                SystemUtil.SetDictionaryValue(table, "PKCS11_MANUFACTURER_ID", si.ManufacturerId);
                // Versions are stored as two bytes, major then minor. For example, hardware
                // version 2.1 is stored as {2, 1}, and LoadCertificateFromStore rebuilds the same
                // pairs to compare them.
                SystemUtil.SetDictionaryValue(table, "PKCS11_HARDWARE_VERSION", new byte[2] { si.HardwareVersion.Major[0], si.HardwareVersion.Minor[0] });
                SystemUtil.SetDictionaryValue(table, "PKCS11_FIRMWARE_VERSION", new byte[2] { si.FirmwareVersion.Major[0], si.FirmwareVersion.Minor[0] });

                // If token info could not be read, these four entries hold null.
                SystemUtil.SetDictionaryValue(table, "PKCS11_TOKEN_LABEL", token.Label);
                SystemUtil.SetDictionaryValue(table, "PKCS11_TOKEN_MANUFACTURER_ID", token.TokenManufacturerId);
                SystemUtil.SetDictionaryValue(table, "PKCS11_TOKEN_MODEL", token.Model);
                SystemUtil.SetDictionaryValue(table, "PKCS11_SERIAL_NUMBER", token.SerialNumber);
            }
            finally
            {
                if (slotinfoPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(slotinfoPtr);
                }
            }

            SecretKeyBag bag = new SecretKeyBag() { entries = table };
            // Packed with the pin currently held, which is empty unless Login has run since the
            // last ResetState.
            return bag.Pack(pin);
        }
        /// <summary>
        /// Loads the certificate with specified consistency checks.                      
        /// </summary>
        /// <param name="table"></param>
        /// <param name="password"></param>
        public  void LoadCertificateFromStore(Hashtable table, String password)
        {
            IntPtr slotInfoBuffer = IntPtr.Zero;
            try
            {
                // Loading the library resets everything. The path and slot id from the table
                // restore the context in which the store string was built.
                SetLibraryPath((String)SystemUtil.GetDictionaryValue(table, "PKCS11_DLL_PATH"));
                SetSlotId((int)SystemUtil.GetDictionaryValue(table, "PKCS11_SLOT_ID"));

                // The Reset inside SetLibraryPath cleared loggedIn, so this Login opens a new
                // session with the supplied password.
                Login(password);

                //slot check
                slotInfoBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SlotInfo)));

                this.CheckResult(this.getSlotInfoFunc(slotId, slotInfoBuffer), "C_GetSlotInfo");
                SlotInfo si = (SlotInfo)Marshal.PtrToStructure(slotInfoBuffer, typeof(SlotInfo));

                //get token information
                TokenInfo token;
                try
                {
                    token = this.GetTokenInfo(this.GetSlotId());
                }
                catch (Exception) { token = new TokenInfo(); }

                // The slot description, manufacturer and both version pairs must match the stored
                // bytes exactly; any difference stops the load.
                if (!CodecUtilities.BytesEqual(si.Description, (byte[])SystemUtil.GetDictionaryValue(table, "PKCS11_SLOT_DESC"))
                    || !CodecUtilities.BytesEqual(si.ManufacturerId, (byte[])SystemUtil.GetDictionaryValue(table, "PKCS11_MANUFACTURER_ID"))
                    || !CodecUtilities.BytesEqual(new byte[2] { si.HardwareVersion.Major[0], si.HardwareVersion.Minor[0] }
                    , (byte[])SystemUtil.GetDictionaryValue(table, "PKCS11_HARDWARE_VERSION"))
                    || !CodecUtilities.BytesEqual(new byte[2] { si.FirmwareVersion.Major[0], si.FirmwareVersion.Minor[0] }, (byte[])SystemUtil.GetDictionaryValue(table, "PKCS11_FIRMWARE_VERSION")))
                {
                    throw new MailException(202, "Slot is not consistent");
                }

                // The token label, manufacturer, model and serial number are compared the same way
                // against the values recorded when the store string was built.
                if (!CodecUtilities.BytesEqual(token.Label, (byte[])SystemUtil.GetDictionaryValue(table, "PKCS11_TOKEN_LABEL"))
                    || !CodecUtilities.BytesEqual(token.TokenManufacturerId, (byte[])SystemUtil.GetDictionaryValue(table, "PKCS11_TOKEN_MANUFACTURER_ID"))
                    || !CodecUtilities.BytesEqual(token.Model, (byte[])SystemUtil.GetDictionaryValue(table, "PKCS11_TOKEN_MODEL"))
                    || !CodecUtilities.BytesEqual(token.SerialNumber, (byte[])SystemUtil.GetDictionaryValue(table, "PKCS11_SERIAL_NUMBER")))
                {
                    throw new MailException(202, "Token is not consistent");
                }

                byte[] keyId = (byte[])SystemUtil.GetDictionaryValue(table, "PKCS11_KEY_ID");
                String pubKeyId = (String)SystemUtil.GetDictionaryValue(table, "PKCS11_PUBLIC_KEY_PEM");
                // The PEM is recomputed from the token and compared as a string, so a different
                // certificate or key stored under the same id is refused.
                String strPublicPEM = GetPublicKeyPem(keyId);
                if (!pubKeyId.Equals(strPublicPEM))
                {
                    throw new MailException(202, "Invalid PKCS#11 certificate store");
                }

                selectedKeyIndex = -1;
                ulong[] rtn = new ulong[2] { 0, 0 };
                // rtn[0] receives the public key handle and rtn[1] the private one; each is 0 when
                // not found.
                FindKeyHandles(keyId, rtn);
                // Only a public key is required. The private handle may be 0, and in that case
                // Sign and Decrypt later fail with a "no private key" error.
                if (rtn[0] > 0)
                {
                    // The list ends up holding exactly this one key, at index 0, which is selected
                    // for the next operation.
                    certificates.Clear();

                    SystemUtil.SetDictionaryValue(table, "PKCS11_PUBLIC_KEY_HANDLE", rtn[0]);
                    SystemUtil.SetDictionaryValue(table, "PKCS11_PRIVATE_KEY_HANDLE", rtn[1]);
                    // The password argument is used here, not the pin field, as the certificate
                    // password.
                    Certificate2 ckey = new Certificate2(22, BuildKeyParameters(table), password, "*");
                    certificates.Add(ckey);
                    selectedKeyIndex = 0;
                }

                // Reached when no public key matched. This throw, like every other throw inside
                // the try, is rewrapped below.
                if (selectedKeyIndex < 0)
                {
                    throw new MailException(202, "No matched found");
                }
            }
            catch (Exception x)
            {
                // Every failure, including the consistency errors, surfaces as code 202 with the
                // prefix "Failed to load certificate: ".
                throw new MailException(202, "Failed to load certificate: " + MailException.GetMessageText(x));
            }
            finally
            {
                if (slotInfoBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(slotInfoBuffer);
                }
            }
        }
        /// <summary>
        /// Use this function to load a Certificate which is retrieved from the certificate list
        /// of the PKCS11 component.
        /// </summary>
        /// <returns>void</returns>
        public  void LoadCertificate(Certificate2 key)
        {
            // Certificates for which IsSpecialStoreType returns false are refused before any
            // library work.
            if (!key.IsSpecialStoreType())
            {
                throw new MailException(202, "Cannot load a non-PKCS#11 certificate");
            }

            // The attribute table supplies the path, slot, ids and expected token details, and the
            // store name is passed as the login password.
            LoadCertificateFromStore(key.GetAttributes(), key.GetStoreName());
        }
        /// <summary>
        /// Raw RSA signature operation
        /// With the configuration, signs the data in the Data buffer using the PKCS#11 library.
        /// </summary>
        public  void Sign()
        {
            EnsureLibraryPath();

            if (!loggedIn)
            {
                throw new MailException(202, "Please login first.");
            }

            if (selectedKeyIndex < 0)
            {
                throw new MailException(202, "No key is selected for the sign operation");
            }

            outputData = EmptyBytes.NoBytes;

            // The private key handle comes from the selected entry. A zero handle or an index past
            // the list end throws before any native memory is allocated.
            IntPtr key = new IntPtr((long)(GetPrivateKeyHandle( selectedKeyIndex)));

            MechanismStruct mech = new MechanismStruct();
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr signPtr = IntPtr.Zero;
            try
            {
                // The mechanism number and optional parameter are copied into unmanaged memory,
                // and the struct goes into a block of its own because C_SignInit takes a pointer
                // to it.
                mech = CreateMechanism(mechanismType, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
                // fDeleteOld is false because the block was just allocated and holds nothing to
                // release.
                Marshal.StructureToPtr(mech, mechPtr, false);

                int status = signInitFunc(sessionHandle, mechPtr, key);
                CheckResult(status, "C_SignInit");
                IntPtr signatureLen = IntPtr.Zero;

                // The first C_Sign call passes a null output pointer, so the library only writes
                // the signature length into signatureLen.
                status = signFunc(sessionHandle, inputData, new IntPtr( inputData.Length), IntPtr.Zero, ref signatureLen);
                CheckResult(status, "C_Sign");

                // For example, if the first call reports 256, a 256-byte buffer is allocated and
                // the second call fills it and writes back the final length.
                signPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)signatureLen);
                status = signFunc(sessionHandle, inputData, new IntPtr(inputData.Length ), signPtr, ref signatureLen);
                CheckResult(status, "C_Sign");

                // The copy uses the length written by the second call, not the size of the buffer.
                outputData = new byte[(int)signatureLen];
                Marshal.Copy(signPtr, outputData, 0, (int)signatureLen);
            }
            finally
            {
                // Each block is freed only if it was allocated, so a failure at any step releases
                // exactly what was allocated so far. The other operations below follow the same
                // pattern.
                if (mech.Parameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.Parameter);
                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
                if (signPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(signPtr);
                }
            }
        }
        /// <summary>
        /// Raw RSA verify operation
        /// With the configuration, verifies the provided data in the Data buffer using the PKCS#11 library.
        /// </summary>
        public  void Verify(byte[] signature)
        {
            EnsureLibraryPath();

            if (!loggedIn) {
                throw new MailException(202, "Please login first.");
            }

            if (selectedKeyIndex < 0)
            {
                throw new MailException(202, "No key is selected for the verify operation");
            }

            outputData = EmptyBytes.NoBytes;

            // Verification uses the public key handle of the selected entry.
            IntPtr key = new IntPtr((long)(GetPublicKeyHandle(selectedKeyIndex)));

            MechanismStruct mech = new MechanismStruct();
            IntPtr mechPtr = IntPtr.Zero;

            try {
                mech = CreateMechanism(mechanismType, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
                Marshal.StructureToPtr(mech, mechPtr, false);

                int status = verifyInitFunc(sessionHandle, mechPtr, key);
                CheckResult(status, "C_VerifyInit");

                // The signature goes in as a managed array. No length query is made because
                // C_Verify returns no output.
                status = verifyFunc(sessionHandle, inputData, new IntPtr( inputData.Length), signature, new IntPtr( signature.Length));
                // Both signature statuses produce one message. Any other failure gets the generic
                // CheckResult text, and success simply returns.
                if (status == SignatureInvalidCode || status == SignatureLenRangeCode) {
                    throw new MailException(GeneralErrorCode, "The supplied signature is invalid.");
                }
                CheckResult(status, "C_Verify");
            }
            finally
            {
                if (mech.Parameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.Parameter);

                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
            }
        }
        /// <summary>
        /// Raw RSA encryption operation
        /// With the configuration, encrypts the data in the Data buffer using the PKCS#11 library.
        /// </summary>
        public  void Encrypt()
        {
            EnsureLibraryPath();

            if (!loggedIn)
            {
                throw new MailException(202, "Please login first.");
            }

            if (selectedKeyIndex < 0) {
                throw new MailException(202, "No key is selected for the encrypt operation");
            }

            outputData = EmptyBytes.NoBytes;

  
            // Encryption uses the public key of the selected entry; Decrypt uses the private one.
            IntPtr key = new IntPtr((long)(GetPublicKeyHandle(selectedKeyIndex)));

            MechanismStruct mech = new MechanismStruct();
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr encryptDataPtr = IntPtr.Zero;
            try
            {
                mech = CreateMechanism(mechanismType, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
                Marshal.StructureToPtr(mech, mechPtr, false);

                int status = encryptInitFunc(sessionHandle, mechPtr, key);
                CheckResult(status, "C_EncryptInit");

                IntPtr encryptDataLen = IntPtr.Zero;
                // This is the same two-call pattern as Sign: a length query with a null buffer,
                // then the real call into a buffer of that length.
                status = encryptFunc(sessionHandle, inputData, new IntPtr( inputData.Length), IntPtr.Zero, ref encryptDataLen);
                CheckResult(status, "C_Encrypt");
                // Sized from the length returned by the first call; the second call may write a
                // smaller final length, and the copy below uses that.
                encryptDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)encryptDataLen);
                status = encryptFunc(sessionHandle, inputData, new IntPtr( inputData.Length), encryptDataPtr, ref encryptDataLen);
                CheckResult(status, "C_Encrypt");

                outputData = new byte[(int)encryptDataLen];
                Marshal.Copy(encryptDataPtr, outputData, 0, outputData.Length);

            }
            finally
            {
                if (mech.Parameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.Parameter);

                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
                if(encryptDataPtr != IntPtr.Zero){
                    Marshal.FreeHGlobal(encryptDataPtr);
                }
            }
        }
        /// <summary>
        /// Raw RSA decryption operation
        /// With the configuration, decrypts the provided data in the Data buffer using the PKCS#11 library.
        /// </summary>
        public  void Decrypt(){
            EnsureLibraryPath();

            if (!loggedIn) {
                throw new MailException(202, "Please login first.");
            }

            if (selectedKeyIndex < 0) {
                throw new MailException(202, "No key is selected for the decrypt operation");
            }

            outputData = EmptyBytes.NoBytes;

            // Decryption uses the private key handle, so an entry built without a private key
            // throws here.
            IntPtr key = new IntPtr((long)(GetPrivateKeyHandle(selectedKeyIndex)));

            MechanismStruct mech = new MechanismStruct();
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr decryptDataPtr = IntPtr.Zero;
            try
            {
                mech = CreateMechanism(mechanismType, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
                Marshal.StructureToPtr(mech, mechPtr, false);

                int status = decryptInitFunc(sessionHandle, mechPtr, key);
                CheckResult(status, "C_DecryptInit");

                IntPtr decryptDataLen = IntPtr.Zero;
                // Length query with a null output buffer; the plaintext length written by the
                // second call is the one copied.
                status = decryptFunc(sessionHandle, inputData, new IntPtr( inputData.Length), IntPtr.Zero, ref decryptDataLen);
                CheckResult(status, "C_Decrypt");

                decryptDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)decryptDataLen);

                status = decryptFunc(sessionHandle, inputData, new IntPtr( inputData.Length), decryptDataPtr, ref decryptDataLen);
                CheckResult(status, "C_Decrypt");

                // outputData is sized from the length written by the second call, not from the
                // buffer that was allocated.
                outputData = new byte[(int)decryptDataLen];
                Marshal.Copy(decryptDataPtr, outputData, 0, outputData.Length);
            }
            finally
            {
                if (mech.Parameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.Parameter);

                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
                if(decryptDataPtr != IntPtr.Zero){
                    Marshal.FreeHGlobal(decryptDataPtr);
                }
            }
        }
        /// <summary>
        /// Raw RSA sign and encrypt operation
        /// With the configuration, signs and encrypts the provided data in the Data buffer using the PKCS#11 library.
        /// </summary>
        public  void SignAndEncrypt(){
            EnsureLibraryPath();

            if (!loggedIn)
            {
                throw new MailException(202, "Please login first.");
            }

            if (selectedKeyIndex < 0)
            {
                throw new MailException(202, "No key is selected for the sign and encrypt operation");
            }

            outputData = EmptyBytes.NoBytes;

            // The public handle is used for encryption and the private handle for signing, both
            // taken from the same selected entry; either lookup throws if its handle is zero.
            IntPtr key = new IntPtr((long)(GetPublicKeyHandle(selectedKeyIndex)));
            IntPtr signKey = new IntPtr((long)(GetPrivateKeyHandle(selectedKeyIndex)));

            MechanismStruct mech = new MechanismStruct();
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr encryptDataPtr = IntPtr.Zero;
            try
            {
                mech = CreateMechanism(mechanismType, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
                Marshal.StructureToPtr(mech, mechPtr, false);

                // Signing and encryption are both initialized with the same mechanism; signing
                // uses the private key handle and encryption the public one. C_SignEncryptUpdate
                // then runs both operations, which is why its delegate takes no key.
                int status = signInitFunc(sessionHandle, mechPtr, signKey);
                CheckResult(status, "C_SignInit");

                status = encryptInitFunc(sessionHandle, mechPtr, key);
                CheckResult(status, "C_EncryptInit");

                IntPtr encryptDataLen = IntPtr.Zero;
                // A length query with a null buffer, followed by a second call into a buffer of
                // the reported size.
                status = signEncryptUpdateFunc(sessionHandle, inputData, new IntPtr( inputData.Length), IntPtr.Zero, ref encryptDataLen);
                CheckResult(status, "C_SignEncryptUpdate");

                encryptDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)encryptDataLen);

                status = signEncryptUpdateFunc(sessionHandle, inputData, new IntPtr( inputData.Length), encryptDataPtr, ref encryptDataLen);
                CheckResult(status, "C_SignEncryptUpdate");

                // outputData holds exactly the bytes returned by the second C_SignEncryptUpdate
                // call.
                outputData = new byte[(int)encryptDataLen];
                Marshal.Copy(encryptDataPtr, outputData, 0, outputData.Length);

            }
            finally
            {
                if (mech.Parameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.Parameter);

                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
                if(encryptDataPtr != IntPtr.Zero){
                    Marshal.FreeHGlobal(encryptDataPtr);
                }
            }
        }
        /// <summary>
        /// Raw RSA decrypt and verify operation
        /// With the configuration, decrypts and verifies the provided data in the Data buffer using the PKCS#11 library.
        /// </summary>
        public  void DecryptAndVerify(){
            EnsureLibraryPath();

            if (!loggedIn)
            {
                throw new MailException(202, "Please login first.");
            }

            if (selectedKeyIndex < 0)
            {
                throw new MailException(202, "No key is selected for the decrypt and verify operation");
            }

            outputData = EmptyBytes.NoBytes;

            // The private handle decrypts and the public handle verifies. Both operations are
            // initialized on the session with the same mechanism before the combined update call.
            IntPtr key = new IntPtr((long)(GetPrivateKeyHandle(selectedKeyIndex)));
            IntPtr verifyKey = new IntPtr((long)(GetPublicKeyHandle(selectedKeyIndex)));

            MechanismStruct mech = new MechanismStruct();
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr decryptDataPtr = IntPtr.Zero;
            try
            {
                mech = CreateMechanism(mechanismType, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
                Marshal.StructureToPtr(mech, mechPtr, false);

                int status = decryptInitFunc(sessionHandle, mechPtr, key);
                CheckResult(status, "C_DecryptInit");

                status = verifyInitFunc(sessionHandle, mechPtr, verifyKey);
                CheckResult(status, "C_VerifyInit");

                IntPtr decryptDataLen = IntPtr.Zero;
                // Length query first, then the filled call; the copy uses the second reported
                // length.
                status = decryptVerifyUpdateFunc(sessionHandle, inputData, new IntPtr( inputData.Length), IntPtr.Zero, ref decryptDataLen);
                CheckResult(status, "C_DecryptVerifyUpdate");

                decryptDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)decryptDataLen);

                status = decryptVerifyUpdateFunc(sessionHandle, inputData, new IntPtr( inputData.Length), decryptDataPtr, ref decryptDataLen);
                CheckResult(status, "C_DecryptVerifyUpdate");

                outputData = new byte[(int)decryptDataLen];
                Marshal.Copy(decryptDataPtr, outputData, 0, outputData.Length);
            }
            finally
            {
                if (mech.Parameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.Parameter);

                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }

                if(decryptDataPtr != IntPtr.Zero){
                    Marshal.FreeHGlobal(decryptDataPtr);
                }
            }
        }
        /// <summary>
        /// Raw key generation operation.
        /// </summary>
        public  void GenerateSecretKey(){
            EnsureLibraryPath();

            if (!loggedIn) {
                throw new MailException(202, "Please login first.");
            }

            IntPtr newKey = IntPtr.Zero;
            MechanismStruct mech = new MechanismStruct();
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr templatePtr = IntPtr.Zero;
            AttributeStruct[] templateArr = null;

            try {
                mech = CreateMechanism(mechanismType, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
                Marshal.StructureToPtr(mech, mechPtr, false);

                // The template creates a persistent secret key (class 4, token true) with CKA_ID
                // taken from KeyId. CKA_VALUE_LEN is included only when KeyLength is positive;
                // otherwise the attribute is omitted.
                AttributeStruct item1 = CreateAttribute(0, BitConverter.GetBytes(4));
                // An empty KeyId makes CreateAttribute produce a zero-length attribute with a null
                // value.
                AttributeStruct item2 = CreateAttribute(258, currentKeyId);
                AttributeStruct item3 = CreateAttribute(1, new byte[] { 1 });
                AttributeStruct item4 = CreateAttribute(AttrSignId, new byte[] { 1 });
                AttributeStruct item5 = CreateAttribute(AttrVerifyId, new byte[] { 1 });
                AttributeStruct item6 = CreateAttribute(AttrKeyTypeId, new byte[] { 1 });
                AttributeStruct item7 = CreateAttribute(AttrSensitiveId, new byte[] { 1 });
                AttributeStruct item8 = CreateAttribute(AttrEncryptId, new byte[] { 1 });
                AttributeStruct item9 = CreateAttribute(AttrDecryptId, new byte[] { 1 });
                AttributeStruct item10 = CreateAttribute(AttrWrapId, new byte[] { 1 });
                // When KeyLength is not positive, item11 holds no native memory, so leaving it out
                // of templateArr and out of FreeAttributes releases nothing less.
                AttributeStruct item11 = CreateAttribute(AttrKeySizeId, keyLength > 0 ? BitConverter.GetBytes(keyLength) : EmptyBytes.NoBytes);

                // Both branches list the class first, then token and id, and differ only in the
                // trailing length attribute.
                templateArr = keyLength > 0
                    ? new AttributeStruct[] { item1, item3, item2, item4, item5, item6, item7, item8, item9, item10, item11 }
                    : new AttributeStruct[] { item1, item3, item2, item4, item5, item6, item7, item8, item9, item10 };
                // One contiguous native array of structs is built. The value buffers they point to
                // stay separate and are freed by FreeAttributes.
                templatePtr = MarshalTemplate(templateArr);

                // The count passed matches the template, 11 or 10 entries. The new key's handle
                // comes back in newKey, and no entry is added to the certificate list.
                int status = generateKeyFunc(sessionHandle, mechPtr, templatePtr, new IntPtr( templateArr.Length),  ref newKey);
                CheckResult(status, "C_GenerateKey");

            } finally {
                if (mech.Parameter != IntPtr.Zero) { Marshal.FreeHGlobal(mech.Parameter); }
                if (mechPtr != IntPtr.Zero) { Marshal.FreeHGlobal(mechPtr); }
                if (templatePtr != IntPtr.Zero) { Marshal.FreeHGlobal(templatePtr); }

                if (templateArr != null) { FreeAttributes(templateArr); }
            }
        }
        /// <summary>
        /// Raw key pair generation operation.
        /// </summary>
        public  void GenerateKeyPair(){
            EnsureLibraryPath();

            if (!loggedIn) {
                throw new MailException(202, "Please login first.");
            }

            MechanismStruct mech = new MechanismStruct();

            AttributeStruct[] templateArr_pub = null;
            AttributeStruct[] templateArr_priv = null;

            IntPtr p_pub_template = IntPtr.Zero;
            IntPtr p_priv_template = IntPtr.Zero;

            IntPtr pub_key = IntPtr.Zero;
            IntPtr priv_key = IntPtr.Zero;
            IntPtr mechPtr = IntPtr.Zero;

            try {
                mech = CreateMechanism(mechanismType, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
                Marshal.StructureToPtr(mech, mechPtr, false);

                // The public template sets class 2, token true, the AttrKeyTypeId, AttrVerifyId
                // and AttrEncryptId attributes to true, attribute 289 to the key length, and the
                // key id.
                AttributeStruct item1 = CreateAttribute(0, BitConverter.GetBytes(2));
                AttributeStruct item2 = CreateAttribute(1, new byte[] { 1 });
                AttributeStruct item3 = CreateAttribute(AttrKeyTypeId, new byte[] { 1 });
                AttributeStruct item4 = CreateAttribute(AttrVerifyId, new byte[] { 1 });
                AttributeStruct item5 = CreateAttribute(AttrEncryptId, new byte[] { 1 });
                // Attribute 289 gets KeyLength as 4 bytes, or 1024 when KeyLength is not positive.
                // For example, KeyLength 2048 (0x800) gives the bytes 00 08 00 00 on a
                // little-endian machine.
                AttributeStruct item6 = CreateAttribute(289, BitConverter.GetBytes(keyLength > 0? keyLength: 1024));
                AttributeStruct item7 = CreateAttribute(258 , currentKeyId);

                templateArr_pub = new AttributeStruct[] { item1, item2, item3, item4, item5, item6, item7};
                p_pub_template = MarshalTemplate(templateArr_pub);

                // The private template sets class 3, token true, attributes 259 and 261, decrypt
                // and sign to true, and the same key id, so FindKeyHandle can pair the two halves.
                AttributeStruct item1priv = CreateAttribute(0, BitConverter.GetBytes(3));
                AttributeStruct item2priv = CreateAttribute(1, new byte[] {  1 });
                AttributeStruct item3priv = CreateAttribute(259, new byte[] { 1 });
                AttributeStruct item4priv = CreateAttribute(AttrDecryptId, new byte[] { 1 });
                AttributeStruct item5priv = CreateAttribute(AttrSignId, new byte[] { 1 });
                AttributeStruct item6priv = CreateAttribute(261, new byte[] { 1 });
                AttributeStruct item7priv = CreateAttribute(258, currentKeyId);

                templateArr_priv = new AttributeStruct[] { item1priv, item2priv, item3priv, item4priv, item5priv, item6priv, item7priv };
                p_priv_template = MarshalTemplate(templateArr_priv);

                // Both handles come back through the ref arguments; only the public handle is used
                // below.
                int status = generateKeyPairFunc(sessionHandle, mechPtr, p_pub_template, new IntPtr( templateArr_pub.Length),
                    p_priv_template, new IntPtr( templateArr_priv.Length), ref pub_key, ref priv_key);
                CheckResult(status, "C_GenerateKeyPair");

                // CreateKeyCertificate reads the public key's class, exports its modulus and
                // exponent, and finds the private half by the current KeyId. The resulting entry
                // is appended to the list.
                certificates.Add(CreateKeyCertificate((ulong)(long)pub_key)); //save it to the key pair
            } finally {
                    if (mech.Parameter != IntPtr.Zero) { Marshal.FreeHGlobal(mech.Parameter); }
                    if (mechPtr != IntPtr.Zero) { Marshal.FreeHGlobal(mechPtr); }
                    if (p_pub_template != IntPtr.Zero) { Marshal.FreeHGlobal(p_pub_template); }
                    if (p_priv_template != IntPtr.Zero) { Marshal.FreeHGlobal(p_priv_template); }

                    if (templateArr_pub != null) { FreeAttributes(templateArr_pub); }
                    if (templateArr_priv != null) { FreeAttributes(templateArr_priv); }
            }
        }
        /// <summary>
        /// C_WrapKey operation
        /// Wraps (i.e., encrypts) a private or secret key using a symmetric key or asymmetric key.
        /// </summary>
        public  void WrapKey(int wrappedKeyIndex){
            EnsureLibraryPath();

            if (!loggedIn) {
                throw new MailException(202, "Please login first.");
            }

            if (selectedKeyIndex < 0) {
                throw new MailException(202, "No key is selected for the wrap key operation");
            }

            outputData = EmptyBytes.NoBytes;

            MechanismStruct mech = new MechanismStruct();
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr buffPtr = IntPtr.Zero;

            // GetKeyHandle prefers the private handle and falls back to the public one. The
            // selected entry supplies the wrapping key, and wrappedKeyIndex the key to be wrapped.
            long hw_key = (long)(GetKeyHandle(selectedKeyIndex));
            // Both index checks happen here, before any native memory is allocated.
            long hDes = (long)(GetKeyHandle(wrappedKeyIndex));

            try {
                mech = CreateMechanism(mechanismType, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
                Marshal.StructureToPtr(mech, mechPtr, false);

                IntPtr p_wb_len = IntPtr.Zero;
                // A null output buffer makes the library report only the wrapped length. The
                // second call then writes into a buffer of that size.
                int status = wrapKeyFunc(sessionHandle, mechPtr, new IntPtr( hw_key), new IntPtr( hDes), IntPtr.Zero, ref p_wb_len);
                CheckResult(status, "C_WrapKey");

                buffPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)p_wb_len );
                status = wrapKeyFunc(sessionHandle, mechPtr, new IntPtr( hw_key), new IntPtr( hDes), buffPtr, ref p_wb_len);
                CheckResult(status, "C_WrapKey");

                // The result is the wrapped key bytes, trimmed to the length written by the second
                // call.
                outputData = new byte[(int)p_wb_len];
                Marshal.Copy(buffPtr, outputData, 0, outputData.Length);

            }
            finally
            {
                if (mech.Parameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.Parameter);

                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }

                if (buffPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffPtr);
                }
            }
        }
        /// <summary>
        /// C_UnwrapKey operation
        /// Unwraps (i.e., decrypts) a wrapped key, creating a new private key or secret key object.
        /// </summary>
        public  void UnwrapKey(int keyClass, int keyType){
            EnsureLibraryPath();

            if (!loggedIn) {
                throw new MailException(202, "Please login first.");
            }

            if (selectedKeyIndex < 0) {
                throw new MailException(202, "No key is selected for the unwrap key operation");
            }

            MechanismStruct mech = new MechanismStruct();
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr p_hh = IntPtr.Zero;
            IntPtr buffPtr = IntPtr.Zero;
            AttributeStruct[] templateArr =null;

            // The selected entry's handle, private preferred, is the unwrapping key. The wrapped
            // bytes come from inputData.
            long hw_key = (long)(GetKeyHandle(selectedKeyIndex));
            try {
                mech = CreateMechanism(mechanismType, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
                Marshal.StructureToPtr(mech, mechPtr, false);

                // inputData is copied into native memory because this delegate takes a pointer
                // rather than a managed array.
                buffPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * inputData.Length);
                Marshal.Copy(inputData, 0, buffPtr, inputData.Length);

                // The new key's template holds the caller's class as attribute 0 and key type as
                // attribute 256, each as 4 BitConverter bytes.
                AttributeStruct item1 = CreateAttribute(0, BitConverter.GetBytes(keyClass));
                AttributeStruct item4 = CreateAttribute(256, BitConverter.GetBytes(keyType));

                templateArr = new AttributeStruct[] { item1, item4};
                p_hh = MarshalTemplate(templateArr);

                IntPtr newKey = IntPtr.Zero;
                // The wrapped length passed is inputData.Length, and the template count is 2.
                int status = unwrapKeyFunc(sessionHandle, mechPtr, new IntPtr( hw_key), buffPtr, new IntPtr( inputData.Length), p_hh, new IntPtr( templateArr.Length), ref newKey);
                CheckResult(status, "C_UnwrapKey");

                // Whatever CreateKeyCertificate returns for the new key's class is appended to the
                // list as is.
                certificates.Add(CreateKeyCertificate((ulong)(long)newKey));
            }
            finally
            {
                if (mech.Parameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.Parameter);

                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
                if (p_hh != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(p_hh);
                }
                if (buffPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffPtr);
                }

                if (templateArr != null) { FreeAttributes(templateArr); }
            }
        }
        /// <summary>
        /// C_DestroyObject operation
        /// Destroys an object, both of its public key and private key parts.
        /// </summary>
        public  void DestroyKey(int keyIndex)
        {
            // The index must fall inside the list. The entry itself stays in the list after the
            // objects are destroyed and still holds the old handle numbers.
            if (keyIndex < 0 || keyIndex >= certificates.Count)
            {
                throw new MailException(202, "Invalid key index");
            }
            else
            {
                Certificate2 key = (Certificate2)certificates.GetItem(keyIndex);
                ulong pubK = (ulong)SystemUtil.GetDictionaryValue(key.GetAttributes(), "PKCS11_PUBLIC_KEY_HANDLE");
                // A zero handle means no such object was found when the entry was built, so it is
                // skipped.
                if (pubK > 0)
                {
                    DestroyObject((long)pubK);
                }

                ulong privK = (ulong)SystemUtil.GetDictionaryValue(key.GetAttributes(), "PKCS11_PRIVATE_KEY_HANDLE");
                if (privK > 0)
                {
                    DestroyObject((long)privK);
                }
            }
        }
        /// <summary>
        /// C_DestroyObject operation
        /// Destroys an object, only its public key part taking in account.
        /// </summary>
        public  void DestroyCertificate(int certIndex){
            // Only the public key handle is destroyed; the private key object stays on the token.
            if (certIndex < 0 || certIndex >= certificates.Count) {
                throw new MailException(202, "Invalid certificate index");
            } else {
                ulong hPubKey = (ulong)SystemUtil.GetDictionaryValue(((Certificate2)certificates.GetItem(certIndex)).GetAttributes(), "PKCS11_PUBLIC_KEY_HANDLE");
                if (hPubKey > 0) {
                    DestroyObject((long)hPubKey);
                }
            }
        }
        /// <summary>
        /// Destroys an existing object
        /// </summary>
        private void DestroyObject(long handle){
            // The library and login checks run here, after the index checks done by the callers.
            EnsureLibraryPath();

            if (!loggedIn) {
                throw new MailException(202, "Please login first.");
            }

            int result = destroyObjectFunc(sessionHandle,new IntPtr(handle));
            CheckResult(result, "C_DesktopObject");
        }
        /// <summary>
        ///   Fires once for each slot found while the slot list is loaded.
        /// </summary>
        public virtual void NotifySlotEntry(int slot, String sSlotDesc, String sManf, bool tokenPresent, String sLabel, String sModel, String sSerial)
        {
            // Forwards to AddRecord on the sink. Because the method is virtual, a subclass can
            // handle slots without a sink.
            if (recordEvents != null)
                recordEvents.AddRecord(slot, sSlotDesc, sManf, tokenPresent, sLabel, sModel, sSerial);
        }
        /// <summary>
        ///   Fires when a slot event occurs.
        /// </summary>
        ///   <remarks>
        ///     This event is fired when a slot event is detected in the device. The slot parameter identifies
        ///     the slot whose state has changed; the state is 0 when a token is present and 1 otherwise.
        ///   </remarks>
        public virtual void NotifySlotEvent(int slot, int state)
        {
            // In this class it is called only from MonitorSlots, so it runs on the monitor thread,
            // not on the caller's thread.
            if (recordEvents != null)
                recordEvents.SetTtl(slot, state);
        }

        /// <summary>
        ///   This event fires when a library message is Logged.
        /// </summary>
        public override void NotifyLogEvent(int level, String message)
        {
            // Overrides the base log hook; with no sink, the message is dropped.
            if (recordEvents != null)
                recordEvents.SetRecord(level, message);
        }
        /// <summary>
        ///   Fires once for each key or certificate found while the keys and certificates are loaded.
        /// </summary>
        public virtual void NotifyKeyFound(byte[] data, String sCertName, byte[] id, String sCertType, int classValue, int index)
        {
            // Arguments are passed through in the caller's order. LoadKeysAndCertificates passes
            // the key id first and the key value or public key PEM bytes third.
            if (recordEvents != null)
                recordEvents.SendRecord(data, sCertName, id, sCertType, classValue, index);
        }

        #endregion Public Instance Methods

        #region Private Instance Methods

        //a helper method to get the token info
        private TokenInfo GetTokenInfo(int slotID)
        {
            // Throws through CheckResult when the slot's token cannot be read. Callers catch that
            // and use an empty TokenInfo.
            TokenInfo token_info = new TokenInfo();
            IntPtr token_infoPtr = IntPtr.Zero;
            try
            {
                token_infoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TokenInfo)));
                int retVal = getTokenInfoFunc(new IntPtr(slotID), token_infoPtr);
                CheckResult(retVal, "C_GetTokenInfo");
                // The native struct is copied into managed fields, including the fixed-size byte
                // arrays, before the buffer is freed.
                token_info = (TokenInfo)Marshal.PtrToStructure(token_infoPtr, typeof(TokenInfo));
            }
            finally
            {
                if (token_infoPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(token_infoPtr);
                }
            }
            return token_info;
        }
        public override void HandleInterruptRequest(bool interrupt)
        {
            // An interrupt tears everything down through Reset, including the monitor thread and
            // the loaded library. A false request is ignored.
            if (interrupt)
            {
                Reset();
            }
        }
        ///
        ///   The notification thread Method.
        ///
        private void MonitorSlots()
        {
            // C_WaitForSlotEvent writes the id of the slot that changed into eventSlot.
            uint eventSlot = 0;
            while (!stopMonitoring)
            {
                // The poll does not block, so stopMonitoring is checked between calls.
                int result = waitForSlotEventFunc(new IntPtr(1),
                    ref eventSlot, IntPtr.Zero);//CKF_DONT_BLOCK == 1  

                // The 200 ms sleep bounds both CPU use while idle and the delay before a stop
                // request is noticed.
                if (result == NoEventCode)
                {
                    Thread.Sleep(200);
                }
                else if (result == NoErrorCode)
                {
                    // The first call counts all slots, passing false and no array.
                    IntPtr slotCount = IntPtr.Zero;
                    getSlotListFunc(false, null, ref slotCount);
                    // With no slots at all, the event is dropped and polling continues.
                    if (slotCount == IntPtr.Zero)
                    {
                        continue;
                    }

                    // The array is sized for all slots, while the second call asks only for slots
                    // holding a token, so the result fits and slotCount shrinks to that number.
                    // For example, 3 slots with tokens in slots 1 and 2 give slotCount 2 and
                    // entries {1, 2}.
                    uint[] presentSlots = new uint[(int)slotCount];
                    getSlotListFunc(true, presentSlots, ref slotCount);

                    bool tokenPresent = false;
                    for (int i = 0; i < (int)slotCount; i ++)
                    {
                        if (presentSlots[i] == eventSlot)
                        {
                            tokenPresent = true;
                            break;
                        }
                    }

                    // State is 0 when the event slot is among the slots with a token and 1
                    // otherwise, as documented on NotifySlotEvent.
                    NotifySlotEvent((int)eventSlot, tokenPresent ? 0 : 1);
                }
            }
        }

        /// <summary>
        ///   Loads the PKCS#11 device library and performs initialization.
        /// </summary>
        private void InitializeLibrary()
        {
            // Reset unloads any previous library and clears the session and delegates first, so a
            // new path never runs with old bindings.
            Reset();

            // An empty path leaves the component unloaded without an error; later calls then fail
            // in EnsureLibraryPath.
            if (CodecUtilities.IsNullOrEmpty(libraryPath))
            {
                return;
            }

            try
            {
                //loading the library
                libraryHandle = LoadLibrary(libraryPath);
                // LoadLibrary returns zero on failure. This error uses code 0, but the catch below
                // rewraps it like every other failure.
                if (libraryHandle == IntPtr.Zero)
                {
                    throw new MailException(0, "Failed to load library.");
                }

                // Every entry point is required. The first missing name throws, and the catch
                // below unloads the library, so a library lacking any of these, including
                // C_WaitForSlotEvent, cannot be used.
                IntPtr proc = GetProcAddress(libraryHandle, "C_Initialize");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_Initialize function.");
                }

                // GetDelegateForFunctionPointer binds each export to the Cdecl delegate declared
                // below, so each delegate signature must match the native function it wraps.
                initializeFunc = (InitializeFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(InitializeFunction));

                proc = GetProcAddress(libraryHandle, "C_Finalize");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_Finalize function.");
                }

                finalizeFunc = (FinalizeFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(FinalizeFunction));

                proc = GetProcAddress(libraryHandle, "C_GetSlotList");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_GetSlotList function.");
                }

                getSlotListFunc = (GetSlotListFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(GetSlotListFunction));

                proc = GetProcAddress(libraryHandle, "C_GetSlotInfo");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_GetSlotInfo function.");
                }
                getSlotInfoFunc = (GetSlotInfoFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(GetSlotInfoFunction));

                proc = GetProcAddress(libraryHandle, "C_OpenSession");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_OpenSession function.");

                }
                openSessionFunc = (OpenSessionFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(OpenSessionFunction));

                proc = GetProcAddress(libraryHandle, "C_CloseSession");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_CloseSession function.");
                }

                closeSessionFunc = (CloseSessionFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(CloseSessionFunction));

                proc = GetProcAddress(libraryHandle, "C_Login");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_Login function.");
                }

                loginFunc = (LoginFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(LoginFunction));

                proc = GetProcAddress(libraryHandle, "C_Logout");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_Logout function.");
                }

                logoutFunc = (LogoutFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(LogoutFunction));

                proc = GetProcAddress(libraryHandle, "C_FindObjectsInit");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_FindObjectsInit function.");
                }

                findObjectsInitFunc = (FindObjectsInitFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(FindObjectsInitFunction));

                proc = GetProcAddress(libraryHandle, "C_FindObjects");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_FindObjects function.");
                }

                findObjectsFunc = (FindObjectsFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(FindObjectsFunction));

                proc = GetProcAddress(libraryHandle, "C_FindObjectsFinal");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_FindObjectsFinal function.");
                }

                findObjectsFinalFunc = (FindObjectsFinalFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(FindObjectsFinalFunction));

                proc = GetProcAddress(libraryHandle, "C_GetAttributeValue");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_GetAttributeValue function.");
                }

                getAttributeValueFunc = (GetAttributeValueFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(GetAttributeValueFunction));

                proc = GetProcAddress(libraryHandle, "C_GetTokenInfo");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_GetTokenInfo function.");
                }

                getTokenInfoFunc = (GetTokenInfoFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(GetTokenInfoFunction));

                proc = GetProcAddress(libraryHandle, "C_SignInit");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_SignInit function.");
                }

                signInitFunc = (SignInitFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(SignInitFunction));

                proc = GetProcAddress(libraryHandle, "C_Sign");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_Sign function.");
                }

                signFunc = (SignFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(SignFunction));

                proc = GetProcAddress(libraryHandle, "C_VerifyInit");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_VerifyInit function.");
                }

                verifyInitFunc = (VerifyInitFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(VerifyInitFunction));

                proc = GetProcAddress(libraryHandle, "C_Verify");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_Verify function.");
                }

                verifyFunc = (VerifyFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(VerifyFunction));

                proc = GetProcAddress(libraryHandle, "C_EncryptInit");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_EncryptInit function.");
                }

                encryptInitFunc = (EncryptInitFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(EncryptInitFunction));

                proc = GetProcAddress(libraryHandle, "C_Encrypt");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_Encrypt function.");
                }

                encryptFunc = (EncryptFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(EncryptFunction));

                proc = GetProcAddress(libraryHandle, "C_DecryptInit");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException( 202,
                        "Invalid library: Cannot load C_DecryptInit function.");
                }

                decryptInitFunc = (DecryptInitFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(DecryptInitFunction));

                proc = GetProcAddress(libraryHandle, "C_Decrypt");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_Decrypt function.");
                }
                decryptFunc = (DecryptFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(DecryptFunction));

                //sign and encrypt
                proc = GetProcAddress(libraryHandle, "C_SignEncryptUpdate");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_SignEncryptUpdate function.");
                }
                signEncryptUpdateFunc = (SignEncryptUpdateFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(SignEncryptUpdateFunction));

                //dec and verify
                proc = GetProcAddress(libraryHandle, "C_DecryptVerifyUpdate");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_DecryptVerifyUpdate function.");
                }

                decryptVerifyUpdateFunc = (DecryptVerifyUpdateFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(DecryptVerifyUpdateFunction));

                proc = GetProcAddress(libraryHandle, "C_GenerateKey");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_GenerateKey function.");
                }

                generateKeyFunc = (GenerateKeyFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(GenerateKeyFunction));

                proc = GetProcAddress(libraryHandle, "C_GenerateKeyPair");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_GenerateKeyPair function.");
                }

                generateKeyPairFunc = (GenerateKeyPairFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(GenerateKeyPairFunction));

                proc = GetProcAddress(libraryHandle, "C_WrapKey");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_WrapKey function.");
                }

                wrapKeyFunc = (WrapKeyFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(WrapKeyFunction));

                proc = GetProcAddress(libraryHandle, "C_UnwrapKey");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_UnwrapKey function.");
                }

                unwrapKeyFunc = (UnwrapKeyFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(UnwrapKeyFunction));

                proc = GetProcAddress(libraryHandle, "C_DestroyObject");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_DestroyObject function.");
                }

                destroyObjectFunc = (DestroyObjectFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(DestroyObjectFunction));

                proc = GetProcAddress(libraryHandle, "C_WaitForSlotEvent");
                if (proc == IntPtr.Zero)
                {
                    throw new MailException(202,
                        "Invalid library: Cannot load C_WaitForSlotEvent function.");
                }

                waitForSlotEventFunc = (WaitForSlotEventFunction)Marshal.GetDelegateForFunctionPointer(proc, typeof(WaitForSlotEventFunction));


                // C_Initialize runs last, with null arguments, only after every function has been
                // bound.
                int result = initializeFunc(IntPtr.Zero);
                switch (result)
                {
                    // 0 and AlreadyInitializedCode both count as success, so a library already
                    // initialized in this process is accepted.
                    case (0):
                    case (AlreadyInitializedCode):
                        return;
                    default:
                        // The message carries the status as a decimal number.
                        throw new MailException(GeneralErrorCode, "Failed to initialize the PKCS#11 library, ErrroCode: " + result);
                }

            }
            catch (Exception exp)
            {
                // On any failure the path is cleared so EnsureLibraryPath blocks further use, the
                // library is freed, and the original exception is wrapped.
                libraryPath = "";
                if (libraryHandle != IntPtr.Zero) { FreeLibrary(libraryHandle); libraryHandle = IntPtr.Zero; }

                throw new MailException(exp);
            }
        }

        private void EnsureLibraryPath()
        {
            // Only the path is checked. A non-empty path remains only after a successful load,
            // since a failed load clears it.
            if (CodecUtilities.IsNullOrEmpty(libraryPath))
            {
                throw new MailException(202, "Please set DllPath first.");
            }
        }
        private void CheckResult(int result, String op)
        {
            // Turns a status code into an exception. Zero returns; any other value throws
            // GeneralErrorCode with the operation name and the code's name and hex value. For
            // example, 0xA0 from C_Login gives "Failed to call function C_Login:
            // CKR_PIN_INCORRECT(0x000000A0)".
            String err_base = "Failed to call function " + op + ": ";

            switch (result)
            {
                case 0x00:
                    return;
                case 0x01:
                    err_base += "CKR_CANCEL(0x00000001)";
                    break;
                case 0x02:
                    err_base += "CKR_HOST_MEMORY(0x00000002)";
                    break;
                case 0x03:
                    err_base += "CKR_SLOT_ID_INVALID(0x00000003)";
                    break;
                case 0x05:
                    err_base += "CKR_GENERAL_ERROR(0x00000005)";
                    break;
                case 0x06:
                    err_base += "CKR_FUNCTION_FAILED(0x00000006)";
                    break;
                case 0x07:
                    err_base += "CKR_ARGUMENTS_BAD(0x00000007)";
                    break;
                case 0x08:
                    err_base += "CKR_NO_EVENT(0x00000008)";
                    break;
                case 0x09:
                    err_base += "CKR_NEED_TO_CREATE_THREADS(0x00000009)";
                    break;
                case 0x0A:
                    err_base += "CKR_CANT_LOCK(0x0000000A)";
                    break;
                case 0x10:
                    err_base += "CKR_ATTRIBUTE_READ_ONLY(0x00000010)";
                    break;
                case 0x11:
                    err_base += "CKR_ATTRIBUTE_SENSITIVE(0x00000011)";
                    break;
                case 0x12:
                    err_base += "CKR_ATTRIBUTE_TYPE_INVALID(0x00000012)";
                    break;
                case 0x13:
                    err_base += "CKR_ATTRIBUTE_VALUE_INVALID(0x00000013)";
                    break;
                case 0x20:
                    err_base += "CKR_DATA_INVALID(0x00000020)";
                    break;
                case 0x21:
                    err_base += "CKR_DATA_LEN_RANGE(0x00000021)";
                    break;
                case 0x30:
                    err_base += "CKR_DEVICE_ERROR(0x00000030)";
                    break;
                case 0x31:
                    err_base += "CKR_DEVICE_MEMORY(0x00000031)";
                    break;
                case 0x32:
                    err_base += "CKR_DEVICE_REMOVED(0x00000032)";
                    break;
                case 0x40:
                    err_base += "CKR_ENCRYPTED_DATA_INVALID(0x00000040)";
                    break;
                case 0x41:
                    err_base += "CKR_ENCRYPTED_DATA_LEN_RANGE(0x00000041)";
                    break;
                case 0x50:
                    err_base += "CKR_FUNCTION_CANCELED(0x00000050)";
                    break;
                case 0x51:
                    err_base += "CKR_FUNCTION_NOT_PARALLEL(0x00000051)";
                    break;
                case 0x54:
                    err_base += "CKR_FUNCTION_NOT_SUPPORTED(0x00000054)";
                    break;
                case 0x60:
                    err_base += "CKR_KEY_HANDLE_INVALID(0x00000060)";
                    break;
                case 0x62:
                    err_base += "CKR_KEY_SIZE_RANGE(0x00000062)";
                    break;
                case 0x63:
                    err_base += "CKR_KEY_TYPE_INCONSISTENT(0x00000063)";
                    break;
                case 0x64:
                    err_base += "CKR_KEY_NOT_NEEDED(0x00000064)";
                    break;
                case 0x65:
                    err_base += "CKR_KEY_CHANGED(0x00000065)";
                    break;
                case 0x66:
                    err_base += "CKR_KEY_NEEDED(0x00000066)";
                    break;
                case 0x67:
                    err_base += "CKR_KEY_INDIGESTIBLE(0x00000067)";
                    break;
                case 0x68:
                    err_base += "CKR_KEY_FUNCTION_NOT_PERMITTED(0x00000068)";
                    break;
                case 0x69:
                    err_base += "CKR_KEY_NOT_WRAPPABLE(0x00000069)";
                    break;
                case 0x6A:
                    err_base += "CKR_KEY_UNEXTRACTABLE(0x0000006A)";
                    break;
                case 0x70:
                    err_base += "CKR_MECHANISM_INVALID(0x00000070)";
                    break;
                case 0x71:
                    err_base += "CKR_MECHANISM_PARAM_INVALID(0x00000071)";
                    break;
                case 0x82:
                    err_base += "CKR_OBJECT_HANDLE_INVALID(0x00000082)";
                    break;
                case 0x90:
                    err_base += "CKR_OPERATION_ACTIVE(0x00000090)";
                    break;
                case 0x91:
                    err_base += "CKR_OPERATION_NOT_INITIALIZED(0x00000091)";
                    break;
                case 0xA0:
                    err_base += "CKR_PIN_INCORRECT(0x000000A0)";
                    break;
                case 0xA1:
                    err_base += "CKR_PIN_INVALID(0x000000A1)";
                    break;
                case 0xA2:
                    err_base += "CKR_PIN_LEN_RANGE(0x000000A2)";
                    break;
                case 0xA3:
                    err_base += "CKR_PIN_EXPIRED(0x000000A3)";
                    break;
                case 0xA4:
                    err_base += "CKR_PIN_LOCKED(0x000000A4)";
                    break;
                case 0xB0:
                    err_base += "CKR_SESSION_CLOSED(0x000000B0)";
                    break;
                case 0xB1:
                    err_base += "CKR_SESSION_COUNT(0x000000B1)";
                    break;
                case 0xB3:
                    err_base += "CKR_SESSION_HANDLE_INVALID(0x000000B3)";
                    break;
                case 0xB4:
                    err_base += "CKR_SESSION_PARALLEL_NOT_SUPPORTED(0x000000B4)";
                    break;
                case 0xB5:
                    err_base += "CKR_SESSION_READ_ONLY(0x000000B5)";
                    break;
                case 0xB6:
                    err_base += "CKR_SESSION_EXISTS(0x000000B6)";
                    break;
                case 0xB7:
                    err_base += "CKR_SESSION_READ_ONLY_EXISTS(0x000000B7)";
                    break;
                case 0xB8:
                    err_base += "CKR_SESSION_READ_WRITE_SO_EXISTS(0x000000B8)";
                    break;
                case 0xC0:
                    err_base += "CKR_SIGNATURE_INVALID(0x000000C0)";
                    break;
                case 0xC1:
                    err_base += "CKR_SIGNATURE_LEN_RANGE(0x000000C1)";
                    break;
                case 0xD0:
                    err_base += "CKR_TEMPLATE_INCOMPLETE(0x000000D0)";
                    break;
                case 0xD1:
                    err_base += "CKR_TEMPLATE_INCONSISTENT(0x000000D1)";
                    break;
                case 0xE0:
                    err_base += "CKR_TOKEN_NOT_PRESENT(0x000000E0)";
                    break;
                case 0xE1:
                    err_base += "CKR_TOKEN_NOT_RECOGNIZED(0x000000E1)";
                    break;
                case 0xE2:
                    err_base += "CKR_TOKEN_WRITE_PROTECTED(0x000000E2)";
                    break;
                case 0xF0:
                    err_base += "CKR_UNWRAPPING_KEY_HANDLE_INVALID(0x000000F0)";
                    break;
                case 0xF1:
                    err_base += "CKR_UNWRAPPING_KEY_SIZE_RANGE(0x000000F1)";
                    break;
                case 0xF2:
                    err_base += "CKR_UNWRAPPING_KEY_TYPE_INCONSISTENT(0x000000F2)";
                    break;
                case 0x100:
                    err_base += "CKR_USER_ALREADY_LOGGED_IN(0x00000100)";
                    break;
                case 0x101:
                    err_base += "CKR_USER_NOT_LOGGED_IN(0x00000101)";
                    break;
                case 0x102:
                    err_base += "CKR_USER_PIN_NOT_INITIALIZED(0x00000102)";
                    break;
                case 0x103:
                    err_base += "CKR_USER_TYPE_INVALID(0x00000103)";
                    break;
                case 0x104:
                    err_base += "CKR_USER_ANOTHER_ALREADY_LOGGED_IN(0x00000104)";
                    break;
                case 0x105:
                    err_base += "CKR_USER_TOO_MANY_TYPES(0x00000105)";
                    break;
                case 0x110:
                    err_base += "CKR_WRAPPED_KEY_INVALID(0x00000110)";
                    break;
                case 0x112:
                    err_base += "CKR_WRAPPED_KEY_LEN_RANGE(0x00000112)";
                    break;
                case 0x113:
                    err_base += "CKR_WRAPPING_KEY_HANDLE_INVALID(0x00000113)";
                    break;
                case 0x114:
                    err_base += "CKR_WRAPPING_KEY_SIZE_RANGE(0x00000114)";
                    break;
                case 0x115:
                    err_base += "CKR_WRAPPING_KEY_TYPE_INCONSISTENT(0x00000115)";
                    break;
                case 0x120:
                    err_base += "CKR_RANDOM_SEED_NOT_SUPPORTED(0x00000120)";
                    break;
                case 0x121:
                    err_base += "CKR_RANDOM_NO_RNG(0x00000121)";
                    break;
                case 0x130:
                    err_base += "CKR_DOMAIN_PARAMS_INVALID(0x00000130)";
                    break;
                case 0x150:
                    err_base += "CKR_BUFFER_TOO_SMALL(0x00000150)";
                    break;
                case 0x160:
                    err_base += "CKR_SAVED_STATE_INVALID(0x00000160)";
                    break;
                case 0x170:
                    err_base += "CKR_INFORMATION_SENSITIVE(0x00000170)";
                    break;
                case 0x180:
                    err_base += "CKR_STATE_UNSAVEABLE(0x00000180)";
                    break;
                case 0x190:
                    err_base += "CKR_CRYPTOKI_NOT_INITIALIZED(0x00000190)";
                    break;
                case 0x191:
                    err_base += "CKR_CRYPTOKI_ALREADY_INITIALIZED(0x00000191)";
                    break;
                case 0x1A0:
                    err_base += "CKR_MUTEX_BAD(0x000001A0)";
                    break;
                case 0x1A1:
                    err_base += "CKR_MUTEX_NOT_LOCKED(0x000001A1)";
                    break;
                case 0x1B0:
                    err_base += "CKR_NEW_PIN_MODE(0x000001B0)";
                    break;
                case 0x1B1:
                    err_base += "CKR_NEXT_OTP(0x000001B1)";
                    break;
                case 0x200:
                    err_base += "CKR_FUNCTION_REJECTED(0x00000200)";
                    break;
                default:
                    // Unlisted values are shown as vendor defined with eight hex digits. For
                    // example, 0x123 gives "CKR_VENDOR_DEFINED(0x00000123)".
                    err_base += "CKR_VENDOR_DEFINED(0x" + result.ToString("X8") + ")";
                    break;
            }

            // The status code appears only in the message; the exception code is always 900.
            throw new MailException(GeneralErrorCode, err_base);
        }

        /// <summary>
        ///   Reverts the object to it's clean state.
        /// </summary>
        private void ResetState()
        {

            // Clears only managed state. The library, delegates, session handle and monitor thread
            // are untouched, which is why Logout closes the session itself before calling this.
            pin = "";
            loggedIn = false;
            selectedKeyIndex = -1;

            slotId = InvalidSlot;
            // These values match the field initializers below.
            mechanismType = 1;

            currentKeyId = EmptyBytes.NoBytes;
            keyLength = -1;
            algorithmParameter = EmptyBytes.NoBytes;
            inputData = EmptyBytes.NoBytes;
            outputData = EmptyBytes.NoBytes;

            certificates.Clear();
        }

        private AttributeStruct CreateAttribute(int type, byte[] Item)
        {
            // Null or empty data gives a zero length and a null pointer, which is the form
            // GetAttributeValues uses to ask the library for lengths.
            AttributeStruct attribute = new AttributeStruct();
            attribute.Type = type;
            if (Item != null && Item.Length != 0)
            {
                attribute.Length = Item.Length;
                // The caller owns this buffer and releases it through FreeAttributes. For example,
                // BitConverter.GetBytes(4) gives a 4-byte buffer.
                attribute.Value = System.Runtime.InteropServices.Marshal.AllocHGlobal(Item.Length);
                System.Runtime.InteropServices.Marshal.Copy(Item, 0, attribute.Value, Item.Length);
            }
            else
            {
                attribute.Length = 0;
                attribute.Value = IntPtr.Zero;
            }
            return attribute;
        }
        /// <summary>
        /// Puts every item in the template array into a native memory area, successively.
        /// </summary>
        private IntPtr MarshalTemplate(AttributeStruct[] template)
        {
            // With Pack = 1, each AttributeStruct takes 4 + pointer size + 4 bytes, which is 16 in
            // a 64-bit process, so three attributes need 48 bytes.
            IntPtr pTemplate = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AttributeStruct)) * template.Length);
            Int64 baseTemplate = pTemplate.ToInt64();
            for (int index = 0; index < template.Length; index++)
            {
                // Item i starts at base + i × size; in a 64-bit process the third item starts at
                // offset 32.
                IntPtr itemPtr = new IntPtr(baseTemplate + index * Marshal.SizeOf(typeof(AttributeStruct)));
                // Only the struct is copied. Its Value still points at the buffer CreateAttribute
                // allocated, so freeing this block does not free the values.
                Marshal.StructureToPtr(template[index], itemPtr, false);
            }
            return pTemplate;
        }
        /// <summary>
        /// Frees the native memory that the template items point to.
        /// </summary>
        private void FreeAttributes(AttributeStruct[] template)
        {
            for (int n = 0; n < template.Length; n++)
            {
                // Each buffer is freed and its pointer zeroed in place in the array, so a second
                // call on the same array frees nothing twice.
                if (template[n].Value != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(template[n].Value);
                }
                template[n].Value = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Unpack the native memory into an array.
        /// </summary>
        private AttributeStruct[] UnmarshalTemplate(IntPtr template, int num)
        {
            // Reads num structs back from the native array, picking up the Length and Value fields
            // the library filled in.
            AttributeStruct[] item1 = new AttributeStruct[num];
            Int64 baseTemplate = template.ToInt64();
            for (int index = 0; index < num; index++)
            {
                IntPtr itemPtr = new IntPtr(baseTemplate + index * Marshal.SizeOf(typeof(AttributeStruct)));
                item1[index] = (AttributeStruct)Marshal.PtrToStructure(itemPtr, typeof(AttributeStruct));
            }
            return item1;
        }
        //Reads the requested attributes of an object: first their lengths, then their values
        private AttributeStruct[] GetAttributeValues(ulong si, int[] typeP)
        {
            IntPtr ptrIn = IntPtr.Zero;

            AttributeStruct[] tempIn = null;
            try
            {
                // Every requested attribute starts with a null value and zero length.
                tempIn = new AttributeStruct[typeP.Length];
                for (int i = 0; i < tempIn.Length; i++)
                {
                    tempIn[i] = CreateAttribute(typeP[i], null);
                }

                IntPtr hObject = new IntPtr((long)si);
                IntPtr pCount = new IntPtr(tempIn.Length);

                ptrIn = MarshalTemplate(tempIn);
                // First call: with null values, the library only reports each attribute's length.
                int status = getAttributeValueFunc(sessionHandle, hObject, ptrIn, pCount);
                // A missing or sensitive attribute makes this call fail and throw.
                // LoadKeysAndCertificates relies on that throw when a secret key's value cannot be
                // read.
                CheckResult(status, "C_GetAttributeValue");

                AttributeStruct[] tempOut = UnmarshalTemplate(ptrIn, tempIn.Length);

                for (int i = 0; i < tempIn.Length; i++)
                {
                    // A buffer of exactly the reported length is allocated for each attribute. For
                    // example, a 256-byte modulus gets a 256-byte buffer.
                    tempIn[i].Length = tempOut[i].Length;
                    tempIn[i].Value = Marshal.AllocHGlobal(tempIn[i].Length);
                }
                // The first native array is freed before the second is built, because the second
                // carries the new buffer pointers.
                Marshal.FreeHGlobal(ptrIn);
                ptrIn = IntPtr.Zero;

                ptrIn = MarshalTemplate(tempIn);
                // The second call fills the buffers. The returned structs point at those buffers,
                // and the caller must free them with FreeAttributes.
                status = getAttributeValueFunc(sessionHandle, hObject, ptrIn, pCount);
                CheckResult(status, "C_GetAttributeValue");

                // The finally block frees only the native struct array, not the value buffers
                // handed back here.
                return UnmarshalTemplate(ptrIn, tempIn.Length);
            }
            finally
            {
                if (ptrIn != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptrIn);
                    ptrIn = IntPtr.Zero;
                }
            }
        }

        private MechanismStruct CreateMechanism(int mechType, byte[] parameter)
        {
            // The mechanism number is copied as is. A non-empty parameter is copied into native
            // memory that the calling operation frees through mech.Parameter in its finally block.
            MechanismStruct mech = new MechanismStruct();
            mech.Mechanism = mechType;

            if (parameter != null && parameter.Length != 0)
            {
                mech.Parameter = Marshal.AllocHGlobal(parameter.Length);
                Marshal.Copy(parameter, 0, mech.Parameter, parameter.Length);
                mech.ParameterLength = parameter.Length;
            }
            else
            {
                mech.Parameter = IntPtr.Zero;
                mech.ParameterLength = 0;
            }
            return mech;
        }

        /// <summary>
        ///   Finds the objects matching the template and returns their handles.
        /// </summary>
        private ulong[] FindObjects(AttributeStruct[] template)
        {
            // Using Native Memory to Communicate with the dll functions
            List<ulong> Out = new List<ulong>();
            int status = 0;
            IntPtr ptrIn = IntPtr.Zero;
            try
            {
                ptrIn = MarshalTemplate(template);
                // The search template's native copy is freed as soon as C_FindObjectsInit returns.
                status = findObjectsInitFunc(sessionHandle, ptrIn, new IntPtr(template.Length));
                CheckResult(status, "C_FindObjectsInit");
            }
            finally
            {
                if (ptrIn != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptrIn);
                    ptrIn = IntPtr.Zero;
                }
            }

            IntPtr[] addrOut = { IntPtr.Zero };
            IntPtr pCount = IntPtr.Zero;
            // Objects are fetched one at a time: the maximum count is 1, and the loop stops when
            // the library returns anything other than exactly one handle.
            IntPtr pCount2 = new IntPtr(1);

            while (true)
            {
                status = findObjectsFunc(sessionHandle, addrOut, pCount2, ref pCount);
                // A failing status ends the search without throwing and returns the handles found
                // so far.
                if (status != 0 || (long)pCount != 1L)
                {
                    break;
                }

                Out.Add((ulong)(long)addrOut[0]);
            }

            // C_FindObjectsFinal runs after the loop to end the search before the next one on this
            // session; a failure here throws.
            status = findObjectsFinalFunc(sessionHandle);
            CheckResult(status, "C_FindObjectsFinal");

            return Out.ToArray();
        }
        private String GetCertificatePem(byte[] id) {
            String rtn = "";

            AttributeStruct[] item1 = null;
            try {
                // Searches token objects of class 1 with this id, then reads the value attribute
                // of the first match.
                AttributeStruct item2 = CreateAttribute(0, BitConverter.GetBytes(1));
                AttributeStruct item3 = CreateAttribute(1, new byte[] { 1 });
                AttributeStruct item4 = CreateAttribute(258, id);
                item1 = new AttributeStruct[] { item2, item3, item4 };

                ulong[] addrOut = FindObjects(item1);
                if (addrOut.Length != 0) {
                    int[] typeP = { AttrValueId };

                    AttributeStruct[] valueP = null;
                    try {
                        valueP = GetAttributeValues(addrOut[0], typeP);
                        byte[] cert_value = new byte[valueP[0].Length];
                        Marshal.Copy(valueP[0].Value, cert_value, 0, cert_value.Length);
                        // The raw bytes are wrapped as a PEM block labelled CERTIFICATE and
                        // returned as a string.
                        return CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(cert_value, "CERTIFICATE"));
                    } finally {
                        if (valueP != null) { FreeAttributes(valueP); }
                    }
                }
            }
            finally
            {
                if (item1 != null) { FreeAttributes(item1); }
            }
            // Empty when no object matched.
            return rtn;
        }
        private String GetPublicKeyPemFromKey(byte[] id) {
            // Looks for a public key object with this id; zero means none and gives an empty
            // string. Passing -1 makes ExportPublicKeyPem read the key type first.
            ulong hObj = FindKeyHandle(id, false);
            if (hObj == 0) {
                return "";
            }

            return ExportPublicKeyPem(hObj, -1);
        }
        private ulong FindKeyHandle(byte[] id, bool isPrivate) {
            AttributeStruct[] item1 = null;
            try {
                // Uses class 3 when a private key is wanted and class 2 for a public key; the
                // object must also be a token object with a matching id.
                AttributeStruct item2 = CreateAttribute(0, BitConverter.GetBytes(isPrivate ? 3 : 2));
                AttributeStruct item3 = CreateAttribute(1, new byte[] { 1 });
                AttributeStruct item4 = CreateAttribute(258, id);
                item1 = new AttributeStruct[] { item2, item3, item4 };

                ulong[] addrOut = FindObjects(item1);
                // Only the first match is used; zero stands for not found.
                return addrOut.Length > 0 ? addrOut[0] : 0;
            } finally {
                if (item1 != null) { FreeAttributes(item1); }
            }
        }

        private String ExportPublicKeyPem(ulong key, int keyType)
        {
            int[] typeP = null;
            // A negative keyType is resolved from attribute 256 of the object, read as a 32-bit
            // integer.
            if (keyType < 0)
            {
                AttributeStruct[] res2 = null;
                try
                {
                    typeP = new int[] { 256 };
                    res2 = GetAttributeValues(key, typeP);
                    keyType = Marshal.ReadInt32(res2[0].Value);
                }
                finally
                {
                    if (res2 != null) { FreeAttributes(res2); }
                }
            }

            // Type 0 is exported as RSA, built from the modulus and public exponent attributes.
            if (keyType == 0)
            {
                typeP = new int[] { AttrModulusId, AttrPublicExponentId };
                AttributeStruct[] res = null;

                try
                {
                    res = GetAttributeValues(key, typeP);
                    RSAParameters param = new RSAParameters();
                    param.Modulus = new byte[res[0].Length];
                    Marshal.Copy(res[0].Value, param.Modulus, 0, param.Modulus.Length);

                    param.Exponent = new byte[res[1].Length];
                    Marshal.Copy(res[1].Value, param.Exponent, 0, param.Exponent.Length);
                    // The attribute bytes pass through NormalizeRsaParameters before the PKCS#8
                    // PEM export.
                    CryptoHelper.NormalizeRsaParameters(ref param);

                    return KeyFormatter.ExportRsaPkcs8Pem(param);
                }
                finally
                {
                    if (res != null) { FreeAttributes(res); }
                }
            }
            else if (keyType == 3)
            {
                // Type 3 is exported as an elliptic curve key: the first attribute is parsed for
                // the curve and the second for the public point.
                typeP = new int[] { AttrCertValueId, AttrCertLabelId };
                AttributeStruct[] res = null;
                EcKeyData inf = new EcKeyData();
                try
                {
                    res = GetAttributeValues(key, typeP);
                    byte[] buff = new byte[res[0].Length];
                    Marshal.Copy(res[0].Value, buff, 0, buff.Length);

                    
                    BerCodec ber = new BerCodec(buff);
                    ber.ParseChildren();
                    // A SEQUENCE tag (0x30) means the curve is given as parameters, which are
                    // decoded and mapped to a curve id; anything else is read as a named curve
                    // OID.
                    if (ber.GetTag() == 0x30)
                    {
                        EcDomainParameters ai = KeyFormatter.DecodeEcdsaPublicBlob(ber.ReadValueBytes());
                        inf.CurveId = CurveHelper.GetCurveId(ai);
                    }else{
                        inf.SetCurveOid(ber.ReadOidString());   //a named curve id
                    }
                    
                    buff = new byte[res[1].Length];
                    Marshal.Copy(res[1].Value, buff, 0, buff.Length);

                    ber = new BerCodec(buff);
                    ber.ParseChildren();
                    // The second attribute is BER wrapped, so its inner value bytes are taken as
                    // the public key.
                    inf.SetPublicKey(ber.ReadValueBytes());
                    return KeyFormatter.ExportEcPem(inf, true);
                }
                finally
                {
                    if (res != null) { FreeAttributes(res); }
                }
            }
            // Any other key type gives an empty string, which leaves PKCS11_PUBLIC_KEY_PEM empty
            // for that entry.
            return "";
        }

        private Certificate2 CreateKeyCertificate(ulong key)
        {
            // Reads attribute 0, the object's class, from the new key.
            AttributeStruct[] res = GetAttributeValues(key, new int[] { 0 });
            int type;
            // The class value may come back as 4 or 8 bytes depending on the library's integer
            // size. Anything longer than 4 bytes is read as 64-bit and cast to int.
            if (res[0].Length > 4)
            {
                type = (int)Marshal.ReadInt64(res[0].Value);
            }
            else
            {
                type = Marshal.ReadInt32(res[0].Value);
            }
            FreeAttributes(res);

            Certificate2 rtn = new Certificate2();
            AttributeStruct[] res2 = null;
            // Class 4 returns an empty Certificate2 with no handles; the attributes read here are
            // freed straight away.
            if (type == 4)
            {
                try
                {
                    res2 = GetAttributeValues(key, new int[] { 256, AttrValueId });
                }
                finally
                {
                    if (res2 != null) { FreeAttributes(res2); }
                }

                return rtn;
            }
            else if (type == 3 || type == 2)
            {
                // Classes 2 and 3 are handled as RSA, with the modulus and exponent read from the
                // key itself.
                RSAParameters param = new RSAParameters();
                AttributeStruct[] tplt2 = null;
                try
                {
                    tplt2 = GetAttributeValues(key, new int[] { AttrModulusId, AttrPublicExponentId });

                    param.Modulus = new byte[tplt2[0].Length];
                    Marshal.Copy(tplt2[0].Value, param.Modulus, 0, param.Modulus.Length);

                    param.Exponent = new byte[tplt2[1].Length];
                    Marshal.Copy(tplt2[1].Value, param.Exponent, 0, param.Exponent.Length);

                    CryptoHelper.NormalizeRsaParameters(ref param);
                }
                finally
                {
                    if (tplt2 != null) { FreeAttributes(tplt2); }
                }

                Hashtable tbl = new Hashtable();

                SystemUtil.SetDictionaryValue(tbl, "PKCS11_PUBLIC_KEY_PEM",
                    KeyFormatter.ExportRsaPkcs8Pem(param));
                SystemUtil.SetDictionaryValue(tbl, "PKCS11_CERT_NAME", "");
                // The key id recorded is the current KeyId option, not a value read from the
                // object. It matches the id that the generate methods put in their templates.
                SystemUtil.SetDictionaryValue(tbl, "PKCS11_KEY_ID", currentKeyId);
                // The handle that was not passed in is looked up by KeyId, and is 0 if no such
                // object exists.
                SystemUtil.SetDictionaryValue(tbl, "PKCS11_PRIVATE_KEY_HANDLE", (type == 3) ? key : FindKeyHandle(currentKeyId, true));
                SystemUtil.SetDictionaryValue(tbl, "PKCS11_PUBLIC_KEY_HANDLE", (type == 2) ? key : FindKeyHandle(currentKeyId, false));
                return new Certificate2(22, BuildKeyParameters(tbl), pin, "*");
            }
            // Any other class gives null.
            return null;
        }

        private String GetPublicKeyPem(byte[] id)
        {
            // Without an id nothing can be matched, so an empty string is returned.
            if (id == null || id.Length == 0)
            {
                return "";
            }

            // A certificate stored with this id takes precedence over a bare public key.
            String val = GetCertificatePem(id);
            if (!CodecUtilities.IsNullOrEmpty(val))
            {
                return val;
            }

            return GetPublicKeyPemFromKey(id);
        }

        private void FindKeyHandles(byte[] keyId, ulong[] rtn)
        {
            // The array must have exactly two elements; otherwise it is left untouched.
            if (rtn == null || rtn.Length != 2)
            {
                return;
            }

            rtn[0] = FindKeyHandle(keyId, false);
            rtn[1] = FindKeyHandle(keyId, true);
        }

        private ulong GetPrivateKeyHandle(int index)
        {
            // Only the upper bound is checked here; the public callers reject negative indexes
            // first.
            if (index >= certificates.GetCount())
            {
                throw new MailException(202, "CurrentKey is out of the Certificate's boundary");
            }

            // The handle was stored when the entry was built. Zero means no private key was found
            // for it.
            ulong rtn = (ulong)SystemUtil.GetDictionaryValue(((Certificate2)certificates.GetItem(index)).GetAttributes(), "PKCS11_PRIVATE_KEY_HANDLE");
            if (rtn == 0)
            {
                throw new MailException(202, "No private key is available for the current key");
            }

            return rtn;
        }

        private ulong GetPublicKeyHandle(int index)
        {
            if (index >= certificates.GetCount())
            {
                throw new MailException(202, "CurrentKey is out of the Certificate's boundary");
            }

            ulong rtn = (ulong)SystemUtil.GetDictionaryValue(((Certificate2)certificates.GetItem(index)).GetAttributes(), "PKCS11_PUBLIC_KEY_HANDLE");
            if (rtn == 0)
            {
                throw new MailException(202, "No public key is available for the current key");
            }

            return rtn;
        }

        private ulong GetKeyHandle(int index)
        {
            // Both bounds are checked here, because WrapKey passes its wrappedKeyIndex argument
            // without any other check.
            if (index < 0 || index >= certificates.GetCount())
            {
                throw new MailException(202, "CurrentKey is out of the Certificate's boundary");
            }

            Certificate2 key = (Certificate2)certificates.GetItem(index);
            ulong rtn = (ulong)SystemUtil.GetDictionaryValue(key.GetAttributes(), "PKCS11_PRIVATE_KEY_HANDLE");
            // The private handle is preferred. The public handle is returned when the private one
            // is zero, and may itself be zero.
            if (rtn > 0)
            {
                return rtn;
            }

            return (ulong)SystemUtil.GetDictionaryValue(key.GetAttributes(), "PKCS11_PUBLIC_KEY_HANDLE");
        }

        #endregion Private Instance Methods

        #region Private Fields
        /// <summary>
        /// Native modules for windows.
        /// </summary>
#pragma warning disable
        [DllImport("kernel32", EntryPoint = "LoadLibrary", SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
        internal static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", SetLastError = true)]
        internal static extern IntPtr GetProcAddress(IntPtr hModule, string procName);
#pragma warning restore

        /// <summary>
        /// Empty until SetLibraryPath is called; EnsureLibraryPath treats empty as not loaded.
        /// </summary>
        private string libraryPath = "";
        /// <summary>
        /// Set by Login and cleared by ResetState. BuildKeyParameters packs store strings with it.
        /// </summary>
        private string pin = "";

        /// <summary>
        /// -1 marks that no slot is selected.
        /// </summary>
        private static readonly IntPtr InvalidSlot = new IntPtr(-1);
        private IntPtr libraryHandle = IntPtr.Zero;
        /// <summary>
        /// Zero when no session is open. C_OpenSession in Login sets it.
        /// </summary>
        private IntPtr sessionHandle = IntPtr.Zero;
        private IntPtr slotId = InvalidSlot;
        /// <summary>
        /// User type passed to C_Login; 1 equals UserTypeUser.
        /// </summary>
        private IntPtr userType = new IntPtr(1);

        private int mechanismType = 1;
        private byte[] currentKeyId = EmptyBytes.NoBytes;
        /// <summary>
        /// -1 means no key length has been set.
        /// </summary>
        private int keyLength = -1;
        private byte[] algorithmParameter = EmptyBytes.NoBytes;
        private byte[] inputData = EmptyBytes.NoBytes;
        private byte[] outputData = EmptyBytes.NoBytes;

        /// <summary>
        /// -1 means no key is selected; LoadCertificateFromStore sets it to 0 on success.
        /// </summary>
        private int selectedKeyIndex = -1;

        /// <summary>
        /// Each entry carries PKCS11_* attributes, including the public and private handle numbers
        /// that the operations read.
        /// </summary>
        private Support.ObjectList certificates = new Support.ObjectList();
        /// <summary>
        /// Slot ids boxed as int, filled by LoadSlots and read by ScanTokens.
        /// </summary>
        private Support.ObjectList slotIds = new Support.ObjectList();

        /// <summary>
        /// Bound by InitializeLibrary and nulled by Reset. Calling an operation before loading
        /// fails in EnsureLibraryPath before any of these is used.
        /// </summary>
        private InitializeFunction initializeFunc;
        private FinalizeFunction finalizeFunc;
        private GetSlotListFunction getSlotListFunc;
        private GetSlotInfoFunction getSlotInfoFunc;
        private OpenSessionFunction openSessionFunc;
        private CloseSessionFunction closeSessionFunc;
        private LoginFunction loginFunc;
        private LogoutFunction logoutFunc;
        private FindObjectsInitFunction findObjectsInitFunc;
        private FindObjectsFunction findObjectsFunc;
        private FindObjectsFinalFunction findObjectsFinalFunc;
        private GetAttributeValueFunction getAttributeValueFunc;
        private GetTokenInfoFunction getTokenInfoFunc;
        private SignInitFunction signInitFunc;
        private SignFunction signFunc;
        private VerifyInitFunction verifyInitFunc;
        private VerifyFunction verifyFunc;
        private EncryptInitFunction encryptInitFunc;
        private EncryptFunction encryptFunc;
        private DecryptInitFunction decryptInitFunc;
        private DecryptFunction decryptFunc;
        private SignEncryptUpdateFunction signEncryptUpdateFunc;
        private DecryptVerifyUpdateFunction decryptVerifyUpdateFunc;
        private GenerateKeyFunction generateKeyFunc;
        private GenerateKeyPairFunction generateKeyPairFunc;
        private WrapKeyFunction wrapKeyFunc;
        private UnwrapKeyFunction unwrapKeyFunc;
        private DestroyObjectFunction destroyObjectFunc;
        private WaitForSlotEventFunction waitForSlotEventFunc;

        private bool loggedIn = false;
        /// <summary>
        /// Non-null while the monitor thread runs.
        /// </summary>
        private Thread monitorThread;
        /// <summary>
        /// Written by SetEventMonitoring and read by MonitorSlots on every loop pass.
        /// </summary>
        private bool stopMonitoring = false;
        private IRecordEvents recordEvents;
        #endregion Private Fields

        #region Helper Delegates
        /// <summary>
        /// Callback type for C_OpenSession notifications; Login passes null for it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int NotifyFunction(UInt32 hSession, UInt32 evt, IntPtr pApplication);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int InitializeFunction(IntPtr initArgs);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FinalizeFunction(IntPtr reserved);

        /// <summary>
        /// A null array asks only for the count. Passing true limits the list to slots that hold a
        /// token.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetSlotListFunction(bool tokenPresent, uint[] slotList, ref IntPtr count);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetSlotInfoFunction(IntPtr slotId, IntPtr slotInfo);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetTokenInfoFunction(IntPtr slotId, IntPtr info);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int OpenSessionFunction(IntPtr slotId, IntPtr flags, IntPtr pApplication, NotifyFunction notify, ref IntPtr hSession);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int CloseSessionFunction(IntPtr hSession);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int LoginFunction(IntPtr hSession, IntPtr userType, String pin, IntPtr pinLen);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int LogoutFunction(IntPtr hSession);

        //FindObject
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FindObjectsInitFunction(IntPtr hSession, IntPtr template, IntPtr count);
        /// <summary>
        /// hObjects receives up to maxObjectCount handles, and objectCount receives the number
        /// written.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FindObjectsFunction(IntPtr hSession, IntPtr[] hObjects, IntPtr maxObjectCount, ref IntPtr objectCount);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FindObjectsFinalFunction(IntPtr hSession);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetAttributeValueFunction(IntPtr hSession, IntPtr hObject, IntPtr template, IntPtr count);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SignInitFunction(IntPtr hSession, IntPtr mechanism, IntPtr key);
        /// <summary>
        /// A null signature pointer asks only for the length, returned through signatureLen.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SignFunction(IntPtr hSession, byte[] data, IntPtr dataLen, IntPtr signature, ref IntPtr signatureLen);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int VerifyInitFunction(IntPtr hSession, IntPtr mechanism, IntPtr key);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int VerifyFunction(IntPtr hSession, byte[] data, IntPtr dataLen, byte[] signature, IntPtr signatureLen);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int EncryptInitFunction(IntPtr hSession, IntPtr mechanism, IntPtr key);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int EncryptFunction(IntPtr hSession, byte[] data, IntPtr dataLen, IntPtr encryptedData, ref IntPtr encryptedDataLen);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DecryptInitFunction(IntPtr hSession, IntPtr mechanism, IntPtr key);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DecryptFunction(IntPtr hSession, byte[] encryptedData, IntPtr encryptedDataLen, IntPtr data, ref IntPtr dataLen);
        //sign encrypt
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SignEncryptUpdateFunction(IntPtr hSession, byte[] part, IntPtr partLen, IntPtr encryptedPart, ref IntPtr encryptedPartLen); //no need the key as it's derived from initialized objects

        //dec verify
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DecryptVerifyUpdateFunction(IntPtr hSession, byte[] encryptedPart, IntPtr encryptedPartLen, IntPtr part, ref IntPtr partLen); //no need the key

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GenerateKeyFunction(IntPtr hSession, IntPtr mechanism, IntPtr template, IntPtr count, ref IntPtr hKey);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GenerateKeyPairFunction(IntPtr hSession, IntPtr mechanism, IntPtr pubKeyTemp, IntPtr pubKeyAttrCount, IntPtr privKeyTemp, IntPtr privKeyAttrCount, ref IntPtr pubKeyHandle, ref IntPtr privKeyHandle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int WrapKeyFunction(IntPtr hSession, IntPtr mechanism, IntPtr hWrappingKey, IntPtr hkey, IntPtr wrappedKey, ref IntPtr wrappedKeyLen);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int UnwrapKeyFunction(IntPtr hSession, IntPtr mechanism, IntPtr hwrappingKey, IntPtr wrappedKey, IntPtr wrappedKeyLen, IntPtr template, IntPtr count, ref IntPtr hKey);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DestroyObjectFunction(IntPtr hSession, IntPtr hObject);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int WaitForSlotEventFunction(IntPtr flags, ref UInt32 slotId, IntPtr pReserved);

        #endregion  //Helper Delegates

        #region Native Structures

        /// <summary>
        /// Packed with no padding: a 64-byte description, a 32-byte manufacturer id, a 4-byte flags
        /// field and two 2-byte versions, read with PtrToStructure from the buffer the library
        /// filled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SlotInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Description;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] ManufacturerId;
            public int Flags;
            public VersionInfo HardwareVersion;
            public VersionInfo FirmwareVersion;
        }

        /// <summary>
        /// Fixed-length text fields come first (32, 32, 16 and 16 bytes), then pointer-sized
        /// counters, then two versions and a 16-byte time field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokenInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] Label;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] TokenManufacturerId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] Model;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] SerialNumber;
            public IntPtr Flags;
            public IntPtr MaxSessionCount;
            public IntPtr SessionCount;
            public IntPtr MaxRwSessionCount;
            public IntPtr RwSessionCount;
            public IntPtr MaxPinLength;
            public IntPtr MinPinLength;
            public IntPtr TotalPublicMemory;
            public IntPtr FreePublicMemory;
            public IntPtr TotalPrivateMemory;
            public IntPtr FreePrivateMemory;
            public VersionInfo TokenHardwareVersion;
            public VersionInfo TokenFirmwareVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] UtcTime;
        }

        /// <summary>
        /// Each version part is a single byte marshaled as a one-element array, which is why
        /// callers read Major[0] and Minor[0].
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct VersionInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] Major;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] Minor;
        }

        /// <summary>
        /// One template entry: the attribute type, a pointer to the value bytes and the value
        /// length, laid out with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct AttributeStruct
        {
            public int Type;
            public IntPtr Value;
            /// <summary>
            /// Written by the library on length queries and read back by UnmarshalTemplate.
            /// </summary>
            public int Length;
        }

        /// <summary>
        /// Layout follows CK_MECHANISM, with mechanism, parameter pointer and parameter length. As in
        /// AttributeStruct, the two CK_ULONG fields are 4 bytes, so the pointer sits at offset 4.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct MechanismStruct
        {
            public int Mechanism;
            public IntPtr Parameter;
            public int ParameterLength;
        }

        #endregion Native Structures
    }
}
