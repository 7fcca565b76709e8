/*
 * Keeps an ordered list of store bags and tracks which bag is selected, exposing that bag's
 * certificate and private key. LoadWithPassword passes the input, this object and the password
 * buffer to KeyFormatter.ParseInputData, then records the iteration count and either the raw bytes
 * or the bytes read for a file reference. Bags arrive through AddBag and AddKey. SelectBySubject
 * sets selectedIndex, and every accessor resolves the current bag through CurrentBag, which falls
 * back to the first bag when nothing is selected. All key type checks and exports go through
 * CurrentKeyContainer, so its precedence decides which key a bag yields.
 */
using System;
using Support;
using Asn1Codec;

namespace Asn1Codec
{
    internal class Pkcs12Store2
    {
        /// <summary>
        /// Returns the selected bag when selectedIndex is in range, otherwise the first bag, and
        /// null only when the list is empty; with three bags and selectedIndex -1 it returns bag 0.
        /// </summary>
        private StoreBag CurrentBag()
        {
            if (selectedIndex >= 0 && selectedIndex < bags.GetCount())
            {
                return (StoreBag)bags.GetItem(selectedIndex);
            }
            else if (bags.GetCount() > 0)
            {
                return (StoreBag)bags.GetItem(0);
            }
            return null;
        }

        /// <summary>
        /// Checks the bag's contents in a fixed order (certificate bag, PKCS7, secret key, BCFKS)
        /// and returns the first one's certificate. A bag with none of these yields its
        /// CertificateEntry, which is null for a key-only bag.
        /// </summary>
        public BcfksEntry CurrentCertificate()
        {
            StoreBag bag = CurrentBag();
            if (bag == null)
            {
                return null;
            }
            else if (bag.CertificateBagValue != null)
            {
                return bag.CertificateBagValue.Certificate;
            }
            else if (bag.Pkcs7Value != null)
            {
                return bag.Pkcs7Value.Certificate;
            }
            else if (bag.SecretKeyValue != null)
            {
                return bag.SecretKeyValue.Certificate;
            }
            else if (bag.BcfksValue != null)
            {
                return bag.BcfksValue.Certificate;
            }
            return bag.CertificateEntry;
        }

        /// <summary>
        /// Throws MailException 271 when no certificate matches, except in the single-bag BCFKS
        /// case, which returns without changing that bag's certificate.
        /// </summary>
        public void SelectBySubject(string subject)
        {
            // Clearing first means that a null, empty or "*" subject, or an empty store, ends with
            // no explicit selection, and CurrentBag then falls back to the first bag.
            selectedIndex = -1;
            this.subject = subject;
            if (subject == null || subject.Length == 0 || subject.Equals("*") || bags.GetCount() == 0)
            {
                return;
            }
            // With one bag the index stays -1 and the match is made inside that bag instead, by
            // replacing its Certificate with a new entry for the matching blob in its own list.
            if (bags.GetCount() == 1)
            {
                if (((StoreBag)bags.GetItem(0)).CertificateBagValue != null)
                {
                    CertificateBag certBag = ((StoreBag)bags.GetItem(0)).CertificateBagValue;
                    int certIndex = KeyFormatter.FindCertificateIndex(certBag.Certificates, subject);
                    if (certIndex >= 0)
                    {
                        certBag.Certificate = new BcfksEntry((CertificateBlob)certBag.Certificates.GetItem(certIndex));
                        // The private key is imported only when the matched certificate has a
                        // non-empty name, using the key name GetKeyNameForCert gives for it.
                        if (!CodecUtilities.IsNullOrEmpty((string)certBag.CertificateNames.GetItem(certIndex)))
                        {
                            KeyFormatter.ImportPem2(certBag.PrivateKey, certBag.GetKeyNameForCert((string)certBag.CertificateNames.GetItem(certIndex)));
                        }
                    }
                    else
                    {
                        throw new MailException(271, "No certificate in the store matches the given subject.");
                    }
                }
                if (((StoreBag)bags.GetItem(0)).Pkcs7Value != null)
                {
                    Pkcs7Bag pkcs7 = ((StoreBag)bags.GetItem(0)).Pkcs7Value;
                    int pkcs7Index = KeyFormatter.FindCertificateIndex(pkcs7.Certificates, subject);
                    if (pkcs7Index >= 0)
                    {
                        pkcs7.Certificate = new BcfksEntry((CertificateBlob)pkcs7.Certificates.GetItem(pkcs7Index));
                    }
                    else
                    {
                        throw new MailException(271, "No certificate in the store matches the given subject.");
                    }
                }
                if (((StoreBag)bags.GetItem(0)).BcfksValue != null)
                {
                    BcfksStore bcfks = ((StoreBag)bags.GetItem(0)).BcfksValue;
                    int bcfksIndex = KeyFormatter.FindCertificateIndex(bcfks.Certificates, subject);
                    if (bcfksIndex >= 0)
                    {
                        bcfks.Certificate = new BcfksEntry((CertificateBlob)bcfks.Certificates.GetItem(bcfksIndex));
                        // The key blob is read from KeyBlobs at the certificate's index, so the
                        // two lists are treated as parallel.
                        KeyFormatter.ImportPem2(bcfks.PrivateKey, (string)bcfks.KeyBlobs.GetItem(bcfksIndex));
                    }
                }
                return;
            }
            // With several bags, candidates gets one item per filled field in bag order, and the
            // match position becomes selectedIndex; for bags holding one field each, position i is
            // bag i.
            Support.ObjectList candidates = new Support.ObjectList();
            for (int i = 0; i < bags.GetCount(); i++)
            {
                StoreBag bag = (StoreBag)bags.GetItem(i);
                if (bag.CertificateBagValue != null)
                {
                    candidates.Add(bag.CertificateBagValue.Certificate.Content);
                }
                if (bag.Pkcs7Value != null)
                {
                    candidates.Add(bag.Pkcs7Value.Certificate.Content);
                }
                if (bag.CertificateEntry != null)
                {
                    candidates.Add(bag.CertificateEntry.Content);
                }
                if (bag.KeyEntry != null)
                {
                    // A key-only bag has no certificate but still takes a null position so later
                    // bags keep their index. For example, bags [key, cert] give candidates [null,
                    // cert content], and a match on the cert selects 1.
                    candidates.Add(null);
                }
                if (bag.SecretKeyValue != null)
                {
                    candidates.Add(bag.SecretKeyValue.Certificate);
                }
                if (bag.BcfksValue != null)
                {
                    candidates.Add(bag.BcfksValue.Certificate);
                }
            }
            selectedIndex = KeyFormatter.FindCertificateIndex(candidates, subject);
            if (selectedIndex < 0)
            {
                throw new MailException(271, "No certificate in the store matches the given subject.");
            }
        }

        /// <summary>
        /// Returns raw bytes only for a certificate bag; any other bag kind, or an empty store,
        /// yields EmptyBytes.Value rather than null.
        /// </summary>
        public byte[] CurrentCertificateData()
        {
            if (CurrentBag() != null && CurrentBag().CertificateBagValue != null)
            {
                return CurrentBag().CertificateBagValue.CertificateBytes;
            }
            return EmptyBytes.Value;
        }

        /// <summary>
        /// Encodes whatever CurrentCertificate resolves, so it covers every bag kind, and returns
        /// EmptyBytes.Value when there is none.
        /// </summary>
        public byte[] CurrentCertificateEncoded()
        {
            if (CurrentCertificate() != null)
            {
                return CurrentCertificate().GetEncoded();
            }
            return EmptyBytes.Value;
        }

        public byte[] GetEncodedData()
        {
            return encodedData;
        }

        /// <summary>
        /// Returns sourceText, the decoded file-reference text from the last load, not the
        /// password; it stays empty when the input was raw data.
        /// </summary>
        public string GetPasswordValue()
        {
            return sourceText;
        }

        /// <summary>
        /// Stays -1 until a load, after which it holds the count ParseInputData reported.
        /// </summary>
        public int GetIterationCount()
        {
            return iterationCount;
        }

        public bool IsEmpty()
        {
            return bags.GetCount() == 0;
        }

        /// <summary>
        /// These checks look only at the current bag, so with nothing selected they describe the
        /// first bag.
        /// </summary>
        public bool HasCertificateBag()
        {
            return CurrentBag() != null && CurrentBag().CertificateBagValue != null;
        }

        public bool HasPkcs7Bag()
        {
            return CurrentBag() != null && CurrentBag().Pkcs7Value != null;
        }

        public bool HasDirectCertificate()
        {
            return CurrentBag() != null && CurrentBag().CertificateEntry != null;
        }

        public bool HasKeyOnly()
        {
            return CurrentBag() != null && CurrentBag().KeyEntry != null;
        }

        public bool HasSecretKeyBag()
        {
            return CurrentBag() != null && CurrentBag().SecretKeyValue != null;
        }

        public bool HasBcfksBag()
        {
            return CurrentBag() != null && CurrentBag().BcfksValue != null;
        }

        /// <summary>
        /// Key type checks ask the container chosen by CurrentKeyContainer and are false when that
        /// resolves to null.
        /// </summary>
        public bool HasRsaKey()
        {
            return CurrentKeyContainer() != null && CurrentKeyContainer().IsRsa();
        }

        public bool HasDsaKey()
        {
            return CurrentKeyContainer() != null && CurrentKeyContainer().IsDsa();
        }

        public bool HasEcdsaKey()
        {
            return CurrentKeyContainer() != null && CurrentKeyContainer().IsEc();
        }

        public bool HasEdDsaKey()
        {
            return CurrentKeyContainer() != null && CurrentKeyContainer().IsEd();
        }

        public bool HasOtherKey()
        {
            return CurrentKeyContainer() != null && CurrentKeyContainer().IsOther();
        }

        /// <summary>
        /// Each export throws MailException 288 when the current key is not of the requested type,
        /// including when the store is empty.
        /// </summary>
        public System.Security.Cryptography.RSAParameters ExportRsaPublicKey()
        {
            if (!HasRsaKey())
            {
                throw new MailException(288, "Cannot export RSA key.");
            }
            return CurrentKeyContainer().GetRsaPublicParameters();
        }

        public System.Security.Cryptography.RSAParameters ExportRsaPrivateKey()
        {
            if (!HasRsaKey())
            {
                throw new MailException(288, "Cannot export RSA key.");
            }
            return CurrentKeyContainer().GetRsaParameters();
        }

        public System.Security.Cryptography.DSAParameters ExportDsaPublicKey()
        {
            if (!HasDsaKey())
            {
                throw new MailException(288, "Cannot export DSA key.");
            }
            return CurrentKeyContainer().GetDsaPublicParameters();
        }

        public System.Security.Cryptography.DSAParameters ExportDsaPrivateKey()
        {
            if (!HasDsaKey())
            {
                throw new MailException(288, "Cannot export DSA key.");
            }
            return CurrentKeyContainer().GetDsaParameters();
        }

        public EcKeyData ExportEcdsaPublicKey()
        {
            if (!HasEcdsaKey())
            {
                throw new MailException(288, "Cannot export ECDSA key.");
            }
            return CurrentKeyContainer().GetEcPublicKey();
        }

        public EcKeyData ExportEcdsaPrivateKey()
        {
            if (!HasEcdsaKey())
            {
                throw new MailException(288, "Cannot export ECDSA key.");
            }
            return CurrentKeyContainer().GetEcPrivateKey();
        }

        public EcKeyData ExportEdDsaPublicKey()
        {
            if (!HasEdDsaKey())
            {
                throw new MailException(288, "Cannot export EdDSA key.");
            }
            return CurrentKeyContainer().GetEcKey();
        }

        public EcKeyData ExportEdDsaPrivateKey()
        {
            if (!HasEdDsaKey())
            {
                throw new MailException(288, "Cannot export EdDSA key.");
            }
            return CurrentKeyContainer().GetEcKey();
        }

        /// <summary>
        /// A standalone KeyEntry wins, then the certificate bag's private key, PKCS7, direct
        /// certificate, secret key and BCFKS. Only the first filled field is consulted, even if its
        /// key is null.
        /// </summary>
        public KeyContainer CurrentKeyContainer()
        {
            if (HasKeyOnly())
            {
                return CurrentBag().KeyEntry;
            }
            if (HasCertificateBag())
            {
                return CurrentBag().CertificateBagValue.PrivateKey;
            }
            if (HasPkcs7Bag())
            {
                return CurrentBag().Pkcs7Value.Certificate.Key;
            }
            if (HasDirectCertificate())
            {
                return CurrentBag().CertificateEntry.Key;
            }
            if (HasSecretKeyBag())
            {
                return CurrentBag().SecretKeyValue.Key;
            }
            if (HasBcfksBag())
            {
                return CurrentBag().BcfksValue.PrivateKey;
            }
            return null;
        }

        /// <summary>
        /// Empties the bags and clears the password buffer, text and encoded bytes; selectedIndex
        /// returns to -1 so no stale index points into the new list.
        /// </summary>
        public void Reset()
        {
            bags.Clear();
            subject = "";
            encodedData = EmptyBytes.Value;
            sourceText = "";
            passwordBuffer.Clear();
            selectedIndex = -1;
        }

        public void LoadFromEncodedString(string text)
        {
            // The string is converted to UTF-8 bytes and loaded with an empty password.
            Load(CodecUtilities.EncodeUtf8Direct(text));
        }

        public void Load(byte[] data)
        {
            LoadWithPassword(data, "");
        }

        public void LoadWithPassword(byte[] data, string password)
        {
            // One-element arrays serve as output slots that ParseInputData fills with the file
            // flag and the iteration count.
            int[] iterations = new int[1];
            bool[] isFile = new bool[1];
            KeyFormatter.ParseInputData(this, data, password, passwordBuffer, isFile, iterations);
            iterationCount = iterations[0];
            // For a file reference the bytes are decoded to text, and encodedData becomes what
            // ReadFileBytes returns for that text; otherwise the caller's array itself is stored.
            if (isFile[0])
            {
                sourceText = CodecUtilities.DecodeUtf8TrimNull(data);
                encodedData = KeyFormatter.ReadFileBytes(sourceText);
            }
            else
            {
                encodedData = data;
            }
        }

        public void AddBag(StoreBag bag)
        {
            bags.Add(bag);
        }

        /// <summary>
        /// Wraps the key in a bag of its own, so HasKeyOnly is true when that bag is current.
        /// </summary>
        public void AddKey(KeyContainer key)
        {
            StoreBag bag = new StoreBag();
            bag.KeyEntry = key;
            bags.Add(bag);
        }

        /// <summary>
        /// Removes only the first key-only bag whose name equals name; breaking right after
        /// RemoveAt also avoids reading past the shifted items.
        /// </summary>
        public void RemoveKey(string name)
        {
            for (int i = 0; i < bags.GetCount(); i++)
            {
                StoreBag bag = (StoreBag)bags.GetItem(i);
                if (bag.KeyEntry != null && bag.KeyEntry.GetName().Equals(name))
                {
                    bags.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the key of the first key-only bag with a matching name, or null; keys held in
        /// certificate or other bags are not searched.
        /// </summary>
        public KeyContainer FindKey(string name)
        {
            for (int i = 0; i < bags.GetCount(); i++)
            {
                StoreBag bag = (StoreBag)bags.GetItem(i);
                if (bag.KeyEntry != null && bag.KeyEntry.GetName().Equals(name))
                {
                    return bag.KeyEntry;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks one kind per bag in the order certificate bag, PKCS7, direct, secret key, BCFKS.
        /// List-bearing bags add a new BcfksEntry per blob, direct and secret-key entries are added
        /// as the existing objects, and key-only bags add nothing.
        /// </summary>
        public Support.ObjectList GetCertificates()
        {
            Support.ObjectList certificates = new Support.ObjectList();
            for (int i = 0; i < bags.GetCount(); i++)
            {
                StoreBag bag = (StoreBag)bags.GetItem(i);
                if (bag.CertificateBagValue != null)
                {
                    for (int j = 0; j < bag.CertificateBagValue.Certificates.GetCount(); j++)
                    {
                        certificates.Add(new BcfksEntry((CertificateBlob)bag.CertificateBagValue.Certificates.GetItem(j)));
                    }
                }
                else if (bag.Pkcs7Value != null)
                {
                    for (int j = 0; j < bag.Pkcs7Value.Certificates.GetCount(); j++)
                    {
                        certificates.Add(new BcfksEntry((CertificateBlob)bag.Pkcs7Value.Certificates.GetItem(j)));
                    }
                }
                else if (bag.CertificateEntry != null)
                {
                    certificates.Add(bag.CertificateEntry);
                }
                else if (bag.SecretKeyValue != null && bag.SecretKeyValue.Certificate != null)
                {
                    certificates.Add(bag.SecretKeyValue.Certificate);
                }
                else if (bag.BcfksValue != null)
                {
                    for (int j = 0; j < bag.BcfksValue.Certificates.GetCount(); j++)
                    {
                        certificates.Add(new BcfksEntry((CertificateBlob)bag.BcfksValue.Certificates.GetItem(j)));
                    }
                }
            }
            return certificates;
        }

        /// <summary>
        /// Returns the text collected in passwordBuffer during parsing, which Reset clears.
        /// </summary>
        public string GetPassword()
        {
            return passwordBuffer.GetText();
        }

        /// <summary>
        /// Only a current certificate bag is asked to assign its private key; other bag kinds are
        /// left untouched.
        /// </summary>
        public void EnsureKeyAssigned()
        {
            if (HasCertificateBag())
            {
                CurrentBag().CertificateBagValue.AssignPrivateKey();
            }
        }

        /// <summary>
        /// Bags in load or add order; selectedIndex indexes into this list.
        /// </summary>
        private Support.ObjectList bags = new Support.ObjectList();
        private string subject = "";
        private byte[] encodedData = EmptyBytes.Value;
        private string sourceText = "";
        private TextBuilder2 passwordBuffer = new TextBuilder2();
        /// <summary>
        /// -1 means no explicit selection, which CurrentBag treats as the first bag.
        /// </summary>
        private int selectedIndex = -1;
        private int iterationCount = -1;
    }
}
