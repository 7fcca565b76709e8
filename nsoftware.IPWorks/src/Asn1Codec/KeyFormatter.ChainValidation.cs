/*
 * Works out which certificate or key format some input holds and loads it into a store, and checks
 * certificate chains. ParseInputData tries PEM first, then base64 or DER containers, then text
 * formats. It stops at the first parser that succeeds and records a format code, which
 * GetFormatName turns into a name. VerifyCertificateChainDetailed runs validity, trust,
 * revocation, server-name and signature-algorithm checks in that order; revocation uses
 * CheckRevocation, DownloadUrlBytes and SplitPemCertificates. OrderChain and FindNextInChain
 * reorder certificates by matching issuer and subject names, and SortCertificates applies that
 * order to certificate entries.
 */
using System;
using System.IO;
using System.Collections;
using System.Net;

namespace Asn1Codec
{
  internal partial class KeyFormatter
  {
    /// <summary>
	/// Imports certificates and private keys from a byte array.
	/// </summary>
	public static void ParseInputData(Pkcs12Store2 store, byte[] data, string password, TextBuilder2 log, bool[] fromFile, int[] format)
    {
      // The store is cleared first, so after any return it holds only what this call added.
      // fromFile and format are single-element out slots, reset here so a failed parse leaves
      // false and 0 in them.
      store.Reset();
      bool isEncoded = true;
      if (fromFile != null)
        fromFile[0] = false;
      if (format != null)
        format[0] = 0;
      // Short input is first tried as a file path: the bytes are decoded as UTF-8 with trailing
      // nulls trimmed, and if a file of that name exists its contents replace data. isEncoded then
      // becomes false, which picks the first of each pair of format codes below, for example 6
      // instead of 7 for PEM.
      if (data.Length < 1024)
      {
        string path = CodecUtilities.DecodeUtf8TrimNull(data);
        if (new Support.FilePath(path).FileExists())
        {
          if (log != null)
            log.Append("Input data is in file format.\r\n");
          data = ReadFileBytes(path);
          if (fromFile != null)
            fromFile[0] = true;
          isEncoded = false;
        }
      }
      // This text form feeds the PEM, base64, XML, PPK, JWK and OpenSSH-line parsers, while data
      // stays in use for the binary parsers.
      string text = CodecUtilities.DecodeLatin1Bytes(data);
      Support.ObjectList xmlCerts = new Support.ObjectList();
      Support.ObjectList xmlKeys = new Support.ObjectList();
      Support.ObjectList tags = new Support.ObjectList();
      Support.ObjectList headers = new Support.ObjectList();
      Support.ObjectList bodies = new Support.ObjectList();
      // PEM wins over every other format: once ParsePemBlocks succeeds, the method returns after
      // this branch whether or not any tag was recognised. tags, headers and bodies are read in
      // parallel by index, one entry per block.
      if (ParsePemBlocks(text, tags, headers, bodies))
      {
        if (log != null)
          log.Append("Parsed PEM input data successfully.\r\n");
        // These hold the last certificate and the last private key seen in the loop, used
        // afterwards to pair them.
        BcfksEntry certificate = null;
        KeyContainer privateKey = null;
        for (int i = 0; i < tags.GetCount(); i++)
        {
          // A fresh KeyContainer is made for each block, even when the block turns out to be a
          // certificate or is ignored.
          KeyContainer key = new KeyContainer();
          string tag = (string) tags.GetItem(i);
          Hashtable header = (Hashtable) headers.GetItem(i);
          byte[] body = (byte[]) bodies.GetItem(i);
          if (log != null)
            log.Append("current tag: " + tag + "\r\n");
          // Container blocks (PKCS7 here, SECURITY KEY below) store the whole input as
          // EncodedBytes, while single certificates and keys get a newly encoded form.
          if (tag.Equals("PKCS7"))
          {
            Pkcs7Bag pkcs7 = new Pkcs7Bag();
            pkcs7.Load(body);
            if (format != null)
              format[0] = isEncoded ? KeyBitsOffset : P7bBinaryFormat;
            StoreBag bag = new StoreBag();
            bag.Pkcs7Value = pkcs7;
            bag.EncodedBytes = data;
            store.AddBag(bag);
          }
          else
          if (tag.Equals("CERTIFICATE"))
          {
            BcfksEntry cert = new BcfksEntry(body);
            if (format != null)
              format[0] = isEncoded ? 7 : 6;
            StoreBag bag = new StoreBag();
            bag.CertificateEntry = cert;
            // The DER body is wrapped again under the CERTIFICATE label, so the bag stores a
            // one-certificate PEM whatever else the input held.
            bag.EncodedBytes = CodecUtilities.EncodePemLabeled(body, "CERTIFICATE");
            store.AddBag(bag);
            certificate = cert;
          }
          else
          if (tag.Equals("SSH2 ENCRYPTED PRIVATE KEY"))
          {
            ImportSsh2EncryptedPrivate(key, body, password);
            if (format != null)
              format[0] = isEncoded ? 7 : 6;
            StoreBag bag = new StoreBag();
            bag.KeyEntry = key;
            // Every key branch stores the text from ExportPkcs8Pem, so EncodedBytes has the same
            // shape whatever the key's source format was.
            bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
            store.AddBag(bag);
          }
          else
          if (tag.Equals("SSH2 PUBLIC KEY"))
          {
            ImportSshPublicKeyBlob(key, body);
            if (format != null)
              format[0] = isEncoded ? 7 : 6;
            StoreBag bag = new StoreBag();
            bag.KeyEntry = key;
            bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
            store.AddBag(bag);
          }
          else
          if (tag.Equals("OPENSSH PRIVATE KEY"))
          {
            ImportOpenSshPrivateKey(key, body, password);
            if (format != null)
              format[0] = isEncoded ? 7 : 6;
            StoreBag bag = new StoreBag();
            bag.KeyEntry = key;
            bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
            store.AddBag(bag);
          }
          else
          if (tag.Equals("ENCRYPTED PRIVATE KEY") || tag.Equals("PRIVATE KEY"))
          {
            // The boolean passed tells DecodePkcs8Private whether the body is the encrypted form,
            // chosen from the label alone.
            DecodePkcs8Private(key, body, false, tag.Equals("ENCRYPTED PRIVATE KEY"), password);
            if (format != null)
              format[0] = isEncoded ? 7 : 6;
            StoreBag bag = new StoreBag();
            bag.KeyEntry = key;
            bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
            store.AddBag(bag);
            privateKey = key;
          }
          else
          if (tag.Equals("PUBLIC KEY"))
          {
            // ParsePublicKeyPem takes a string, so the DER body is wrapped in its PEM label and
            // turned back into text first.
            ParsePublicKeyPem(key, CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(body, "PUBLIC KEY")));
            if (format != null)
              format[0] = isEncoded ? 7 : 6;
            StoreBag bag = new StoreBag();
            bag.KeyEntry = key;
            bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
            store.AddBag(bag);
          }
          else
          {
            // A DEK-Info header, when present, gives the cipher name in its first comma-separated
            // field, and its second field is passed through TransformBytes to become the IV.
            // Without the header both stay null and are passed to DecryptPem as null.
            string cipherName = null;
            byte[] iv = null;
            if (header != null && SystemUtil.GetDictionaryValue(header, "DEK-Info") != null)
            {
              string[] dekInfo = CodecUtilities.SplitByCharsTrimmed((string) SystemUtil.GetDictionaryValue(header, "DEK-Info"), ",", true);
              cipherName = dekInfo[0];
              iv = CodecUtilities.TransformBytes(8, CodecUtilities.EncodeUtf8Bytes(dekInfo[1]));
            }
            if (tag.Equals("RSA PRIVATE KEY"))
            {
              body = DecryptPem(body, password, cipherName, iv, false);
              // The second argument selects the key type to decode from the DER: 1 in this RSA
              // branch, 2 and 3 in the DSA and EC branches.
              LoadKeyFromDer(key, 1, body);
              if (format != null)
                format[0] = isEncoded ? 7 : 6;
              StoreBag bag = new StoreBag();
              bag.KeyEntry = key;
              bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
              store.AddBag(bag);
              privateKey = key;
            }
            else
            if (tag.Equals("DSA PRIVATE KEY"))
            {
              body = DecryptPem(body, password, cipherName, iv, false);
              LoadKeyFromDer(key, 2, body);
              if (format != null)
                format[0] = isEncoded ? 7 : 6;
              StoreBag bag = new StoreBag();
              bag.KeyEntry = key;
              bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
              store.AddBag(bag);
              privateKey = key;
            }
            else
            if (tag.Equals("EC PRIVATE KEY"))
            {
              body = DecryptPem(body, password, cipherName, iv, false);
              LoadKeyFromDer(key, 3, body);
              if (format != null)
                format[0] = isEncoded ? 7 : 6;
              StoreBag bag = new StoreBag();
              bag.KeyEntry = key;
              bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
              store.AddBag(bag);
              privateKey = key;
            }
            else
            if (tag.Equals("RSA PUBLIC KEY"))
            {
              ParsePublicKeyPem(key, CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(body, "RSA PUBLIC KEY")));
              if (format != null)
                format[0] = isEncoded ? 7 : 6;
              StoreBag bag = new StoreBag();
              bag.KeyEntry = key;
              bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
              store.AddBag(bag);
            }
            else
            if (tag.Equals("DSA PUBLIC KEY"))
            {
              ParsePublicKeyPem(key, CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(body, "DSA PUBLIC KEY")));
              if (format != null)
                format[0] = isEncoded ? 7 : 6;
              StoreBag bag = new StoreBag();
              bag.KeyEntry = key;
              bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
              store.AddBag(bag);
            }
            else
            if (tag.Equals("EC PUBLIC KEY"))
            {
              ParsePublicKeyPem(key, CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(body, "EC PUBLIC KEY")));
              if (format != null)
                format[0] = isEncoded ? 7 : 6;
              StoreBag bag = new StoreBag();
              bag.KeyEntry = key;
              bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
              store.AddBag(bag);
            }
            else
            if (tag.Equals("SECURITY KEY"))
            {
              SecretKeyBag secretKey = new SecretKeyBag();
              // The whole input text is unpacked, not just this block's body, and the format is
              // set to SecurityKeyFormat whatever isEncoded is.
              secretKey.Unpack(text, password);
              if (format != null)
                format[0] = SecurityKeyFormat;
              StoreBag bag = new StoreBag();
              bag.SecretKeyValue = secretKey;
              bag.EncodedBytes = data;
              store.AddBag(bag);
            }
            else if (log != null)
              log.Append("Unknown PEM tag (" + tag + ") was ignored.\r\n");
          }
        }
        // Pairing happens only when the input had exactly two blocks, one a certificate and one a
        // private key. Such a pair is exported into a PKCS#12 blob with the password and imported
        // through ImportKeyBlob, after both single bags were already added. Three blocks, or a
        // public key in place of the private one, skip this step.
        if (tags.GetCount() == 2 && certificate != null && privateKey != null)
        {
          byte[] pfx = ExportPkcs12(certificate.content.certificate, password, privateKey, null);
          ImportKeyBlob(store, pfx, password);
          if (format != null)
            format[0] = isEncoded ? 7 : 6;
        }
        return;
      }
      // Base64 text is decoded before the DER checks. isEncoded is not changed here, so it still
      // reflects only whether a file was read.
      if (IsBase64Text(text))
      {
        data = CodecUtilities.Base64ToBytes(text);
      }
      // Only input that passes a strict BER check is tried against the four binary containers, in
      // the fixed order PFX, X509 certificate, P7B, BCFKS. Each attempt returns on success; a
      // failure only logs and falls through to the next.
      if (BerCodec.IsValidEncodingStrict(data, true))
      {
        try
        {
          CertificateBag pfx = new CertificateBag();
          pfx.Load(data, password);
          if (format != null)
            format[0] = isEncoded ? 3 : 2;
          StoreBag bag = new StoreBag();
          bag.CertificateBagValue = pfx;
          bag.EncodedBytes = data;
          store.AddBag(bag);
          if (log != null)
            log.Append("Successfully parsed ASN.1 input data as PFX certificate.\r\n");
          return;
        }
        catch (Exception ex)
        {
          if (log != null)
            log.Append("Parsing ASN.1 input data as PFX certificate failed: " + MailException.GetMessageText(ex) + "\r\n");
          // A MailException with code 500 from the PFX loader ends parsing. The format is recorded
          // as PFX (2 or 3), but no bag is added, so the store stays empty and no later parser is
          // tried.
          if (ex is MailException && ((MailException) ex).ErrorCode() == 500)
          {
            if (format != null)
              format[0] = isEncoded ? 3 : 2;
            return;
          }
        }
        try
        {
          BcfksEntry cert = new BcfksEntry(data);
          if (format != null)
            format[0] = isEncoded ? 7 : 6;
          StoreBag bag = new StoreBag();
          bag.CertificateEntry = cert;
          bag.EncodedBytes = CodecUtilities.EncodePemLabeled(data, "CERTIFICATE");
          store.AddBag(bag);
          if (log != null)
            log.Append("Successfully parsed ASN.1 input data as X509 certificate.\r\n");
          return;
        }
        catch (Exception ex)
        {
          if (log != null)
            log.Append("Parsing ASN.1 input data as X509 certificate failed: " + MailException.GetMessageText(ex) + "\r\n");
        }
        try
        {
          Pkcs7Bag pkcs7 = new Pkcs7Bag();
          pkcs7.Load(data);
          if (format != null)
            format[0] = isEncoded ? KeyBitsOffset : P7bBinaryFormat;
          StoreBag bag = new StoreBag();
          bag.Pkcs7Value = pkcs7;
          bag.EncodedBytes = data;
          store.AddBag(bag);
          if (log != null)
            log.Append("Successfully parsed ASN.1 input data as P7B certificate.\r\n");
          return;
        }
        catch (Exception ex)
        {
          if (log != null)
            log.Append("Parsing ASN.1 input data as P7B certificate failed: " + MailException.GetMessageText(ex) + "\r\n");
        }
        try
        {
          BcfksStore bcfks = new BcfksStore();
          bcfks.Load(data, password);
          if (format != null)
            format[0] = isEncoded ? BcfksBase64Format : Sha1Length;
          StoreBag bag = new StoreBag();
          bag.BcfksValue = bcfks;
          bag.EncodedBytes = data;
          store.AddBag(bag);
          if (log != null)
            log.Append("Successfully parsed ASN.1 input data as PFX certificate.\r\n");
          return;
        }
        catch (Exception ex)
        {
          if (log != null)
            log.Append("Parsing ASN.1 input data as BCFKS certificate failed: " + MailException.GetMessageText(ex) + "\r\n");
        }
      }
      // Text formats follow; they are reached when the input is not PEM, fails the strict BER
      // check, or no binary parser accepted it. Any text on which ImportXmlKeyValue does not throw
      // ends the search here, even if it produced no certificates or keys.
      try
      {
        ImportXmlKeyValue(text, xmlCerts, xmlKeys);
        if (format != null)
          format[0] = isEncoded ? TagSet : BlockSize;
        // Certificates are added before keys, each in the order ImportXmlKeyValue listed them.
        for (int i = 0; i < xmlCerts.GetCount(); i++)
        {
          StoreBag bag = new StoreBag();
          bag.CertificateEntry = (BcfksEntry) xmlCerts.GetItem(i);
          bag.EncodedBytes = CodecUtilities.EncodePemLabeled(bag.CertificateEntry.GetEncoded(), "CERTIFICATE");
          store.AddBag(bag);
        }
        for (int j = 0; j < xmlKeys.GetCount(); j++)
        {
          StoreBag bag = new StoreBag();
          bag.KeyEntry = (KeyContainer) xmlKeys.GetItem(j);
          bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(bag.KeyEntry));
          store.AddBag(bag);
        }
        if (log != null)
          log.Append("Successfully parsed ASCII input data as XML.\r\n");
        return;
      }
      catch (Exception ex)
      {
        if (log != null)
          log.Append("Parsing input data as XML failed: " + MailException.GetMessageText(ex) + "\r\n");
      }
      try
      {
        KeyContainer key = new KeyContainer();
        ImportPuttyKey(key, text, password);
        if (format != null)
          format[0] = isEncoded ? LowNibbleMask : PpkBinaryFormat;
        StoreBag bag = new StoreBag();
        bag.KeyEntry = key;
        bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
        store.AddBag(bag);
        if (log != null)
          log.Append("Successfully parsed ASCII input data as PPK.\r\n");
        return;
      }
      catch (Exception ex)
      {
        if (log != null)
          log.Append("Parsing input data as PPK failed: " + MailException.GetMessageText(ex) + "\r\n");
        // A PPK failure whose message equals DecodeErrorMessage stops the search with the PPK
        // format recorded and nothing added, like the PFX code 500 case.
        if (MailException.GetMessageText(ex).Equals(DecodeErrorMessage))
        {
          if (format != null)
            format[0] = isEncoded ? LowNibbleMask : PpkBinaryFormat;
          return;
        }
      }
      try
      {
        KeyContainer key = new KeyContainer();
        ImportJwk(key, text);
        if (format != null)
          format[0] = isEncoded ? JwkBase64Format : JwkBinaryFormat;
        StoreBag bag = new StoreBag();
        bag.KeyEntry = key;
        bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
        store.AddBag(bag);
        if (log != null)
          log.Append("Successfully parsed ASCII input data as JWK.\r\n");
        return;
      }
      catch (Exception ex)
      {
        if (log != null)
          log.Append("Parsing input data as JWK failed: " + MailException.GetMessageText(ex) + "\r\n");
      }
      // The one-line OpenSSH public key form is tried on text, then the raw SSH blob on data,
      // which holds the base64-decoded bytes when the input was base64. Both report the same
      // format codes.
      try
      {
        KeyContainer key = new KeyContainer();
        ImportSshPublicKeyLine(key, text);
        if (format != null)
          format[0] = isEncoded ? 10 : SshPublicKeyFormat;
        StoreBag bag = new StoreBag();
        bag.KeyEntry = key;
        bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
        store.AddBag(bag);
        if (log != null)
          log.Append("Successfully parsed ASCII input data as OpenSSH public key.\r\n");
        return;
      }
      catch (Exception ex)
      {
        if (log != null)
          log.Append("Parsing input data as OpenSSH public key failed: " + MailException.GetMessageText(ex) + "\r\n");
      }
      try
      {
        KeyContainer key = new KeyContainer();
        ImportSshPublicKeyBlob(key, data);
        if (format != null)
          format[0] = isEncoded ? 10 : SshPublicKeyFormat;
        StoreBag bag = new StoreBag();
        bag.KeyEntry = key;
        bag.EncodedBytes = CodecUtilities.EncodeLatin1Bytes(ExportPkcs8Pem(key));
        store.AddBag(bag);
        if (log != null)
          log.Append("Successfully parsed ASCII input data as SSH public key without header.\r\n");
        return;
      }
      catch (Exception ex)
      {
        if (log != null)
          log.Append("Parsing input data as SSH public key without header failed: " + MailException.GetMessageText(ex) + "\r\n");
      }
      // Reached when every attempt failed. fromFile can still be true here if the input was read
      // from a file.
      if (log != null)
        log.Append("All attempts to parse the input data failed.\n");
    }

    /// <summary>
	/// Checks if a given string contains base64 content
	/// </summary>
	/// <param name="text">The string to be checked</param>
	public static bool IsBase64Text(string text)
    {
      // Accepts only text that, between leading and trailing whitespace, holds base64 alphabet
      // characters split into lines by whitespace runs containing a newline, with at most two '='
      // at the very end. The count of non-whitespace characters must also be a positive multiple
      // of 4.
      int pos = 0;
      int length = text.Length;
      char c = ' ';
      pos = SkipWhitespace(text, pos);
      if (pos >= length)
        return false;
      int count = 0;
      bool sawNewline = false;
      while (true)
      {
        while (pos < length)
        {
          c = text[pos];
          if (c != '/' && c != '+' && (c < '0' || c > '9') && (c < 'a' || c > 'z') && (c < 'A' || c > 'Z'))
            break;
          pos++;
          count++;
        }
        // The scan stopped on a character outside the alphabet, so only whitespace or padding may
        // come next.
        if (pos < length)
        {
          // A whitespace run inside the data is allowed only if it contains CR or LF. "QUJD\nREVG"
          // keeps scanning and passes with count 8, while "QUJD REVG" returns false. A run that
          // reaches the end of the text falls through to the final check.
          if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
          {
            sawNewline = false;
            for (; pos < length && (c == ' ' || c == '\t' || c == '\r' || c == '\n'); pos++, c = pos < length ? text[pos] : c)
              sawNewline = sawNewline || (c == '\r' || c == '\n');
            if (pos < length)
            {
              if (sawNewline)
                continue;
              return false;
            }
          }
          else
          if (c == '=')
          {
            // Up to two '=' are counted and then the outer loop ends, so anything but whitespace
            // after the padding fails the final check. "QUI=" gives count 4 and true; "QU=I"
            // leaves the 'I' unread and returns false.
            pos++;
            count++;
            if (pos < length && text[pos] == '=')
            {
              pos++;
              count++;
            }
          }
          else
            return false;
        }
        break;
      }
      pos = SkipWhitespace(text, pos);
      // "QUJ" has count 3 and is rejected. Empty or whitespace-only text has already returned
      // false above.
      return pos >= length && count > 0 && count % 4 == 0;
    }

    /// <summary>
    /// Maps the format codes written by ParseInputData to names, with most names shared by a pair
    /// of codes. In ParseInputData the PFX and PEM branches use 2 or 6 for file input and 3 or 7
    /// otherwise. Any code not listed, including negative ones, gives "Unknown".
    /// </summary>
    public static string GetFormatName(int format)
    {
      switch (format)
      {
        case 0:
          return "User";
        case 1:
          return "Machine";
        case 2:
        case 3:
          return "PFX";
        case 4:
        case 5:
          return "JKS";
        case 6:
        case 7:
          return "PEM";
        case 8:
        case 9:
          return "Public Key";
        case 11:
        case 12:
          return "P7B";
        case 10:
        case 13:
          return "SSH Public Key";
        case 14:
        case 15:
          return "PPK";
        case 16:
        case 17:
          return "XML";
        case 18:
        case 19:
          return "JWK";
        case 20:
        case 21:
          return "BCFKS";
        case 99:
          return "Auto";
        default:
          return "Unknown";
      }
    }

    /// <summary>
    /// Splits text into pieces at each BEGIN CERTIFICATE marker. Each piece runs up to the next
    /// marker, and the last piece runs to the end of the text.
    /// </summary>
    public static string[] SplitPemCertificates(string text)
    {
      PropertyNameList list = new PropertyNameList();

      int start = 0;

      int index = 0;

      while (true)
      {
        index = text.IndexOf("-----BEGIN CERTIFICATE-----", index, StringComparison.Ordinal);
        // A marker at the current start (position 0 on the first pass) is not a split point; only
        // a later marker closes the current piece. The search then resumes one character past the
        // hit, so the same marker is not found again.
        if (index > start)
        {
          list.Add(CodecUtilities.SubstringRange(text, start, index));
          start = index;
        }
        else
        if (index < 0)
        {
          if (start < 0)
            break;
          list.Add(CodecUtilities.SubstringFrom(text, start));
          break;
        }
        index++;
      }
      return list.ToArray();
    }

    /// <summary>
    /// Fetches a URL's body with a GET that follows redirects, reading it into memory in 4096-byte
    /// chunks. A non-200 status, or any other failure, surfaces as a MailException with code 280.
    /// MailExceptions are rethrown as they are, so the status message is not wrapped a second time.
    /// </summary>
    private static byte[] DownloadUrlBytes(string url)
    {
      HttpWebResponse response = null;
      MemoryStream result = new MemoryStream();
      try
      {
        HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
        request.Method = "GET";
        request.AllowAutoRedirect = true;
        response = (HttpWebResponse) request.GetResponse();
        if (response.StatusCode != HttpStatusCode.OK)
          throw new MailException(280, "Unable to download CRL (HTTP status " + (int) response.StatusCode + ").");
        Stream stream = response.GetResponseStream();
        byte[] buffer = new byte[4096];
        int read = stream.Read(buffer, 0, buffer.Length);
        while (read > 0)
        {
          result.Write(buffer, 0, read);
          read = stream.Read(buffer, 0, buffer.Length);
        }
      }
      catch (MailException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new MailException(280, "Unable to download CRL: " + MailException.GetMessageText(ex));
      }
      finally
      {
        // The response is closed on success and on every exception path.
        if (response != null)
          response.Close();
      }
      return result.ToArray();
    }

    /// <summary>
    /// Runs VerifyCertificateChainDetailed with revocation checking turned off.
    /// </summary>
    public static uint VerifyCertificateChain(Certificate2 certificate, Support.ObjectList chain, string trustedCerts, string validationOptions, int flags, string serverName, string allowedAlgorithms, string[] errorMessage, string[] statusMessage)
    {
      return VerifyCertificateChainDetailed(certificate, chain, trustedCerts, validationOptions, flags, serverName, allowedAlgorithms, errorMessage, statusMessage, false);
    }

    /// <summary>
    /// Returns a status code and puts a text in statusMessage[0], which is written at once and so
    /// must be a non-empty array. errorMessage[0] is written only when an exception escapes
    /// validation. The validity, trust and revocation steps overwrite result in turn, and the
    /// server-name check runs only while result is still NoErrorCode. The algorithm check can
    /// return 280 whatever came before.
    /// </summary>
    public static uint VerifyCertificateChainDetailed(Certificate2 certificate, Support.ObjectList chain, string trustedCerts, string validationOptions, int flags, string serverName, string allowedAlgorithms, string[] errorMessage, string[] statusMessage, bool checkRevocation)
    {
      uint result = TlsConstants.NoErrorCode;
      statusMessage[0] = "OK";
      // Bit 1 of flags skips the validity-period check; the same flags are also passed on to
      // ValidateWithOptions.
      if ((flags & 1) == 0 && certificate.CompareValidityPeriod() != 0)
      {
        statusMessage[0] = "A required certificate is not within its validity period.";
        result = TlsConstants.ErrorCodeFirst;
      }
      // The string items of chain are joined with CRLF. When the chain has more than one entry,
      // validation runs on a Certificate2 built from this joined text rather than on certificate
      // itself.
      string chainText = "";
      for (int i = 0; i < chain.GetCount(); i++)
      {
        if (chainText.Length > 0)
          chainText += "\r\n";
        chainText += (string) chain.GetItem(i);
      }
      try
      {
        CertChainValidator validator = new CertChainValidator();
        Certificate2 target = certificate;
        if (chain.GetCount() > 1 && chainText.Length > 0)
          target = new Certificate2(9, chainText, "", certificate.GetPrivateKeyName());
        // Trust and revocation checks run only if the validity check passed; a certificate outside
        // its period returns ErrorCodeFirst without them.
        if (result == TlsConstants.NoErrorCode)
        {
          // When trustedCerts is given, it is split at each BEGIN CERTIFICATE marker and every
          // piece is loaded as a trusted certificate before validation.
          if (!CodecUtilities.IsNullOrEmpty(trustedCerts))
          {
            string[] trustedPem = SplitPemCertificates(trustedCerts);
            Support.ObjectList trusted = new Support.ObjectList();
            for (int j = 0; j < trustedPem.Length; j++)
            {
              Certificate2 trustedCert = new Certificate2(7, trustedPem[j], "", "*");
              trusted.Add(trustedCert);
            }
            validator.SetTrustedCertificates(trusted);
          }
          if (validator.ValidateWithOptions(target, validationOptions, flags) != 0)
          {
            result = TlsConstants.ErrorCodeSecond;
            statusMessage[0] = "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
          }
          // Revocation is checked even when trust validation failed, and its MailException
          // replaces both result and the status text. The leaf is checked as index 0 and each
          // further chain entry with its own index.
          if (checkRevocation)
          {
            try
            {
              // CheckRevocation throws instead of returning a flag, so the first CRL that is
              // revoked, cannot be verified or cannot be downloaded stops all the remaining
              // checks.
              CheckRevocation(certificate, 0, target, chain, trustedCerts);
              for (int k = 1; k < chain.GetCount(); k++)
                CheckRevocation(new Certificate2(9, (string) chain.GetItem(k), "", "*"), k, target, chain, trustedCerts);
              if (!CodecUtilities.IsNullOrEmpty(trustedCerts))
              {
                string[] trustedPem = SplitPemCertificates(trustedCerts);
                for (int m = 1; m < trustedPem.Length; m++)
                  CheckRevocation(new Certificate2(9, trustedPem[m], "", "*"), m, target, chain, trustedCerts);
              }
            }
            catch (MailException revocationError)
            {
              result = (uint) revocationError.ErrorCode();
              statusMessage[0] = revocationError.GetDescription();
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any other exception from building certificates, validation or revocation ends up here
        // with code 275, and the server-name check below is then skipped.
        errorMessage[0] = "Error verifying certificate chain: " + MailException.GetMessageText(ex);
        result = 275;
      }
      // The server name must match either the name from GetPrivateKeyName or the subject
      // alternative name text; failing both gives 275.
      if (result == TlsConstants.NoErrorCode && !CodecUtilities.IsNullOrEmpty(serverName))
      {
        if (!TlsConstants.MatchesCommonName(certificate.GetPrivateKeyName(), serverName))
        {
          if (!TlsConstants.MatchesSubjectAltName(certificate.GetSubjectAltNameText(), serverName))
          {
            result = 275;
            statusMessage[0] = "Server name does not match server certificate";
          }
        }
      }
      // The text from GetThumbprintText, trimmed, is mapped case-insensitively to a hash and
      // signature pair, which is then checked against allowedAlgorithms. An unlisted name or a
      // pair that is not allowed returns 280 at once, overriding any earlier result. For example
      // "RSA_SHA256RSA" becomes sha256 and rsa, which "sha256-rsa" or "all-rsa" accepts.
      if (!CodecUtilities.IsNullOrEmpty(allowedAlgorithms))
      {
        if (certificate != null && certificate.GetThumbprintText() != null)
        {
          string signatureAlgorithm = certificate.GetThumbprintText().Trim();
          bool supported = true;
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "sha1RSA"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha1", "rsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "DATA_STRUCTURE"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha1", "dsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "dsa-with-sha256"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha256", "dsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "RSA_MD5"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "md5", "rsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "RSA_MD5RSA"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "md5", "rsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "RSA_SHA1RSA"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha1", "rsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "RSA_SHA256RSA"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha256", "rsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "RSA_SHA384RSA"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha384", "rsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "RSA_SHA512RSA"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha512", "rsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "RSA_SHA224RSA"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha224", "rsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "ECDSA_SHA1"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha1", "ecdsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "ECDSA_SHA224"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha224", "ecdsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "ECDSA_SHA256"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha256", "ecdsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "ECDSA_SHA384"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha384", "ecdsa");
          else
          if (CodecUtilities.EqualsIgnoreCase(signatureAlgorithm, "ECDSA_SHA512"))
            supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha512", "ecdsa");
          else
          {
            statusMessage[0] = "Unrecognized server certificate signature algorithm (" + signatureAlgorithm + ").";
            return 280;
          }
          if (!supported)
          {
            statusMessage[0] = "Unsupported certificate signature algorithm (" + signatureAlgorithm + "). Supported signature algorithms: " + allowedAlgorithms;
            return 280;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Checks certificate against each HTTP or HTTPS CRL distribution point it lists; other schemes
    /// are skipped, and a certificate with no such points passes. Each CRL is downloaded, its
    /// issuer found by normalized name, its signature verified with that issuer and its revoked
    /// serials compared with the certificate's serial. Failures found here are thrown as
    /// MailException with code 280.
    /// </summary>
    private static void CheckRevocation(Certificate2 certificate, int chainIndex, Certificate2 chainCert, Support.ObjectList chain, string trustedCerts)
    {
      Support.ObjectList distributionPoints = certificate.GetCrlDistributionPoints();
      for (int i = 0; i < distributionPoints.GetCount(); i++)
      {
        string url = ((string) distributionPoints.GetItem(i)).Trim();
        if (url.StartsWith("http://", StringComparison.Ordinal) || url.StartsWith("https://", StringComparison.Ordinal))
        {
          RevocationList crl = new RevocationList();
          crl.Load(DownloadUrlBytes(url));
          Certificate2 issuer = null;
          byte[] serial;
          // With a multi-entry chain, the issuer is searched for in chainCert's chain from
          // chainIndex onward. The first certificate whose normalized GetPrivateKeyName equals the
          // CRL issuer name is taken.
          if (chain.GetCount() > 1)
          {
            Certificate2[] chainCerts = chainCert.GetCertificateChain();
            for (int j = chainIndex; j < chainCerts.Length; j++)
            {
              Certificate2 candidate = chainCerts[j];
              string issuerName = NormalizeDistinguishedName(candidate.GetPrivateKeyName());
              if (crl.issuerName.Equals(issuerName))
              {
                issuer = candidate;
                break;
              }
            }
          }
          // Trusted certificates are the fallback and are searched in order; with a single-entry
          // chain they are the only source.
          if (issuer == null)
          {
            if (!CodecUtilities.IsNullOrEmpty(trustedCerts))
            {
              string[] trusted = SplitPemCertificates(trustedCerts);
              for (int k = 0; k < trusted.Length; k++)
              {
                Certificate2 trustedCert = new Certificate2(7, trusted[k], "", "*");
                string trustedName = NormalizeDistinguishedName(trustedCert.GetPrivateKeyName());
                if (crl.issuerName.Equals(trustedName))
                {
                  issuer = trustedCert;
                  break;
                }
              }
            }
          }
          if (issuer == null)
          {
            throw new MailException(280, "Unable to find the issuer certificate of the CRL.");
          }
          // The CRL signature must verify against the issuer found above before any of its entries
          // are used.
          if (!VerifySignatureData(crl.signatureValue, crl.signedPart, crl.signatureAlgorithm, issuer))
          {
            throw new MailException(280, "Server CRL cert signature mismatched.");
          }
          if (crl.revokedSerials.GetCount() != 0)
          {
            // The serial is fetched only when the CRL lists revocations, and is compared with each
            // revoked serial through IntegerBytesEqual. The first match throws with that entry's
            // revocation date.
            serial = CodecUtilities.DecodeLatin1ToBytes(certificate.GetSerialNumber());
            for (int r = 0; r < crl.revokedSerials.GetCount(); r++)
            {
              if (IntegerBytesEqual((byte[]) crl.revokedSerials.GetItem(r), serial))
              {
                throw new MailException(280, "The certificate was revoked. The revocation date is: " + crl.revocationDates.GetItem(r));
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// allowed is a comma-separated list of hash-signature pairs such as "sha256-rsa,all-ecdsa". An
    /// entry matches when each half equals hash or signature or is "all". Entries that do not split
    /// into exactly two parts are ignored.
    /// </summary>
    private static bool MatchesSignatureAlgorithm(string allowed, string hash, string signature)
    {
      string[] entries = CodecUtilities.SplitByAnyChar(allowed, ",", true, true);
      bool hashOk = false;
      bool signatureOk = false;
      for (int i = 0; i < entries.Length; i++)
      {
        string[] parts = CodecUtilities.SplitByAnyChar(entries[i], "-", true, true);
        if (parts.Length == 2)
        {
          // Both flags are reset for each entry, so the two halves must come from the same entry.
          // For sha1 and ecdsa, "sha256-rsa" fails and "all-ecdsa" passes, so the result is true.
          // "sha1-rsa,all-ecdsa" with sha1 and dsa gives false.
          hashOk = false;
          signatureOk = false;
          // Entry names are lowercased with the invariant culture, but hash and signature are
          // compared exactly as given.
          string hashName = parts[0].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
          string signatureName = parts[1].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
          if (!hashOk)
          {
            if (hashName.Equals("none") && hashName.Equals(hash))
              hashOk = true;
            else
            if (hashName.Equals("md5") && hashName.Equals(hash))
              hashOk = true;
            else
            if (hashName.Equals("sha1") && hashName.Equals(hash))
              hashOk = true;
            else
            if (hashName.Equals("sha224") && hashName.Equals(hash))
              hashOk = true;
            else
            if (hashName.Equals("sha256") && hashName.Equals(hash))
              hashOk = true;
            else
            if (hashName.Equals("sha384") && hashName.Equals(hash))
              hashOk = true;
            else
            if (hashName.Equals("sha512") && hashName.Equals(hash))
              hashOk = true;
            else
            if (hashName.Equals("all"))
              hashOk = true;
          }
          if (!signatureOk)
          {
            if (signatureName.Equals("anonymous") && signatureName.Equals(signature))
              signatureOk = true;
            else
            if (signatureName.Equals("rsa") && signatureName.Equals(signature))
              signatureOk = true;
            else
            if (signatureName.Equals("dsa") && signatureName.Equals(signature))
              signatureOk = true;
            else
            if (signatureName.Equals("ecdsa") && signatureName.Equals(signature))
              signatureOk = true;
            else
            if (signatureName.Equals("all"))
              signatureOk = true;
          }
          if (hashOk && signatureOk)
            break;
        }
      }
      return hashOk && signatureOk;
    }

    /// <summary>
    /// Builds a message from two bits of status: 1 for expiry and 32 for an untrusted root, joined
    /// by CRLF when both are set, as with 33. Other bits are ignored, so 0 or 2 gives an empty
    /// string.
    /// </summary>
    public static string GetChainStatusMessage(int status)
    {
      string message = "";
      if ((status & 1) == 1)
      {
        message += "The certificate or one of the certificates in the certificate chain has expired.";
      }
      if ((status & 32) == 32)
      {
        if (message.Length > 0)
          message += "\r\n";
        message += "The certificate or certificate chain is based on an untrusted root.";
      }
      return message;
    }

    /// <summary>
    /// Reorders entries in place into the order OrderChain gives their certificates. A copy of the
    /// entries is taken first because each entry is then written to the slot where its certificate
    /// ended up, which overwrites entries while it is still being read.
    /// </summary>
    public static void SortCertificates(Support.ObjectList entries)
    {
      Support.ObjectList original = new Support.ObjectList();
      Support.ObjectList certs = new Support.ObjectList();
      for (int i = 0; i < entries.GetCount(); i++)
      {
        certs.Add(((CertificateEntry) entries.GetItem(i)).Certificate);
        original.Add(entries.GetItem(i));
      }
      OrderChain(certs);
      for (int j = 0; j < entries.GetCount(); j++)
      {
        // IndexOf gives each certificate's new position; every slot is filled exactly once only
        // when the entries hold distinct certificates.
        int index = certs.IndexOf(((CertificateEntry) original.GetItem(j)).Certificate);
        entries.SetItem(original.GetItem(j), index);
      }
    }

    /// <summary>
    /// Rebuilds certs in place as a chain running from the topmost issuer found down to the last
    /// subject found, with unlinked certificates appended in their remaining order. It walks up
    /// from the first certificate by putting issuers in front, then walks down from it by appending
    /// subjects. For example [B, C, A], where A issues B and B issues C, becomes [A, B, C].
    /// </summary>
    public static void OrderChain(Support.ObjectList certs)
    {
      if (certs.GetCount() <= 1)
        return;
      Support.ObjectList ordered = new Support.ObjectList();
      CertificateBlob current = (CertificateBlob) certs.GetItem(0);
      certs.RemoveAt(0);
      ordered.Add(current);
      while (true)
      {
        CertificateBlob issuer = FindNextInChain(current, certs, true);
        // FindNextInChain removes each match from certs, so every certificate is placed at most
        // once, a self-issued certificate cannot match itself and both loops end.
        if (issuer == null)
          break;
        current = issuer;
        ordered.Insert(current, 0);
      }
      // The last element is still the starting certificate, because issuers were only inserted at
      // the front.
      current = (CertificateBlob) ordered.GetItem(ordered.GetCount() - 1);
      while (true)
      {
        CertificateBlob subject = FindNextInChain(current, certs, false);
        if (subject == null)
          break;
        current = subject;
        ordered.Add(current);
      }
      for (int i = 0; i < certs.GetCount(); i++)
        ordered.Add(certs.GetItem(i));
      certs.Clear();
      for (int i = 0; i < ordered.GetCount(); i++)
        certs.Add(ordered.GetItem(i));
    }

    /// <summary>
    /// Returns the first candidate whose subject equals cert's issuer when findIssuer is true, or
    /// whose issuer equals cert's subject otherwise, comparing names as formatted by
    /// FormatDistinguishedName. The match is removed from candidates. When nothing matches, null is
    /// returned and candidates is left unchanged.
    /// </summary>
    private static CertificateBlob FindNextInChain(CertificateBlob cert, Support.ObjectList candidates, bool findIssuer)
    {
      string subjectName = FormatDistinguishedName(cert.certificate.tbsCertificate.subject.entries);
      string issuerName = FormatDistinguishedName(cert.certificate.tbsCertificate.issuer.entries);
      if (findIssuer)
      {
        for (int i = 0; i < candidates.GetCount(); i++)
        {
          CertificateBlob candidate = (CertificateBlob) candidates.GetItem(i);
          string candidateSubject = FormatDistinguishedName(candidate.certificate.tbsCertificate.subject.entries);
          if (issuerName.Equals(candidateSubject))
          {
            candidates.RemoveAt(i);
            return candidate;
          }
        }
      }
      else
      {
        for (int j = 0; j < candidates.GetCount(); j++)
        {
          CertificateBlob candidate = (CertificateBlob) candidates.GetItem(j);
          string candidateIssuer = FormatDistinguishedName(candidate.certificate.tbsCertificate.issuer.entries);
          if (subjectName.Equals(candidateIssuer))
          {
            candidates.RemoveAt(j);
            return candidate;
          }
        }
      }
      return null;
    }
  }
}
