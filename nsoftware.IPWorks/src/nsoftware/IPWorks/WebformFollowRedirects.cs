namespace nsoftware.IPWorks {
/// <summary>
/// frNever is zero, so the default never follows redirects.
/// </summary>
public enum WebformFollowRedirects {
  frNever
, frAlways
, frSameScheme
}
}
