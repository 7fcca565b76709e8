using System;
using Support;

namespace Asn1Codec {

	/// <summary>
	/// Channel is a feed element that holds data about an RSS channel. 
	/// </summary>
	/// <remarks>
	/// The values of the channel, its image and its text input are stored as child nodes
	/// and are addressed by path, such as "image/url" or "textInput/name".
	/// </remarks>
	internal class Channel : FeedElement {
		
		/// <summary>
		/// Paths addressed through GetValue and SetValue; a "/" names a child of image or
		/// textInput, and "@" names an attribute.
		/// </summary>
		private const string CATEGORY = "category";
		private const string CATEGORY_DOMAIN = "category@domain";
		private const string COPYRIGHT = "copyright";
		private const string DESCRIPTION = "description";
		private const string DOCS = "docs";
		private const string GENERATOR = "generator";
		private const string IMAGE_DESCRIPTION = "image/description";
		private const string IMAGE_HEIGHT = "image/height";
		private const string IMAGE_LINK = "image/link";
		private const string IMAGE_TITLE = "image/title";
		private const string IMAGE_URL = "image/url";
		private const string IMAGE_WIDTH = "image/width";
		private const string LANGUAGE = "language";
		private const string LASTBUILDDATE = "lastBuildDate";
		private const string LINK = "link";
		private const string MANAGINGEDITOR = "managingEditor";
		private const string PUBDATE = "pubDate";
		private const string SKIPDAYS = "skipDays";
		private const string SKIPHOURS = "skipHours";
		private const string TEXTINPUT_DESCRIPTION = "textInput/description";
		private const string TEXTINPUT_LINK = "textInput/link";
		private const string TEXTINPUT_NAME = "textInput/name";
		private const string TEXTINPUT_TITLE = "textInput/title";
		private const string TITLE = "title";
		private const string TTL = "ttl";
		private const string WEBMASTER = "webMaster";

		/// <summary>
		/// Initializes values with empty strings.
		/// </summary>
		public
		Channel() : this("", "") {
		}

		/// <summary>
		/// The base element name is "channel"; a new channel starts dirty, with default generator
		/// and docs set by Reset before title and description.
		/// </summary>
		public
		Channel(string msgTitle, string msgDescription) : base("channel", "") { 
			this.Reset();
			IsDirty = true;
			SetTitle(msgTitle);
			SetDescription(msgDescription);
		}
		

		/// <summary>
		/// After the base reset the generator and docs fields are refilled, so a reset channel is
		/// never empty for these two.
		/// </summary>
		public override void Reset() {
			base.Reset();
			SetGenerator("IPWorks Version 8.0 RSS Component");
			SetDocs("http://backend.userland.com/rss2");
		}

		/// <summary>
		/// Gets category.
		/// </summary>
		/// <returns>the channel's category</returns>
		public string GetCategory() { return GetValue(CATEGORY); }
		/// <summary>
		/// Gets value of Category domain.
		/// </summary>
		/// <returns>value of the Category node's "domain" attribute</returns>
		public string GetCategoryDomain() { return GetValue(CATEGORY_DOMAIN); }
		/// <summary>
		/// Gets copyright.
		/// </summary>
		/// <returns>the channel's copyright</returns>
		public string GetCopyright() { return GetValue(COPYRIGHT); }
		/// <summary>
		/// Gets description.
		/// </summary>
		/// <returns>the channel's description</returns>
		public string GetDescription() { return GetValue(DESCRIPTION); }
		/// <summary>
		/// Gets the URL for the channel documentation.
		/// </summary>
		/// <returns>the channel's documentation URL</returns>
		public string GetDocs() { return GetValue(DOCS); }
		/// <summary>
		/// Gets generator.
		/// </summary>
		/// <returns>the channel's generator</returns>
		public string GetGenerator() { return GetValue(GENERATOR); }
		/// <summary>
		/// Gets image description.
		/// </summary>
		/// <returns>the channel's image description</returns>
		public string GetImageDescription() { return GetValue(IMAGE_DESCRIPTION); }
		/// <summary>
		/// Gets image height.
		/// </summary>
		/// <returns>the channel's image height</returns>
		public string GetImageHeight() { return GetValue(IMAGE_HEIGHT); }
		/// <summary>
		/// Gets image URL link.
		/// </summary>
		/// <returns>the channel's image link URL</returns>
		public string GetImageLink() { return GetValue(IMAGE_LINK); }
		/// <summary>
		/// Gets image title.
		/// </summary>
		/// <returns>the channel's image title</returns>
		public string GetImageTitle() { return GetValue(IMAGE_TITLE); }
		/// <summary>
		/// Gets image URL.
		/// </summary>
		/// <returns>the channel's image URL</returns>
		public string GetImageUrl() { return GetValue(IMAGE_URL); }
		/// <summary>
		/// Gets image width.
		/// </summary>
		/// <returns>the channel's image width</returns>
		public string GetImageWidth() { return GetValue(IMAGE_WIDTH); }
		/// <summary>
		/// Gets the channel's language.
		/// </summary>
		/// <returns>the language description</returns>
		public string GetLanguage() { return GetValue(LANGUAGE); }
		/// <summary>
		/// Gets the build date.
		/// </summary>
		/// <returns>the last build date</returns>
		public string GetLastBuildDate() { return GetValue(LASTBUILDDATE); }
		/// <summary>
		/// Gets the channel's link URL.
		/// </summary>
		/// <returns>the channel's link URL</returns>
		public string GetLink() { return GetValue(LINK); }
		/// <summary>
		/// Gets the channel's managing editor.
		/// </summary>
		/// <returns>the channel's managing editor</returns>
		public string GetManagingEditor() { return GetValue(MANAGINGEDITOR); }
		/// <summary>
		/// Gets the channel's publication date.
		/// </summary>
		/// <returns>the publication date</returns>
		public string GetPubDate() { return GetValue(PUBDATE); }
		/// <summary>
		/// Gets a channel's skip days.
		/// </summary>
		/// <returns>the skip days</returns>
		public string GetSkipDays() { return GetValue(SKIPDAYS); }
		/// <summary>
		/// Gets a channel's skip hours.
		/// </summary>
		/// <returns>the skip hours</returns>
		public string GetSkipHours() { return GetValue(SKIPHOURS); }
		/// <summary>
		/// Gets the channel's text input description.
		/// </summary>
		/// <returns>the text input description</returns>
		public string GetTextInputDescription() { return GetValue(TEXTINPUT_DESCRIPTION); }
		/// <summary>
		/// Gets the channel's text input link URL.
		/// </summary>
		/// <returns>the text input link URL</returns>
		public string GetTextInputLink() { return GetValue(TEXTINPUT_LINK); }
		/// <summary>
		/// Gets the channel's text input name.
		/// </summary>
		/// <returns>the text input name</returns>
		public string GetTextInputName() { return GetValue(TEXTINPUT_NAME); }
		/// <summary>
		/// Gets the channel's text input title.
		/// </summary>
		/// <returns>the text input title</returns>
		public string GetTextInputTitle() { return GetValue(TEXTINPUT_TITLE); }
		/// <summary>
		/// Gets the channel's title.
		/// </summary>
		/// <returns>the channel's title</returns>
		public string GetTitle() { return GetValue(TITLE); }
		/// <summary>
		/// Gets the channel's TTL.
		/// </summary>
		/// <returns>the channel's TTL</returns>
		public string GetTtl() { return GetValue(TTL); }
		/// <summary>
		/// Gets the channel's WebMaster.
		/// </summary>
		/// <returns>the channel's Web Master</returns>
		public string GetWebMaster() { return GetValue(WEBMASTER); }
		/// <summary>
		/// Sets the channel's category.
		/// </summary>
		/// <param name="category">the channel's category</param>
		public void SetCategory(string category) { SetValue(CATEGORY, category); }
		/// <summary>
		/// Sets the channel's category domain.
		/// </summary>
		/// <param name="domain">the channel's category domain</param>
		public void SetCategoryDomain(string domain) { SetValue(CATEGORY_DOMAIN, domain); }
		/// <summary>
		/// Sets the channel's copyright.
		/// </summary>
		/// <param name="copyright">the channel's copyright message</param>
		public void SetCopyright(string copyright) { SetValue(COPYRIGHT, copyright); }
		/// <summary>
		/// Sets the channel's description.
		/// </summary>
		/// <param name="description">the channel's description</param>
		public void SetDescription(string description) { SetValue(DESCRIPTION, description); }
		/// <summary>
		/// Sets the channel's documentation URL.
		/// </summary>
		/// <param name="docs">the channel's documentation URL</param>
		public void SetDocs(string docs) { SetValue(DOCS, docs); }
		/// <summary>
		/// Sets the channel's generator.
		/// </summary>
		/// <param name="generator">the channel's generator</param>
		public void SetGenerator(string generator) { SetValue(GENERATOR, generator); }
		/// <summary>
		/// Sets the channel's image description.
		/// </summary>
		/// <param name="image">the channel's image description</param>
		public void SetImageDescription(string image) { SetValue(IMAGE_DESCRIPTION, image); }
		/// <summary>
		/// Sets the channel's image height.
		/// </summary>
		/// <param name="height">the channel's image height</param>
		public void SetImageHeight(string height) { SetValue(IMAGE_HEIGHT, height); }
		/// <summary>
		/// Sets the channel's image link.
		/// </summary>
		/// <param name="image">the channel's image link URL</param>
		public void SetImageLink(string image) { SetValue(IMAGE_LINK, image); }
		/// <summary>
		/// Sets the channel's image title.
		/// </summary>
		/// <param name="image">the channel's image title</param>
		public void SetImageTitle(string image) { SetValue(IMAGE_TITLE, image); }
		/// <summary>
		/// Sets the channel's image URL.
		/// </summary>
		/// <param name="image">the channel's image URL</param>
		public void SetImageUrl(string image) { SetValue(IMAGE_URL, image); }
		/// <summary>
		/// Sets the channel's image width.
		/// </summary>
		/// <param name="width">the channel's image width</param>
		public void SetImageWidth(string width) { SetValue(IMAGE_WIDTH, width); }
		/// <summary>
		/// Sets the channel's language.
		/// </summary>
		/// <param name="language">the channel's language string</param>
		public void SetLanguage(string language) { SetValue(LANGUAGE, language); }
		/// <summary>
		/// Sets the channel's build date.
		/// </summary>
		/// <param name="lastbuild">the channel's last build date</param>
		public void SetLastBuildDate(string lastbuild) { SetValue(LASTBUILDDATE, lastbuild); }
		/// <summary>
		/// Sets the channel's link.
		/// </summary>
		/// <param name="link">the channel's link URL</param>
		public void SetLink(string link) { SetValue(LINK, link); }
		/// <summary>
		/// Sets this channel's managing editor.
		/// </summary>
		/// <param name="mngEdit">the managing editor's e-mail address</param>
		public void SetManagingEditor(string mngEdit) { SetValue(MANAGINGEDITOR, mngEdit); }
		/// <summary>
		/// Sets the channel's publication date.
		/// </summary>
		/// <param name="pubDate">the publication date</param>
		public void SetPubDate(string pubDate) { SetValue(PUBDATE, pubDate); }
		/// <summary>
		/// Sets this channel's skip days.
		/// </summary>
		/// <param name="days">this channel's skip days</param>
		public void SetSkipDays(string days) { SetValue(SKIPDAYS, days); }
		/// <summary>
		/// Sets this channel's skip hours.
		/// </summary>
		/// <param name="hours">this channel's skip hours</param>
		public void SetSkipHours(string hours) { SetValue(SKIPHOURS, hours); }
		/// <summary>
		/// Sets this channel's text input description.
		/// </summary>
		/// <param name="txtDesc">this channel's text input description</param>
		public void SetTextInputDescription(string txtDesc) { SetValue(TEXTINPUT_DESCRIPTION, txtDesc); }
		/// <summary>
		/// Sets this channel's text input link.
		/// </summary>
		/// <param name="txtLink">this channel's text input link URL</param>
		public void SetTextInputLink(string txtLink) { SetValue(TEXTINPUT_LINK, txtLink); }
		/// <summary>
		/// Sets this channel's text input name.
		/// </summary>
		/// <param name="txtName">this channel's text input name</param>
		public void SetTextInputName(string txtName) { SetValue(TEXTINPUT_NAME, txtName); }
		/// <summary>
		/// Sets this channel's text input title.
		/// </summary>
		/// <param name="txtTitle">this channel's text input title</param>
		public void SetTextInputTitle(string txtTitle) { SetValue(TEXTINPUT_TITLE, txtTitle); }
		/// <summary>
		/// Sets this channel's title.
		/// </summary>
		/// <param name="title">this channel's title</param>
		public void SetTitle(string title) { SetValue(TITLE, title); }
		/// <summary>
		/// Sets this channel's TTL.
		/// </summary>
		/// <param name="ttl">this channel's TTL</param>
		public void SetTtl(string ttl) { SetValue(TTL, ttl); }
		/// <summary>
		/// Sets this channel's WebMaster.
		/// </summary>
		/// <param name="webMaster">this channel's WebMaster e-mail address</param>
		public void SetWebMaster(string webMaster) { SetValue(WEBMASTER, webMaster); }

		/// <summary>
		/// Writes the image node to the buffer when title, URL and link are set.
		/// </summary>
		/// <param name="sb">the builder to add new nodes into</param>
		public void WriteImage(TextBuilder sb) {
			// The image block is written only when title, URL and link are all non-empty;
			// description, height and width are optional.
			if(!((GetImageTitle().Length==0  ||  GetImageUrl().Length==0  ||  GetImageLink().Length==0))) {
				// Values are escaped before they are appended, so markup in them is written as text.
				sb.Append("<image>\r\n"+
						"<title>"+Escape(GetImageTitle(), false)+"</title>\r\n");
				sb.Append("<url>"+Escape(GetImageUrl(), false)+"</url>\r\n");
				sb.Append("<link>"+Escape(GetImageLink(), false)+"</link>\r\n");
				if(GetImageDescription().Length>0) {
					sb.Append("<description>"+Escape(GetImageDescription(), false)+"</description>\r\n");
				}
				if(GetImageHeight().Length>0) {
					sb.Append("<height>"+Escape(GetImageHeight(), false)+"</height>\r\n");
				}
				if(GetImageWidth().Length>0) {
					sb.Append("<width>"+Escape(GetImageWidth(), false)+"</width>\r\n");
				}
				sb.Append("</image>\r\n");
			}
		}

		public void WriteTextInput(TextBuilder sb) {
			// The text input block needs all four fields non-empty, or nothing is written.
			if(!((GetTextInputDescription().Length==0  ||  GetTextInputLink().Length==0  || GetTextInputName().Length==0 ||
				GetTextInputTitle().Length==0))) {
				// The element is written in lowercase as textinput, though values are addressed as
				// textInput.
				sb.Append("<textinput>\r\n"+
						"<description>"+Escape(GetTextInputDescription(), false)+"</description>\r\n");
				sb.Append("<link>"+Escape(GetTextInputLink(), false)+"</link>\r\n");
				sb.Append("<name>"+Escape(GetTextInputName(), false)+"</name>\r\n");
				sb.Append("<title>"+Escape(GetTextInputTitle(), false)+"</title>\r\n</textinput>\r\n");
			}
		}

		/// <summary>
		/// The copy starts from a new Channel, so it also carries the default generator and docs
		/// before the children are added.
		/// </summary>
		public override object Clone3() {
			Channel ec = new Channel();
            for (int i=0;i<GetCount();i++) {
				// Cloneable children are deep copied; any other child is shared with the original.
				if (GetItem(i) is ICloneable){
					ec.Add(((FeedElement)GetItem(i)).Clone());
				} else {
					ec.Add(GetItem(i));
				}
			}
			return ec;
		}
	}
}
