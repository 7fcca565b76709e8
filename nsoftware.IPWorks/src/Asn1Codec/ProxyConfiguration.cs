/*
 * Holds proxy settings (host, port, credentials, domain, enabled flag, scheme and level) and
 * derives an Authorization header value from them. Only SetUserName and SetPassword rebuild that
 * value through UpdateAuthorization, which fills it only for the Basic scheme when both
 * credentials are non-empty. A scheme change only clears it, so credentials must be set after the
 * scheme. Static helpers map scheme codes to names and test a host, port or scheme against a
 * semicolon-separated bypass list that may contain '*' wildcards.
 */
using System;
using System.Globalization;

namespace Asn1Codec
{
  #pragma warning disable 1591

  internal class ProxyConfiguration : CloneableBase
  {
    #region Constant Definitions
    
    /// <summary>
    /// Codes map to the names below through SchemeNameOf. Because authScheme starts at 0, a new
    /// instance uses the Basic scheme.
    /// </summary>
    public const int 
      BasicSchemeCode = 0,
      DigestSchemeCode = 1,
      ProprietarySchemeCode = 2,
      NoneSchemeCode = 3,
      NtlmSchemeCode = 4,
      NegotiateSchemeCode = 5,
      AutomaticSchemeCode = 6;
      
    public const string
      BasicSchemeName = "Basic",
      DigestSchemeName = "Digest",
      ProprietarySchemeName = "Proprietary",
      NoneSchemeName = "None",
      NtlmSchemeName = "NTLM",
      NegotiateSchemeName = "Negotiate",
      AutomaticSchemeName = "Automatic";
    

    #endregion

    #region Protected and Private Fields

    /// <summary>
    /// Zero means no explicit level, and ResolveAuthLevel can substitute 3 for it.
    /// </summary>
    private int authLevel;
    private int authScheme;
    private bool automaticDetection;

    /// <summary>
    /// Public and directly writable, but SetUserName, SetPassword, SetAuthScheme and
    /// SetProprietaryAuthorization also overwrite it.
    /// </summary>
    public string Authorization = "";
    
    private string password = "";
    
    private int port = 80;
    
    private string host = "";
    
    private string userName = "";
    
    private string domain = "";
    
    private bool enabled = true;
    #endregion

    #region Property Accessor Methods
    public ProxyConfiguration() {}

    public ProxyConfiguration(string host, int port)
    : this(host, port, "", "", 0, false) {}

    public ProxyConfiguration(string host, int port, string user, string password)
    : this(host, port, user, password, 0, false) {}

    /// <summary>
    /// Password is set before user name, so with the default Basic scheme the second call sees both
    /// credentials and builds Authorization. Passing autoDetect as true makes construction throw.
    /// </summary>
    public ProxyConfiguration(string host, int port, string user, string password, int authLevel, bool autoDetect)
    {
      this.SetHost(host);
      this.SetPassword(password);
      this.SetPort(port);
      this.SetAuthLevel(authLevel);
      this.SetUserName(user);
      this.SetAutomaticDetection(autoDetect);
    }

    public string GetSchemeName()
    {
      return SchemeNameOf(this.authScheme);
    }

    public int GetAuthScheme()
    {
      return authScheme;
    }

    public string GetAuthorization()
    {
      return Authorization;
    }

    public string GetPassword()
    {
      return password;
    }

    public int GetPort()
    {
      return port;
    }

    public string GetHost()
    {
      return host;
    }

    public int GetAuthLevel()
    {
      return authLevel;
    }

    /// <summary>
    /// With authLevel 0, useDefault true gives 3 and false gives 0. A nonzero level is returned
    /// unchanged, and both operands of the non-short-circuit &amp; are evaluated.
    /// </summary>
    public int ResolveAuthLevel(bool useDefault)
    {
      if (authLevel == 0 & useDefault)
        return 3;
      return authLevel;
    }

    public string GetUserName()
    {
      return userName;
    }

    public bool GetAutomaticDetection()
    {
      return automaticDetection;
    }

    /// <summary>
    /// Only an actual change clears Authorization, and switching to None also wipes both
    /// credentials. Nothing is rebuilt here, so after switching to Basic the credentials must be
    /// set again to get a header value.
    /// </summary>
    public void SetAuthScheme(int value)
    {
      if (authScheme != value)
      {
        Authorization = "";
        if (value == NoneSchemeCode)
        {
          userName = password = "";
        }
      }
      authScheme = value;
    }

    /// <summary>
    /// This value survives a later SetUserName or SetPassword only while both credentials are
    /// non-empty, because UpdateAuthorization clears it when either is empty.
    /// </summary>
    public void SetProprietaryAuthorization(string value)
    {
      Authorization = value == null?"":value;
      authScheme = ProprietarySchemeCode;
    }

    public void SetPassword(string value)
    {
      password = CodecUtilities.NullToEmptyString(value);
      UpdateAuthorization();
    }

    public void SetPort(int value)
    {
      port = value;
    }

    public void SetHost(string value)
    {
      host = value != null?value:"";
    }

    public void SetAuthLevel(int value)
    {
      authLevel = value;
    }

    public void SetUserName(string value)
    {
      userName = CodecUtilities.NullToEmptyString(value);
      UpdateAuthorization();
    }

    public void SetEnabled(bool value)
    {
      enabled = value;
    }

    public bool IsEnabled()
    {
      return enabled;
    }

    /// <summary>
    /// Unlike SetHost, this stores a null domain as null.
    /// </summary>
    public void SetDomain(string value)
    {
      domain = value;
    }

    public string GetDomain()
    {
      return domain;
    }

    /// <summary>
    /// Only false is stored; true always raises MailException 702 and leaves the flag unchanged.
    /// </summary>
    public void SetAutomaticDetection(bool value)
    {
      if (value)
      {
        throw new MailException(702, "Automatic proxy detection functionality is not available in " + PlatformInfo.GetPlatformName() + ".");
      }
      automaticDetection = value;
    }

    #endregion

    #region Static Methods
    
    public static string SchemeNameOf(int scheme)
    {
      switch (scheme)
      {
        case BasicSchemeCode :
          return BasicSchemeName;

        case DigestSchemeCode :
          return DigestSchemeName;

        case ProprietarySchemeCode :
          return ProprietarySchemeName;

        case NoneSchemeCode :
          return NoneSchemeName;

        case NtlmSchemeCode :
          return NtlmSchemeName;

        case NegotiateSchemeCode :
          return NegotiateSchemeName;

        case AutomaticSchemeCode :
          return AutomaticSchemeName;

        default :
          return "";
      }
    }

    public static bool IsDetectionAvailable(bool value)
    {
      return false;
    }

    public static string GetEmptyAuthorization(bool value)
    {
      return "";
    }

    /// <summary>
    /// The arguments are ignored and the result is always false.
    /// </summary>
    public static bool IsBypassed(string host, int port, string scheme)
    {
      return false;
    }

    public static bool IsInBypassList(string bypassList, string host, int port, string scheme)
    {
      try
      {
        if (bypassList == null || bypassList.Trim().Length == 0)
        {
          return false;
        }
        // Empty entries are dropped before trimming, so a whitespace-only entry remains as an
        // empty string that matches nothing below.
        string[] entries = bypassList.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
        int i;
        for (i = 0; i < entries.Length; i++)
        {
          entries[i] = entries[i].Trim().ToLower(CultureInfo.InvariantCulture);
        }
        if (entries.Length == 0)
        {
          return false;
        }
        if (scheme != null && scheme.Trim().Length > 0)
        {
          scheme = scheme.Trim().ToLower(CultureInfo.InvariantCulture);
          if (!scheme.EndsWith("://", StringComparison.Ordinal))
          {
            scheme += "://";
          }
          int j;
          for (j = 0; j < entries.Length; j++)
          {
            if (entries[j].Equals(scheme))
              return true;
          }
        }
        if (port > 0)
        {
          int k;
          for (k = 0; k < entries.Length; k++)
          {
            // The port is compared as decimal text, so 8080 matches "8080"; a port of zero or less
            // skips this pass.
            if (entries[k].Equals((port + "")))
              return true;
          }
        }
        if (host != null && host.Trim().Length > 0)
        {
          host = host.Trim().ToLower(CultureInfo.InvariantCulture);
          int m;
          for (m = 0; m < entries.Length; m++)
          {
            if (entries[m].ToLower(CultureInfo.InvariantCulture).Equals(host))
            {
              return true;
            }
            if (entries[m].Contains("*"))
            {
              bool matched = false;
              string remaining = host;
              string pattern = entries[m];
              // If the host is used up while pattern text remains, matched stays false.
              while (remaining.Length > 0 && pattern.Length > 0)
              {
                if (pattern == "*")
                {
                  matched = true;
                  break;
                }
                else if (pattern[0] == '*')
                {
                  while (pattern.Length > 0 && pattern[0] == '*')
                  {
                    pattern = CodecUtilities.SubstringFrom(pattern, 1);
                  }
                  if (pattern.Length == 0)
                  {
                    matched = true;
                    break;
                  }
                  int starIndex = pattern.IndexOf("*", StringComparison.Ordinal);
                  string segment = starIndex < 0?pattern:CodecUtilities.SubstringRange(pattern, 0, starIndex);
                  // A final segment is searched from the end so it lines up with the host's tail,
                  // while a middle segment takes its first occurrence. The segment stays in
                  // remaining and is consumed by the literal branch on the next pass.
                  int found = starIndex < 0?remaining.LastIndexOf(segment, StringComparison.Ordinal):remaining.IndexOf(segment, StringComparison.Ordinal);
                  if (found < 0)
                  {
                    break;
                  }
                  remaining = CodecUtilities.SubstringFrom(remaining, found);
                }
                else
                {
                  int prefixLength = pattern.IndexOf("*", StringComparison.Ordinal);
                  if (prefixLength < 0)
                  {
                    matched = pattern.Equals(remaining);
                    break;
                  }
                  else if (!CodecUtilities.SubstringRange(remaining, 0, prefixLength).Equals(CodecUtilities.SubstringRange(pattern, 0, prefixLength)))
                  {
                    break;
                  }
                  remaining = CodecUtilities.SubstringFrom(remaining, prefixLength);
                  pattern = CodecUtilities.SubstringFrom(pattern, prefixLength);
                }
              }
              if (matched)
              {
                return true;
              }
            }
          }
        }
        return false;
      }
      catch (System.Exception)
      {
        return false;
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// An empty credential always clears the value. Otherwise only Basic builds one, and other
    /// schemes keep whatever value is already there.
    /// </summary>
    private void UpdateAuthorization()
    {
      if (userName.Length == 0 || password.Length == 0)
      {
        Authorization = "";
        return;
      }
      switch (authScheme)
      {
        case BasicSchemeCode :
          // The credential pair is joined as user:password before being passed to
          // TransformUtf8ToString.
          Authorization = BasicSchemeName + " " + CodecUtilities.TransformUtf8ToString(1, (userName + ":" + password));
          break;

        default :
          //Leave password out of any headers
          break;
      }
    }

    #endregion

    /// <summary>
    /// This class's fields are ints, bools and strings, so the shallow copy can be changed without
    /// affecting the original.
    /// </summary>
    public override object Clone()
    {
      return this.MemberwiseClone();
    }

  }
  
  #pragma warning restore 1591
}
