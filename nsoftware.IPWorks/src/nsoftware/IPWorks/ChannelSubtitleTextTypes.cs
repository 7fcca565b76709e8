/*
 * Same three text formats and values as ChannelRightsTextTypes.
 */
namespace nsoftware.IPWorks {
public enum ChannelSubtitleTextTypes {
  ttText
, ttHTML
, ttXHTML
}
}
