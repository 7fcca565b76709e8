using System.Collections.Generic;
using nsoftware.BribeNex;
using Xunit;

namespace nsoftware.IPWorks.Tests
{
	public class MimeTests
	{
		/// <summary>
		/// Encodes two parts, then decodes the result in a new component, with the headers given
		/// apart or inside the message.
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void DecodesWhatItEncodes(bool headersInMessage)
		{
			Mime encoder = new Mime();
			encoder.Parts.Add(new MIMEPart { ContentType = "text/plain", DecodedString = "first part" });
			encoder.Parts.Add(new MIMEPart { ContentType = "application/json", DecodedString = "{\"second\":2}" });
			encoder.EncodeToString();

			Mime decoder = new Mime();
			var contentTypes = new List<string>();
			decoder.OnHeader += (sender, e) => { if (e.Field == "Content-Type") contentTypes.Add(e.PartIndex + " " + e.Value); };
			if (headersInMessage)
			{
				decoder.Message = encoder.MessageHeadersString + encoder.Message;
			}
			else
			{
				decoder.MessageHeadersString = encoder.MessageHeadersString;
				decoder.Message = encoder.Message;
			}
			decoder.DecodeFromString();

			Assert.Equal(encoder.Boundary, decoder.Boundary);
			Assert.Equal(2, decoder.Parts.Count);
			Assert.Equal("text/plain", decoder.Parts[0].ContentType);
			Assert.Equal("first part", decoder.Parts[0].DecodedString);
			Assert.Equal("application/json", decoder.Parts[1].ContentType);
			Assert.Equal("{\"second\":2}", decoder.Parts[1].DecodedString);
			Assert.Equal(new[] { "0 text/plain", "1 application/json" }, contentTypes.GetRange(contentTypes.Count - 2, 2));
		}
	}
}
