/*
 * Three form encodings: URL is 0, multipart is 1 and query string is 2.
 */
namespace nsoftware.IPWorks {
public enum WebformEncodings {
  encURLEncoding
, encMultipartFormData
, encQueryString
}
}
