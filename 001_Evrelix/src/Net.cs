using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Evrelix
{
	/// <summary>
	/// Contains HTTP networking methods.
	/// </summary>
	public class Net
	{
		/// <summary>
		/// Downloads a file from a specified web address.
		/// </summary>
		/// <param name="uri">The web address to download the string from.</param>
		/// <param name="filename">The filepath to download to.</param>
		/// <param name="cookies">The cookies to use.  Can be null.</param>
		/// <param name="requestTimeout">The request timeout in milliseconds.</param>
		/// <param name="downloadTimeout">The download timeout in milliseconds.</param>
		/// <param name="overwrite">Whether or not overwrite existing files.</param>
		/// <param name="minSize">The minimum file size allowed to download in bytes.</param>
		/// <param name="maxSize">The maximum file size allowed to download in bytes.</param>
		/// <param name="allowRedirect">Whether or not to allow HTTP redirects.</param>
		/// <param name="userAgent">The user-agent string to use.</param>
		/// <param name="responseUri">The response URI on success.</param>
		/// <returns></returns>
		/// <remarks>
		/// The filepath is created automatically if it doesn't exist.
		/// </remarks>
		public static bool DownloadFile(string uri, string filename, CookieContainer cookies, int requestTimeout,
			int downloadTimeout, bool overwrite, long minSize, long maxSize, bool allowRedirect, string userAgent, out string responseUri)
		{
			if (String.IsNullOrEmpty(uri)) { throw new ArgumentException("uri is null or empty."); }
			if (String.IsNullOrEmpty(filename)) { throw new ArgumentException("filename is null or empty."); }

			bool returnValue = false;
			responseUri = String.Empty;
			if (uri == string.Empty) { return returnValue; }
			if (String.IsNullOrEmpty(userAgent)) { userAgent = UserAgentString; }

			// delete destination file if requested
			if (File.Exists(filename))
			{
				// When overwrite is false, an existing file makes the method return false before
				// any network traffic. When overwrite is true, the old file is removed before the
				// request is sent, so a later failure leaves no file at that path rather than the
				// previous copy.
				if (!overwrite) { return returnValue; }
				File.Delete(filename);
			}

			// make sure the destination folder exists
			Evrelix.IO.CreateFolder(Path.GetDirectoryName(filename));

			HttpWebRequest webRequest = null;
			HttpWebResponse webResponse = null;
			FileStream fileStream = null;
			BinaryReader webReader = null;
			try
			{
				// create web request
				webRequest = (HttpWebRequest)WebRequest.Create(uri);
				// Every request in this class sends the target address as its own Referer, along
				// with the caller's user agent or UserAgentString.
				webRequest.UserAgent = userAgent;
				webRequest.Referer = uri;
				// Timeout covers GetResponse (connecting and headers). ReadWriteTimeout covers
				// each read of the body stream. Both are in milliseconds.
				webRequest.Timeout = requestTimeout;
				webRequest.ReadWriteTimeout = downloadTimeout;
				// The current Windows user's credentials are never offered to the server.
				webRequest.UseDefaultCredentials = false;
				webRequest.KeepAlive = true;
				webRequest.AllowAutoRedirect = allowRedirect;

				// set the authentication cookie
				if (cookies != null && cookies.Count > 0)
				{
					webRequest.CookieContainer = cookies;
				}

				// get web stream and make sure it's OK
				webResponse = (HttpWebResponse)webRequest.GetResponse();
				if (webResponse != null)
				{
					// page not found, may have been removed, so don't download
					if (webResponse.StatusCode == HttpStatusCode.NotFound)
					{
						webResponse.Close();
						return returnValue;
					}

					// get the final response URI after potentially jumping through a shortening URL hop
					responseUri = webResponse.ResponseUri.AbsoluteUri;

					// check the content length before waiting on a download
					if (webResponse.ContentLength > 0)
					{
						// Both bounds are inclusive. A body of exactly minSize or exactly maxSize
						// bytes is accepted.
						if (webResponse.ContentLength < minSize || webResponse.ContentLength > maxSize)
						{
							webResponse.Close();
							return returnValue;
						}
					}

					// open input and output streams with request buffer
					webReader = new BinaryReader(webResponse.GetResponseStream());
					// FileMode.Create truncates any file that appeared at this path after the
					// delete above.
					fileStream = new FileStream(filename, FileMode.Create);

					// download file in bytes...slower, but progress bar works well
					byte[] webBuffer = new byte[4096];
					int downloadedSize = 0;
					int length = webReader.Read(webBuffer, 0, 4096);
					while (length > 0)
					{
						// write bytes from web buffer to file stream, then read from web reader again to see if data remains
						fileStream.Write(webBuffer, 0, length);
						// checked() makes the running total throw OverflowException once it passes
						// int.MaxValue (about 2 GB) instead of wrapping to a negative number. The
						// catch below absorbs that exception, so an oversized stream ends with a
						// false return rather than a corrupt count.
						downloadedSize = checked(downloadedSize + length);

						// abort if the requested file is greater than the max size...crude but effective if content length isn't used
						if (webResponse.ContentLength == -1 && downloadedSize >= maxSize)
						{
							// Aborting the request drops the connection so the rest of the body is
							// not read. The download fails, and the catch removes the bytes
							// already written.
							webRequest.Abort();
							throw new IOException("'" + uri + "' is larger than maxSize.");
						}
						
						length = webReader.Read(webBuffer, 0, 4096);
					}
					webReader = null;

					// close and clean up	
					fileStream.Flush();
					fileStream.Close();
					fileStream.Dispose();
					webResponse.Close();
				}

				// file downloaded!
				returnValue = true;
			}
			catch
			{
				// Aborting releases the pending connection so a kept-alive socket is not left
				// half-read.
				if (webRequest != null) { webRequest.Abort(); }
				// A download cut short leaves no partial file at the target path.
				if (fileStream != null)
				{
					fileStream.Close();
					fileStream = null;
					File.Delete(filename);
				}
			}
			finally
			{
				webRequest = null;

				if (webResponse != null)
				{
					webResponse.Close();
					webResponse = null;
				}

				webReader = null;
				if (fileStream != null)
				{
					fileStream.Close();
					fileStream.Dispose();
					fileStream = null;
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Downloads a file from a specified web address.
		/// </summary>
		/// <param name="worker">A reference to the BackgroundWorker.</param>
		/// <param name="uri">The web address to download the string from.</param>
		/// <param name="filename">The filepath to download to.</param>
		/// <param name="requestTimeout">The request timeout in milliseconds.</param>
		/// <param name="downloadTimeout">The download timeout in milliseconds.</param>
		/// <param name="overwrite">Whether or not overwrite existing files.</param>
		/// <param name="minSize">The minimum file size allowed to download in bytes.</param>
		/// <param name="maxSize">The maximum file size allowed to download in bytes.</param>
		/// <param name="allowRedirect">Whether or not to allow HTTP redirects.</param>
		/// <param name="userAgent">The user-agent string to use.</param>
		/// <param name="responseUri">The response URI on success.</param>
		/// <returns></returns>
		/// <remarks>
		/// The filepath is created automatically if it doesn't exist.
		/// </remarks>
		public static bool DownloadFile(BackgroundWorker worker, string uri, string filename, int requestTimeout, int downloadTimeout,
			bool overwrite, long minSize, long maxSize, bool allowRedirect, string userAgent, out string responseUri)
		{
			// This overload reports progress, so the worker must have WorkerReportsProgress
			// enabled or ReportProgress throws. That exception is swallowed by the catch and the
			// download returns false.
			if (worker == null) { throw new ArgumentNullException("worker"); }
			if (String.IsNullOrEmpty(uri)) { throw new ArgumentException("uri is null or empty."); }
			if (String.IsNullOrEmpty(filename)) { throw new ArgumentException("filename is null or empty."); }

			bool returnValue = false;
			responseUri = String.Empty;
			if (uri == string.Empty) { return returnValue; }
			if (String.IsNullOrEmpty(userAgent)) { userAgent = UserAgentString; }

			// delete destination file if requested
			if (File.Exists(filename))
			{
				if (!overwrite) { return returnValue; }
				File.Delete(filename);
			}

			// make sure the destination folder exists
			Evrelix.IO.CreateFolder(Path.GetDirectoryName(filename));

			HttpWebRequest webRequest = null;
			HttpWebResponse webResponse = null;
			FileStream fileStream = null;
			BinaryReader webReader = null;
			try
			{
				// create web request
				webRequest = (HttpWebRequest)WebRequest.Create(uri);
				webRequest.UserAgent = userAgent;
				webRequest.Referer = uri;
				webRequest.Timeout = requestTimeout;
				webRequest.ReadWriteTimeout = downloadTimeout;
				webRequest.UseDefaultCredentials = false;
				webRequest.KeepAlive = true;
				webRequest.AllowAutoRedirect = allowRedirect;

				// get web stream and make sure it's OK
				webResponse = (HttpWebResponse)webRequest.GetResponse();
				if (webResponse != null)
				{
					// page not found, may have been removed, so don't download
					if (webResponse.StatusCode == HttpStatusCode.NotFound)
					{
						webResponse.Close();
						return returnValue;
					}

					// get the final response URI after potentially jumping through a shortening URL hop
					responseUri = webResponse.ResponseUri.AbsoluteUri;

					// check the content length before waiting on a download
					if (webResponse.ContentLength > 0)
					{
						// Same inclusive size gate as the first overload. It is skipped when the
						// length is 0 or unknown.
						if (webResponse.ContentLength < minSize || webResponse.ContentLength > maxSize)
						{
							webResponse.Close();
							return returnValue;
						}
					}

					// open input and output streams with request buffer
					webReader = new BinaryReader(webResponse.GetResponseStream());
					fileStream = new FileStream(filename, FileMode.Create);

					// download file in bytes...slower, but progress bar works well
					byte[] webBuffer = new byte[4096];
					int downloadedSize = 0;
					int length = webReader.Read(webBuffer, 0, 4096);
					while (length > 0)
					{
						// write bytes from web buffer to file stream, then read from web reader again to see if data remains
						fileStream.Write(webBuffer, 0, length);
						// See the overflow note on the first overload: past int.MaxValue bytes
						// this throws and the method returns false.
						downloadedSize = checked(downloadedSize + length);

						// abort if the requested file is greater than the max size...crude but effective if content length isn't used
						if (webResponse.ContentLength == -1 && downloadedSize >= maxSize)
						{
							webRequest.Abort();
							throw new IOException("'" + uri + "' is larger than maxSize.");
						}

						// send the download progress back to the UI as a DownloadProgressInfo object
						DownloadProgressInfo progressInfo = new Net.DownloadProgressInfo(uri, filename, downloadedSize, webResponse.ContentLength);
						// The percentage passed to ReportProgress comes from DownloadProgressInfo.
						// For a known length it runs from 0 to 100 in whole steps.
						worker.ReportProgress(progressInfo.PercentComplete, progressInfo);
						
						length = webReader.Read(webBuffer, 0, 4096);
					}
					webReader = null;

					// close and clean up	
					fileStream.Flush();
					fileStream.Close();
					fileStream.Dispose();
					webResponse.Close();
				}

				// file downloaded!
				returnValue = true;
			}
			catch
			{
				if (webRequest != null) { webRequest.Abort(); }
				// A download cut short leaves no partial file at the target path.
				if (fileStream != null)
				{
					fileStream.Close();
					fileStream = null;
					File.Delete(filename);
				}
			}
			finally
			{
				webRequest = null;

				if (webResponse != null)
				{
					webResponse.Close();
					webResponse = null;
				}

				webReader = null;
				if (fileStream != null)
				{
					fileStream.Close();
					fileStream.Dispose();
					fileStream = null;
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Downloads a file from a specified web address.
		/// </summary>
		/// <param name="uri">The web address to download the string from.</param>
		/// <param name="requestTimeout">The request timeout in milliseconds.</param>
		/// <param name="downloadTimeout">The download timeout in milliseconds.</param>
		/// <param name="allowRedirect">Whether or not to allow HTTP redirects.</param>
		/// <param name="userAgent">The user-agent string to use.</param>
		/// <param name="responseUri">The response URI on success.</param>
		/// <returns></returns>
		public static string DownloadString(string uri, int requestTimeout, int downloadTimeout, bool allowRedirect, string userAgent, out string responseUri)
		{
			if (String.IsNullOrEmpty(uri)) { throw new ArgumentException("uri is null or empty."); }
			if (String.IsNullOrEmpty(userAgent)) { userAgent = UserAgentString; }

			HttpWebRequest webRequest = null;
			HttpWebResponse webResponse = null;
			string returnValue = String.Empty;
			responseUri = String.Empty;
			
			try
			{
				// create web request
				webRequest = (HttpWebRequest)WebRequest.Create(uri);
				webRequest.UserAgent = userAgent;
				webRequest.Referer = uri;
				webRequest.Timeout = requestTimeout;
				webRequest.ReadWriteTimeout = downloadTimeout;
				webRequest.UseDefaultCredentials = false;
				webRequest.KeepAlive = true;
				webRequest.AllowAutoRedirect = allowRedirect;

				// get web stream and make sure it's OK
				webResponse = (HttpWebResponse)webRequest.GetResponse();
				if (webResponse != null)
				{
					// StreamReader without an encoding argument decodes as UTF-8 (switching only
					// when the body starts with a byte order mark), whatever charset the server
					// declares.
					StreamReader streamReader = new StreamReader(webResponse.GetResponseStream());
					returnValue = streamReader.ReadToEnd();
					// The response URI is read only after the whole body has been read, so a
					// failure during the read leaves responseUri empty.
					responseUri = webResponse.ResponseUri.AbsoluteUri;
					webResponse.Close();
					webResponse = null;
				}

				// An empty string is returned both for a real empty body and for any failure, so
				// callers cannot tell the two apart.
				return returnValue;
			}
			catch
			{
				if (webRequest != null) { webRequest.Abort(); }
				// All exceptions, including HTTP error statuses raised as WebException, collapse
				// to String.Empty here.
				return String.Empty;
			}
			finally
			{
				webRequest = null;
				if (webResponse != null)
				{
					webResponse.Close();
					webResponse = null;
				}
			}
		}

		/// <summary>
		/// Downloads a file from a specified web address using HTTP POST method.
		/// </summary>
		/// <param name="uri">The web address to download the string from.</param>
		/// <param name="requestTimeout">The request timeout in milliseconds.</param>
		/// <param name="downloadTimeout">The download timeout in milliseconds.</param>
		/// <param name="allowRedirect">Whether or not to allow HTTP redirects.</param>
		/// <param name="cookies">The cookies to use.</param>
		/// <param name="userAgent">The user-agent string to use.</param>
		/// <param name="responseUri">The response URI on success.</param>
		/// <returns></returns>
		public static string DownloadString(string uri, int requestTimeout, int downloadTimeout, bool allowRedirect, CookieContainer cookies,
			string userAgent, out string responseUri)
		{
			if (String.IsNullOrEmpty(uri)) { throw new ArgumentException("uri is null or empty."); }
			if (String.IsNullOrEmpty(userAgent)) { userAgent = UserAgentString; }

			HttpWebRequest webRequest = null;
			HttpWebResponse webResponse = null;
			string returnValue = String.Empty;
			responseUri = String.Empty;
			
			try
			{
				// create web request
				webRequest = (HttpWebRequest)WebRequest.Create(uri);
				webRequest.UserAgent = userAgent;
				webRequest.Referer = uri;
				webRequest.Timeout = requestTimeout;
				webRequest.ReadWriteTimeout = downloadTimeout;
				webRequest.UseDefaultCredentials = false;
				webRequest.KeepAlive = true;
				webRequest.AllowAutoRedirect = allowRedirect;

				// set the authentication cookie
				if (cookies != null && cookies.Count > 0)
				{
					webRequest.CookieContainer = cookies;
				}

				// get web stream and make sure it's OK
				webResponse = (HttpWebResponse)webRequest.GetResponse();
				if (webResponse != null)
				{
					StreamReader streamReader = new StreamReader(webResponse.GetResponseStream());
					// The body is decoded as UTF-8 unless a byte order mark says otherwise.
					returnValue = streamReader.ReadToEnd();
					responseUri = webResponse.ResponseUri.AbsoluteUri;
					webResponse.Close();
					webResponse = null;
				}

				return returnValue;
			}
			catch
			{
				if (webRequest != null) { webRequest.Abort(); }
				// Any failure returns String.Empty. The PayPal callers pass that on to response
				// constructors, which throw ArgumentException for an empty string.
				return String.Empty;
			}
			finally
			{
				webRequest = null;
				if (webResponse != null)
				{
					webResponse.Close();
					webResponse = null;
				}
			}
		}

		/// <summary>
		/// Downloads a file from a specified web address using HTTP POST method.
		/// </summary>
		/// <param name="uri">The web address to download the string from.</param>
		/// <param name="requestTimeout">The request timeout in milliseconds.</param>
		/// <param name="downloadTimeout">The download timeout in milliseconds.</param>
		/// <param name="allowRedirect">Whether or not to allow HTTP redirects.</param>
		/// <param name="userAgent">The user-agent string to use.</param>
		/// <param name="method">The HTTP method to use, either "GET" or "POST".</param>
		/// <param name="values">The name value pairs to include in the POST header.</param>
		/// <param name="responseUri">The response URI on success.</param>
		/// <returns></returns>
		public static string DownloadString(string uri, int requestTimeout, int downloadTimeout, bool allowRedirect, string userAgent,
			string method, Collections.AttributesList values, out string responseUri)
		{
			if (String.IsNullOrEmpty(uri)) { throw new ArgumentException("uri is null or empty."); }
			if (String.IsNullOrEmpty(userAgent)) { userAgent = UserAgentString; }

			HttpWebRequest webRequest = null;
			HttpWebResponse webResponse = null;
			string returnValue = String.Empty;
			responseUri = String.Empty;
			
			// The method name is upper-cased so "post" or "Get" select the same branches and HTTP
			// verb as "POST" or "GET".
			method = method.ToUpperInvariant();
			try
			{
				// create web request
				if (method == "GET")
				{
					// For GET, the pairs are joined with "&" and appended after "?".
					webRequest = (HttpWebRequest)WebRequest.Create(uri + "?" + values.ToString("&"));
				}
				else
				{
					webRequest = (HttpWebRequest)WebRequest.Create(uri);
				}

				// Method is set after Create and before the request stream is opened, because the
				// verb cannot change once the stream exists.
				webRequest.Method = method;
				webRequest.UserAgent = userAgent;
				webRequest.Referer = uri;
				webRequest.Timeout = requestTimeout;
				webRequest.ReadWriteTimeout = downloadTimeout;
				webRequest.UseDefaultCredentials = false;
				webRequest.KeepAlive = true;
				webRequest.AllowAutoRedirect = allowRedirect;

				// write POST data to http request; a GET carries its pairs in the query string
				if (method != "GET")
				{
					StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
					streamWriter.Write(values.ToString("&"));
					// Closing the writer completes the body before GetResponse is called. Calling
					// GetResponse with the stream still open would leave the request unfinished.
					streamWriter.Close();
				}

				// get web stream and make sure it's OK
				webResponse = (HttpWebResponse)webRequest.GetResponse();
				if (webResponse != null)
				{
					StreamReader streamReader = new StreamReader(webResponse.GetResponseStream());
					// The response text is returned exactly as received. The PayPal callers
					// URL-decode it (all except SetExpressCheckout).
					returnValue = streamReader.ReadToEnd();
					responseUri = webResponse.ResponseUri.AbsoluteUri;
					webResponse.Close();
					webResponse = null;
				}
				return returnValue;
			}
			catch
			{
				if (webRequest != null) { webRequest.Abort(); }
				// Every failure maps to String.Empty, the same as in the other overloads.
				return String.Empty;
			}
			finally
			{
				webRequest = null;
				if (webResponse != null)
				{
					webResponse.Close();
					webResponse = null;
				}
			}
		}

		/// <summary>
		/// Gets the path part of an absolute or relative URL.
		/// </summary>
		/// <param name="uri">The web address to convert.</param>
		/// <returns></returns>
		public static string GetUrlPath(string uri)
		{
			if (String.IsNullOrEmpty(uri)) { throw new ArgumentException("uri is null or empty."); }

			// we're already at the last char of the URI
			if (uri.EndsWith("/"))
			{
				// http://www.domain.net/
				return uri;
			}

			// the URI is not a full path, so no need to parse anything out
			if (!uri.Contains("/"))
			{
				// www.domain.net
				return uri;
			}

			// get the path portion of the URL in one statement
			return uri.Substring(0, uri.LastIndexOf("/") + 1);
		}

		/// <summary>
		/// Gets an HTTP status code for a specified web address.
		/// </summary>
		/// <param name="uri">The web address to verify.</param>
		/// <param name="requestTimeout">The request timeout in milliseconds.</param>
		/// <param name="downloadTimeout">The download timeout in milliseconds.</param>
		/// <param name="allowRedirect">Whether or not to allow HTTP redirects.</param>
		/// <param name="userAgent">The user-agent string to use.</param>
		/// <param name="responseUri">The response URI on success.</param>
		/// <returns></returns>
		public static HttpStatusCode GetUrlStatus(string uri, int requestTimeout, int downloadTimeout, bool allowRedirect, string userAgent,
			out string responseUri)
		{
			if (String.IsNullOrEmpty(uri)) { throw new ArgumentException("uri is null or empty."); }
			if (String.IsNullOrEmpty(userAgent)) { userAgent = UserAgentString; }

			HttpWebRequest webRequest = null;
			HttpWebResponse webResponse = null;
			responseUri = String.Empty;
			// NotFound is the default result, so any failure yields NotFound: a DNS error, a
			// timeout, a refused connection, or an HTTP error raised as an exception. A caller
			// cannot tell "missing" from "unreachable".
			HttpStatusCode statusCode = HttpStatusCode.NotFound;

			try
			{
				// create web request
				webRequest = (HttpWebRequest)WebRequest.Create(uri);
				webRequest.UserAgent = userAgent;
				webRequest.Referer = uri;
				webRequest.Timeout = requestTimeout;
				webRequest.ReadWriteTimeout = downloadTimeout;
				webRequest.UseDefaultCredentials = false;
				// KeepAlive is off because only the status line is wanted. The connection is not
				// kept for reuse after this check.
				webRequest.KeepAlive = false;
				webRequest.AllowAutoRedirect = allowRedirect;
				// No body is read. The response is closed as soon as the status code is copied.
				webResponse = (HttpWebResponse)webRequest.GetResponse();
				if (webResponse != null)
				{
					statusCode = webResponse.StatusCode;
					responseUri = webResponse.ResponseUri.AbsoluteUri;
					webResponse.Close();
					webResponse = null;
				}

				return statusCode;
			}
			catch
			{
				// A WebException that carries a response is not inspected. Statuses such as 500 or
				// 403 also come back as NotFound.
				return statusCode;
			}
			finally
			{
				webRequest = null;
				if (webResponse != null)
				{
					webResponse.Close();
					webResponse = null;
				}
			}
		}

		/// <summary>
		/// Parses an HTML attribute value.
		/// </summary>
		/// <param name="content">The full HTML content to parse.</param>
		/// <param name="attributes">The HTML attributes to parse.</param>
		/// <param name="attributeValues">The HTML attribute values to search for.</param>
		/// <param name="ignoreText">The HTML text to ignore during parsing.</param>
		/// <param name="ignoreEndText">The HTML text starting from the end of an attribute value to ignore during parsing.</param>
		/// <returns></returns>
		/// <remarks>Searching is case insensitive and HTML attributes with single quotes are converted to have them
		/// use double quotes instead.  Ex: href='...' will become href="..."
		/// 
		/// An empty attributeValues parameter will not ignore results, but would be more efficient to use this method directly.</remarks>
		public static List<string> ParseHtmlAttributes(string content, string[] attributes, string[] attributeValues,
			string[] ignoreText, string[] ignoreEndText)
		{
			if (String.IsNullOrEmpty(content)) { throw new ArgumentException("content is null or empty."); }
			// attributes and attributeValues must each hold at least one entry. The ignore arrays
			// may be empty but must not be null.
			if (attributes.Length == 0) { throw new ArgumentOutOfRangeException("attributes.Length is zero."); }
			if (attributeValues.Length == 0) { throw new ArgumentOutOfRangeException("attributeValues.Length is zero."); }
			if (ignoreText == null) { throw new ArgumentNullException("ignoreText"); }
			if (ignoreEndText == null) { throw new ArgumentNullException("ignoreEndText"); }

			List<string> attributeList = new List<string>();

			// check the page is valid
			if (String.IsNullOrEmpty(content)) { return attributeList; }

			// walk the list of attributes to parse in the HTML page
			content = content.Replace('\'', '"');
			for (int attributeIndex = 0; attributeIndex < attributes.Length; attributeIndex++)
			{
				// see if an attribute exists
				string attribute = attributes[attributeIndex] + "=\"";
				// The name match ignores case, so HREF=" and href=" are both found.
				int attributeStart = content.IndexOf(attribute, StringComparison.InvariantCultureIgnoreCase);
				while (attributeStart != -1)
				{
					// get the next part of the value inside quotes, by move forward the attributes length...
					int attributeEnd = content.IndexOf("\"", attributeStart + attribute.Length, StringComparison.InvariantCultureIgnoreCase);
					if (attributeEnd != -1)
					{
						// remove empty spaces around attribute...just used to track "empty" strings
						string attributeValue = content.Substring(attributeStart + attribute.Length,
							attributeEnd - attributeStart - attribute.Length).Trim();

						// look for ignore patterns
						for (int ignoreTextIndex = 0; ignoreTextIndex < ignoreText.Length; ignoreTextIndex++)
						{
							// The ignore tests use ordinal, case-sensitive Contains and EndsWith,
							// unlike the case-insensitive attribute search. Example: an ignoreText
							// entry of "mailto:" does not drop "MAILTO:x".
							if (attributeValue.Contains(ignoreText[ignoreTextIndex]))
							{
								attributeValue = String.Empty;
								break;
							}
						}
						for (int ignoreEndTextIndex = 0; ignoreEndTextIndex < ignoreEndText.Length; ignoreEndTextIndex++)
						{
							// ignoreEndText entries are matched as suffixes. Example: the entry
							// ".jpg" drops "img/a.jpg" but keeps "a.jpg?x=1".
							if (attributeValue.EndsWith(ignoreEndText[ignoreEndTextIndex]))
							{
								attributeValue = String.Empty;
								break;
							}
						}

						// see if extracted value contains any of the attribute value strings
						if (attributeValue != String.Empty)
						{
							// assume no values found unless something happens
							int valuesFound = 0;
							for (int valuesIndex = 0; valuesIndex < attributeValues.Length; valuesIndex++)
							{
								if (attributeValue.Contains(attributeValues[valuesIndex])) { valuesFound++; }
							}
							if (valuesFound == 0) { attributeValue = String.Empty; }
						}

						// send to caller, continue searching
						if (attributeValue != String.Empty) { attributeList.Add(attributeValue); }
						// Searching resumes after the closing quote, so a value that itself
						// contains the attribute text is not matched again.
						attributeStart = content.IndexOf(attribute, attributeEnd + 1, StringComparison.InvariantCultureIgnoreCase);
					}
					else
					{
						break;
					}
				}
			}

			return attributeList;
		}

		/// <summary>
		/// Parses an HTML page for links.
		/// </summary>
		/// <param name="startUriPaths">The matching uri path.</param>
		/// <param name="uri">The initial URI path with "/" or full path at the end.</param>
		/// <param name="content">The page HTML content to parse.</param>
		/// <param name="attributes">The HTML attributes to parse.</param>
		/// <param name="attributeValues">The HTML attribute values to search for.</param>
		/// <param name="ignoreText">The HTML text to ignore during parsing.</param>
		/// <param name="ignoreEndText">The HTML text starting from the end of an attribute value to ignore during parsing.</param>
		/// <param name="maxDepth">The maximum depth to descend.  Use 0 to disable.</param>
		/// <param name="maxHeight">The maximum height to ascend.  Use 0 to disable.</param>
		/// <returns></returns>
		/// <remarks>Searching is case insensitive and HTML attributes with single quotes are converted to have them
		/// use double quotes instead.  Ex: href='...' will become href="..."</remarks>
		public static List<string> ParseHtmlPage(List<string> startUriPaths, string uri, string content, string[] attributes,
			string[] attributeValues, string[] ignoreText, string[] ignoreEndText, int maxDepth, int maxHeight)
		{
			// parse and populate page links
			List<string> pageLinks = Net.ParseHtmlAttributes(content, attributes, attributeValues, ignoreText, ignoreEndText);
			for (int linkIndex = 0; linkIndex < pageLinks.Count; linkIndex++)
			{
				// get the link
				string pageLink = pageLinks[linkIndex];
				// The slot is emptied first and refilled only when the link passes every test
				// below. Rejected links are thereby marked for removal by the cleanup loop.
				pageLinks[linkIndex] = String.Empty;

				// remove beginning slashes
				while (pageLink.StartsWith("/", StringComparison.InvariantCultureIgnoreCase))
				{
					pageLink = pageLink.Remove(0, 1);
				}

				// if this isn't a full URL, make it one
				if (!pageLink.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
				{
					// The Uri constructors throw UriFormatException for a base or link they cannot
					// parse. Nothing here catches that, so one bad link aborts the whole page.
					Uri currentPage = new Uri(Net.GetUrlPath(uri));
					Uri nextPage = new Uri(currentPage, pageLink);
					pageLink = nextPage.AbsoluteUri;
					currentPage = null;
					nextPage = null;
				}

				// find the matching start path
				string uriPath = String.Empty;
				// The first start path that prefixes the link wins, so the order of startUriPaths
				// matters when paths overlap. This test is case-sensitive. A link that matches no
				// start path stays empty and is removed.
				for (int startUriIndex = 0; startUriIndex < startUriPaths.Count; startUriIndex++)
				{
					if (pageLink.StartsWith(startUriPaths[startUriIndex]))
					{
						uriPath = startUriPaths[startUriIndex];
						break;
					}
				}

				// check maximum depth
				int currentHeight = 1;
				if (uriPath != String.Empty)
				{
					// check that the page links don't exceed maxDepth
					if (maxDepth > 0)
					{
						for (int index = Net.GetUrlPath(uriPath).Length; index < pageLink.Length; index++)
						{
							if (pageLink[index] == '/')
							{
								// count the number of "/" after index "http://", "ftp://" to determine the current height
								currentHeight++;
							}
						}
					}

					// add page to output if maxDepth is disabled or the link's depth below its matching path doesn't exceed it
					if (maxDepth == 0 || currentHeight <= maxDepth)
					{
						pageLinks[linkIndex] = pageLink;
					}
				}
			}

			// trim list to size, removing empty links
			for (int linkIndex = pageLinks.Count - 1; linkIndex >= 0; linkIndex--)
			{
				if (String.IsNullOrEmpty(pageLinks[linkIndex]))
				{
					pageLinks.RemoveAt(linkIndex);
				}
			}

			// add default page link for verification
			pageLinks.Insert(0, uri);
			return pageLinks;
		}

		/// <summary>
		/// The default user-agent string used for requests.
		/// </summary>
		public static string UserAgentString = "Mozilla/4.0 (compatible; MSIE 7.0; Win32)";

		/// <summary>
		/// A concrete implementation of a DownloadProgressInfo object.
		/// </summary>
		public sealed class DownloadProgressInfo
		{
			/// <summary>
			/// Gets the number of bytes downloaded.
			/// </summary>
			public long BytesDownloaded { get { return _bytesDownloaded; } }
			private long _bytesDownloaded;

			/// <summary>
			/// The file name being downloaded.
			/// </summary>
			public string Filename { get { return _filename; } }
			private string _filename = string.Empty;

			/// <summary>
			/// Gets the size of the file being downloaded in bytes.
			/// </summary>
			public long FileSizeBytes { get { return _fileSizeBytes; } }
			private long _fileSizeBytes;

			/// <summary>
			/// Gets a percentage representation of the file downloaded.
			/// </summary>
			public int PercentComplete { get { return _percentComplete; } }
			private int _percentComplete;

			/// <summary>
			/// Gets the URL with the file being downloaded.
			/// </summary>
			public string Url { get { return _url; } }
			private string _url = string.Empty;

			/// <summary>
			/// Initializes a DownloadProgressInfo object with specified values.
			/// </summary>
			/// <param name="url">The url.</param>
			/// <param name="filename">The filename.</param>
			/// <param name="bytesDownloaded">The number of bytes downloaded.</param>
			/// <param name="fileSizeBytes">The file size in bytes.</param>
			public DownloadProgressInfo(string url, string filename, long bytesDownloaded, long fileSizeBytes)
			{
				if (String.IsNullOrEmpty(url)) { throw new ArgumentException("url is null or empty."); }
				if (String.IsNullOrEmpty(filename)) { throw new ArgumentException("filename is null or empty."); }

				_url = url;
				_filename = filename;
				_bytesDownloaded = bytesDownloaded;
				_fileSizeBytes = fileSizeBytes;
				// A size of 0 or -1 (unknown length) gives 0 percent instead of dividing by zero.
				if (_fileSizeBytes > 0)
				{
					// Example: 2048 of 8192 bytes gives 0.25 * 100 = 25. Convert.ToInt32 rounds
					// halves to the nearest even number, so 0.5% reports 0 and 1.5% reports 2.
					_percentComplete = Convert.ToInt32(Decimal.Divide(bytesDownloaded, fileSizeBytes) * 100);
				}
				else
				{
					_percentComplete = 0;
				}
			}
		}

		/// <summary>
		/// Provides event data for download progress events.
		/// </summary>
		public sealed class DownloadProgressInfoEventArgs : EventArgs
		{
			/// <summary>
			/// Gets the download progress.
			/// </summary>
			public DownloadProgressInfo ProgressInfo { get { return _progressInfo; } }
			private DownloadProgressInfo _progressInfo;

			/// <summary>
			/// Initializes a DownloadProgressInfoEventArgs object with a specified DownloadProgressInfo object.
			/// </summary>
			/// <param name="progressInfo">A reference to the DownloadProgressInfo object.</param>
			public DownloadProgressInfoEventArgs(DownloadProgressInfo progressInfo)
			{
				if (progressInfo == null)
				{
					throw new ArgumentNullException("progressInfo");
				}
				_progressInfo = progressInfo;
			}

			/// <summary>
			/// Deconstructs a DownloadProgressInfoEventArgs object.
			/// </summary>
			~DownloadProgressInfoEventArgs()
			{
				// clean up
				_progressInfo = null;
			}
		}

		/// <summary>
		/// A class for PayPal API methods.
		/// </summary>
		public class PayPal
		{
			/// <summary>
			/// Initializes a PayPal object.
			/// </summary>
			public PayPal() { }

			/// <summary>
			/// A class for PayPal merchant PayPal Administraor API methods.
			/// <para>See: PayPal Administrator Development Reference PDF.</para>
			/// </summary>
			public class Admin
			{
				/// <summary>
				/// Calls the 'AddressVerify' PayPal Admin API method with a specified security profile and request.
				/// </summary>
				/// <param name="profile">A security profile.</param>
				/// <param name="request">A request.</param>
				/// <returns></returns>
				public static AddressVerifyResponse AddressVerify(ProfileInfo profile, AddressVerifyRequest request)
				{
					if (profile == null) { throw new ArgumentNullException("profile"); }
					if (request == null) { throw new ArgumentNullException("request"); }

					Collections.AttributesList attributeList = new Evrelix.Collections.AttributesList();
					attributeList.Add("USER", profile.Username);
					attributeList.Add("PWD", profile.Password);
					attributeList.Add("SIGNATURE", profile.Signature);
					attributeList.Add("METHOD", "AddressVerify");
					attributeList.Add("VERSION", profile.Version);
					attributeList.Add("EMAIL", request.Email);
					attributeList.Add("STREET", request.Street);
					attributeList.Add("ZIP", request.Zip);

					string url = String.Empty;
					// The whole response is URL-decoded before ApiResponseBase splits it on "&". A
					// decoded value that itself contains "&" or "=" is split with it. If the call
					// fails, DownloadString yields an empty string and the response constructor
					// throws ArgumentException.
					string response = HttpUtility.UrlDecode(Net.DownloadString(profile.ServerUri, 30000, 60000, true, "", "POST", attributeList, out url));
					attributeList.Clear();
					attributeList = null;

					// The returned object reports PayPal's verdict through Success and Errors. A
					// transport failure never reaches here, because the constructor throws on
					// empty input first.
					return new AddressVerifyResponse(response);
				}

				/// <summary>
				/// Calls the 'GetTransactionDetails' PayPal Admin API method with a specified security profile and transaction ID.
				/// </summary>
				/// <param name="profile">A security profile.</param>
				/// <param name="transactionID">A transaction ID.</param>
				/// <returns></returns>
				public static GetTransactionDetailsResponse GetTransactionDetails(ProfileInfo profile, string transactionID)
				{
					if (profile == null) { throw new ArgumentNullException("info"); }
					if (String.IsNullOrEmpty(transactionID)) { throw new ArgumentException("transactionID is null or empty."); }

					Collections.AttributesList attributeList = new Evrelix.Collections.AttributesList();
					attributeList.Add("USER", profile.Username);
					attributeList.Add("PWD", profile.Password);
					attributeList.Add("SIGNATURE", profile.Signature);
					attributeList.Add("METHOD", "GetTransactionDetails");
					attributeList.Add("VERSION", profile.Version);
					attributeList.Add("TRANSACTIONID", transactionID);

					string url = String.Empty;
					// The request uses a 30-second response timeout, a 60-second read timeout,
					// follows redirects, and uses the default user agent, the same as every PayPal
					// call in this class.
					string response = HttpUtility.UrlDecode(Net.DownloadString(profile.ServerUri, 30000, 60000, true, "", "POST", attributeList, out url));
					attributeList.Clear();
					attributeList = null;

					return new GetTransactionDetailsResponse(response);
				}

				/// <summary>
				/// Calls the 'MassPay' PayPal Admin API method with a specified security profile and pay request.
				/// </summary>
				/// <param name="profile">A security profile.</param>
				/// <param name="request">A pay request.</param>
				/// <returns></returns>
				public static MassPayResponse MassPay(ProfileInfo profile, MassPayRequest request)
				{
					if (profile == null) { throw new ArgumentNullException("profile"); }
					if (request == null) { throw new ArgumentNullException("request"); }

					Collections.AttributesList attributeList = new Evrelix.Collections.AttributesList();
					// The pair order does not matter to the server. It is kept alphabetical here
					// for readability.
					attributeList.Add("CURRENCYCODE", request.CurrencyCode);
					// The subject sent is the request's, or the literal "MassPay" when it has none.
					attributeList.Add("EMAILSUBJECT", String.IsNullOrEmpty(request.EmailSubject) ? "MassPay" : request.EmailSubject);
					attributeList.Add("METHOD", "MassPay");
					attributeList.Add("PWD", profile.Password);
					attributeList.Add("RECEIVERTYPE", "EmailAddress");
					attributeList.Add("SIGNATURE", profile.Signature);
					attributeList.Add("USER", profile.Username);
					attributeList.Add("VERSION", profile.Version);

					// Recipients are numbered from 0 in array order (L_AMT0, L_EMAIL0, and so on).
					// An empty array sends a request with no recipients.
					for (int i = 0; i < request.Recipients.Length; i++)
					{
						MassPayRequest.MassPayRecipient recipient = request.Recipients[i];
						// Format "N" follows the current culture and inserts group separators.
						// Example: 1234.5 becomes "1,234.50" under en-US and "1.234,50" under
						// de-DE.
						attributeList.Add("L_AMT" + i.ToString(), recipient.Amount.ToString("N"));
						attributeList.Add("L_EMAIL" + i.ToString(), recipient.Email);
						// Note and UniqueID are never null, because the recipient constructor
						// rejects null. An empty string means the field is left out.
						if (recipient.Note != string.Empty)
						{
							attributeList.Add("L_NOTE" + i.ToString(), recipient.Note);
						}
						if (recipient.UniqueID != string.Empty)
						{
							attributeList.Add("L_UNIQUEID" + i.ToString(), recipient.UniqueID);
						}
					}

					string url = String.Empty;
					string response = HttpUtility.UrlDecode(Net.DownloadString(profile.ServerUri, 30000, 60000, true, "", "POST", attributeList, out url));
					attributeList.Clear();
					attributeList = null;

					return new MassPayResponse(response);
				}

				/// <summary>
				/// Calls the 'RefundTransaction' PayPal Admin API method with a specified security profile and refund request.
				/// </summary>
				/// <param name="profile">A security profile.</param>
				/// <param name="request">A refund request.</param>
				/// <returns></returns>
				public static RefundTransactionResponse RefundTransaction(ProfileInfo profile, RefundTransactionRequest request)
				{
					if (profile == null) { throw new ArgumentNullException("profile"); }
					if (request == null) { throw new ArgumentNullException("request"); }

					Collections.AttributesList attributeList = new Evrelix.Collections.AttributesList();
					attributeList.Add("USER", profile.Username);
					attributeList.Add("PWD", profile.Password);
					attributeList.Add("SIGNATURE", profile.Signature);
					attributeList.Add("METHOD", "RefundTransaction");
					attributeList.Add("VERSION", profile.Version);
					attributeList.Add("TRANSACTIONID", request.TransactionID);
					// A full refund sends no amount, so request.Amount is ignored unless
					// IsFullRefund is false.
					if (request.IsFullRefund)
					{
						attributeList.Add("REFUNDTYPE", "Full");
					}
					else
					{
						attributeList.Add("REFUNDTYPE", "Partial");
						// The partial amount uses the culture-dependent "N" format. Example: 1500
						// becomes "1,500.00" under en-US.
						attributeList.Add("AMT", request.Amount.ToString("N"));
					}
					attributeList.Add("CURRENCYCODE", request.CurrencyCode);
					if (!String.IsNullOrEmpty(request.Note))
					{
						attributeList.Add("NOTE", request.Note);
					}

					string url = String.Empty;
					string response = HttpUtility.UrlDecode(Net.DownloadString(profile.ServerUri, 30000, 60000, true, "", "POST", attributeList, out url));
					attributeList.Clear();
					attributeList = null;

					return new RefundTransactionResponse(response);
				}

				/// <summary>
				/// Calls the 'TransactionSearch' PayPal Admin API method with a specified security profile and search request.
				/// </summary>
				/// <param name="profile">A security profile.</param>
				/// <param name="request">A search request.</param>
				/// <returns></returns>
				public static TransactionSearchResponse TransactionSearch(ProfileInfo profile, TransactionSearchRequest request)
				{
					if (profile == null) { throw new ArgumentNullException("profile"); }
					if (request == null) { throw new ArgumentNullException("request"); }

					Collections.AttributesList attributeList = new Evrelix.Collections.AttributesList();
					// An amount of zero or less means no amount filter is sent.
					if (request.Amount > 0)
					{
						attributeList.Add("AMT", request.Amount.ToString("N"));
					}
					if (request.AuctionItemNumber != string.Empty)
					{
						attributeList.Add("AUCTIONITEMNUMBER", request.AuctionItemNumber);
					}
					if (request.BuyerEmail != string.Empty)
					{
						attributeList.Add("EMAIL", request.BuyerEmail);
					}
					// Format "s" is the sortable pattern yyyy-MM-ddTHH:mm:ss, with no time zone
					// marker. The default is DateTime.Now, so an unset end date is the local
					// current time.
					attributeList.Add("ENDDATE", request.EndDate.ToString("s"));
					if (request.FirstName != string.Empty)
					{
						attributeList.Add("FIRSTNAME", request.FirstName);
					}
					if (request.InvoiceNumber != string.Empty)
					{
						attributeList.Add("INVNUM", request.InvoiceNumber);
					}
					attributeList.Add("METHOD", "TransactionSearch");
					if (request.LastName != string.Empty)
					{
						attributeList.Add("LASTNAME", request.LastName);
					}
					if (request.MiddleName != string.Empty)
					{
						attributeList.Add("MIDDLENAME", request.MiddleName);
					}
					attributeList.Add("PWD", profile.Password);
					if (request.ReceiptID != string.Empty)
					{
						attributeList.Add("RECEIPTID", request.ReceiptID);
					}
					if (request.ReceiverEmail != string.Empty)
					{
						attributeList.Add("RECEIVER", request.ReceiverEmail);
					}
					if (request.Salutation != string.Empty)
					{
						attributeList.Add("SALUTATION", request.Salutation);
					}
					attributeList.Add("SIGNATURE", profile.Signature);
					// StartDate is always sent. Its default of DateTime.Now narrows the search to
					// a window that starts at construction time.
					attributeList.Add("STARTDATE", request.StartDate.ToString("s"));
					// The enum member name is sent as the value. Example:
					// TransactionStatus.Success is sent as "Success".
					attributeList.Add("STATUS", request.TransactionStatus.ToString());
					if (request.Suffix != string.Empty)
					{
						attributeList.Add("SUFFIX", request.Suffix);
					}
					// The class is sent by enum name as well. Example: TransactionClass.All is
					// sent as "All".
					attributeList.Add("TRANSACTIONCLASS", request.TransactionClass.ToString());
					if (request.TransactionID != string.Empty)
					{
						attributeList.Add("TRANSACTIONID", request.TransactionID);
					}
					attributeList.Add("USER", profile.Username);
					attributeList.Add("VERSION", profile.Version);

					string url = String.Empty;
					string response = HttpUtility.UrlDecode(Net.DownloadString(profile.ServerUri, 30000, 60000, true, "", "POST", attributeList, out url));
					attributeList.Clear();
					attributeList = null;

					return new TransactionSearchResponse(response);
				}
				
				/// <summary>
				/// Represents an AddressVerify request.
				/// </summary>
				public sealed class AddressVerifyRequest
				{
					/// <summary>
					/// Gets or sets the buyer's email address.
					/// </summary>
					public string Email
					{
						get { return _email; }
						set { _email = value; }
					}
					private string _email = string.Empty;

					/// <summary>
					/// Gets or sets the buyer's first street address.
					/// </summary>
					public string Street
					{
						get { return _street; }
						set { _street = value; }
					}
					private string _street = string.Empty;

					/// <summary>
					/// Gets or sets the buyer's US zip code.
					/// </summary>
					public string Zip
					{
						get { return _zip; }
						set { _zip = value; }
					}
					private string _zip = string.Empty;
				}

				/// <summary>
				/// Represents an AddressVerify response.
				/// </summary>
				public sealed class AddressVerifyResponse : ApiResponseBase
				{
					/// <summary>
					/// Gets the confirmation code from PayPal.
					/// </summary>
					public ConfirmationCodeResult ConfirmationCode { get { return _confirmationCode; } }
					private ConfirmationCodeResult _confirmationCode;

					/// <summary>
					/// Gets the country code.
					/// </summary>
					public string CountryCode { get { return _countryCode; } }
					private string _countryCode = string.Empty;

					/// <summary>
					/// Gets the street match result.
					/// </summary>
					/// <remarks>
					/// This can return None for new accounts.
					/// </remarks>
					public MatchResult StreetMatch { get { return _streetMatch; } }
					private MatchResult _streetMatch;

					/// <summary>
					/// Gets the token.
					/// </summary>
					public string Token { get { return _token; } }
					private string _token = string.Empty;

					/// <summary>
					/// Gets the zip match result.
					/// </summary>
					/// <remarks>
					/// This can return None for new accounts.
					/// </remarks>
					public MatchResult ZipMatch { get { return _zipMatch; } }
					private MatchResult _zipMatch;
					
					/// <summary>
					/// A ConfirmationCodeResult enumeration.
					/// </summary>
					public enum ConfirmationCodeResult
					{
						/// <summary>
						/// The ConfirmationCode value has not been specified.
						/// </summary>
						None = 0,
						
						/// <summary>
						/// The ConfirmationCode value represents a confirmed result.
						/// </summary>
						Confirmed = 1,
						
						/// <summary>
						/// The ConfirmationCode value represents an unconfirmed result.
						/// </summary>
						Unconfirmed = 2
					}

					/// <summary>
					/// A MatchResult enumeration.
					/// </summary>
					public enum MatchResult
					{
						/// <summary>
						/// The MatchResult value has not been specified.
						/// </summary>
						None = 0,

						/// <summary>
						/// The MatchResult value represents a matched result.
						/// </summary>
						Matched = 1,
						
						/// <summary>
						/// The MatchResult value represents an umatched result.
						/// </summary>
						Unmatched = 2
					}

					/// <summary>
					/// Initializes a AddressVerifyResponse object with specified API response values.
					/// </summary>
					/// <param name="values">A set of values returned from a successful API request.</param>
					public AddressVerifyResponse(string values) : base(values)
					{
						if (string.IsNullOrEmpty(values)) { throw new ArgumentException("values is null or empty."); }

						// A CONFIRMATIONCODE value that is missing or does not parse leaves
						// ConfirmationCode at None.
						if (HeaderValues.Contains("CONFIRMATIONCODE"))
						{
							// The true argument asks for a case-insensitive enum parse, so
							// "confirmed" and "Confirmed" map to the same member. Any value that
							// does not parse falls back to None.
							_confirmationCode = (ConfirmationCodeResult)Conversion.TryParseEnumeration(typeof(ConfirmationCodeResult),
								HeaderValues["CONFIRMATIONCODE"], true, ConfirmationCodeResult.None);
						}
						if (HeaderValues.Contains("COUNTRYCODE"))
						{
							_countryCode = HeaderValues["COUNTRYCODE"];
						}
						if (HeaderValues.Contains("STREETMATCH"))
						{
							// STREETMATCH and ZIPMATCH parse into MatchResult the same way,
							// falling back to None.
							_streetMatch = (MatchResult)Conversion.TryParseEnumeration(typeof(MatchResult),
								HeaderValues["STREETMATCH"], true, MatchResult.None);
						}
						if (HeaderValues.Contains("TOKEN"))
						{
							_token = HeaderValues["TOKEN"];
						}
						if (HeaderValues.Contains("ZIPMATCH"))
						{
							_zipMatch = (MatchResult)Conversion.TryParseEnumeration(typeof(MatchResult),
								HeaderValues["ZIPMATCH"], true, MatchResult.None);
						}
					}
				}

				/// <summary>
				/// Represents a GetTransactionDetails response.
				/// </summary>
				public sealed class GetTransactionDetailsResponse : ApiResponseBase
				{
					/// <summary>
					/// Gets the address owner.
					/// </summary>
					/// <remarks>
					/// More infomation on the 'AddressOwner' and 'AddressStatus' values can be viewed here:
					/// https://www.paypal.com/IntegrationCenter/ic_address-technical.html
					/// </remarks>
					public string AddressOwner { get { return _addressOwner; } }
					private string _addressOwner = string.Empty;

					/// <summary>
					/// Gets the address status.
					/// </summary>
					/// <remarks>
					/// More infomation on the 'AddressOwner' and 'AddressStatus' values can be viewed here:
					/// https://www.paypal.com/IntegrationCenter/ic_address-technical.html
					/// </remarks>
					public string AddressStatus { get { return _addressStatus; } }
					private string _addressStatus = string.Empty;
					
					/// <summary>
					/// Gets the payment gross amount.
					/// </summary>
					public decimal Amount { get { return _amount; } }
					private decimal _amount;

					/// <summary>
					/// Gets the buyer's CaseID or Timestamp for eBay transactions.
					/// </summary>
					public string BuyerID { get { return _buyerID; } }
					private string _buyerID = string.Empty;

					/// <summary>
					/// Gets the closing date.  Only returned for eCheck transactions.
					/// </summary>
					public DateTime ClosingDate { get { return _closingDate; } }
					private DateTime _closingDate = DateTime.Now;

					/// <summary>
					/// Gets the code of country/region of the buyer's account.
					/// </summary>
					/// <remarks>
					/// More infomation can be viewed here:
					/// https://www.paypal.com/IntegrationCenter/ic_Locale-TX_Country-Codes.html
					/// </remarks>
					public string CountryCode { get { return _countryCode; } }
					private string _countryCode = string.Empty;

					/// <summary>
					/// Gets the three-character currency code.
					/// </summary>
					/// <remarks>
					/// More infomation can be viewed here:
					/// https://www.paypal.com/IntegrationCenter/ic_currency-codes.html
					/// </remarks>
					public string CurrencyCode { get { return _currencyCode; } }
					private string _currencyCode = string.Empty;

					/// <summary>
					/// Gets the value of the 'Custom' field.
					/// </summary>
					public string Custom { get { return _custom; } }
					private string _custom = string.Empty;

					/// <summary>
					/// Gets the effective date of the payment.  Only returned for eCheck payments.
					/// </summary>
					public DateTime EffectiveDate { get { return _effectiveDate; } }
					private DateTime _effectiveDate = DateTime.Now;

					/// <summary>
					/// Gets the email address of the account to which payment was sent.
					/// </summary>
					public string Email { get { return _email; } }
					private string _email = string.Empty;

					private decimal _exchangeRate;

					private decimal _feeAmount;

					/// <summary>
					/// Gets the buyer's first name.
					/// </summary>
					public string FirstName { get { return _firstName; } }
					private string _firstName = string.Empty;

					/// <summary>
					/// Gets the invoice number if you specified 'INVNUM' in the payment request.
					/// </summary>
					public string InvoiceNumber { get { return _invoiceNumber; } }
					private string _invoiceNumber = string.Empty;

					/// <summary>
					/// Gets the payment item details.
					/// </summary>
					public OrderItem[] Items { get { return _items; } }
					private OrderItem[] _items = new OrderItem[0];

					/// <summary>
					/// Gets the buyer's last name.
					/// </summary>
					public string LastName { get { return _lastName; } }
					private string _lastName = string.Empty;

					/// <summary>
					/// Gets the buyer's middle name.
					/// </summary>
					public string MiddleName { get { return _middleName; } }
					private string _middleName = string.Empty;

					/// <summary>
					/// Gets the flag indicating whether this payment included
					/// multiple items.
					/// </summary>
					/// <remarks>
					/// This will be 0 if the payment did not include multiple
					/// items, 1 if it did.
					/// </remarks>
					public int MultiItem { get { return _multiItem; } }
					private int _multiItem;

					/// <summary>
					/// Gets the memo entered by your customer in PayPal Website
					/// Payments note.
					/// </summary>
					public string Note { get { return _note; } }
					private string _note = string.Empty;

					/// <summary>
					/// Gets the date/time this Order Request was submitted, in
					/// UTC/GMT format.
					/// </summary>
					public DateTime OrderTime { get { return _ordertime; } }
					private DateTime _ordertime = DateTime.Now;

					/// <summary>
					/// Gets the parent transaction ID for a refund or reversal
					/// when referring to an eBay transaction.
					/// </summary>
					public string ParentTransactionID { get { return _parentTransactionID; } }
					private string _parentTransactionID = string.Empty;

					/// <summary>
					/// Gets the secret password for the buyer's account.
					/// </summary>
					/// <remarks>
					/// This is not used to authenticate payments.  This is
					/// a leftover descriptor from the original PayPal server
					/// protocol.
					/// </remarks>
					public string Password { get { return _password; } }
					private string _password = string.Empty;

					/// <summary>
					/// Gets the country/region in which the Payer resides.
					/// </summary>
					/// <remarks>
					/// For more information about this field, see PayerID.
					/// </remarks>
					public string PayerBusiness { get { return _payerBusiness; } }
					private string _payerBusiness = string.Empty;
					
					/// <summary>
					/// Gets the unique customer ID (encrypted) assigned to the
					/// buyer's account.
					/// </summary>
					/// <remarks>
					/// This is required in an Express Checkout 'DoExpressCheckoutPayment'
					/// request.  Do not use the account holder's email address
					/// for this value, since PayPal support will reject the request.
					/// </remarks>
					public string PayerID { get { return _payerID; } }
					private string _payerID = string.Empty;

					/// <summary>
					/// Gets the buyer's status.
					/// </summary>
					/// <remarks>
					/// This can be either 'verified' or 'unverified'.
					/// 
					/// More infomation on the 'PayerStatus' value can be viewed here:
					/// https://www.paypal.com/IntegrationCenter/ic_Verified-Status-Codes.html
					/// </remarks>
					public string PayerStatus { get { return _payerStatus; } }
					private string _payerStatus = string.Empty;
					
					/// <summary>
					/// Gets the status of the payment.
					/// </summary>
					/// <remarks>
					/// If the status is Pending, the 'PendingReason' response variable will include
					/// more information about the status of the transaction.
					/// 
					/// More infomation on the 'PaymentStatus' value can be viewed here:
					/// https://www.paypal.com/IntegrationCenter/ic_notify-paymentinfo-status.html
					/// </remarks>
					public string PaymentStatus { get { return _paymentStatus; } }
					private string _paymentStatus = string.Empty;

					/// <summary>
					/// Gets the payment type as specified by 'PaymentType' or 'eCheck' for
					/// eCheck transactions.
					/// </summary>
					public string PaymentType { get { return _paymentType; } }
					private string _paymentType = string.Empty;

					/// <summary>
					/// Gets the reason for a pending transaction.
					/// </summary>
					/// <remarks>
					/// More infomation can be viewed here:
					/// https://www.paypal.com/IntegrationCenter/ic_pendingReasonCodes.html
					/// </remarks>
					public string PendingReason { get { return _pendingReason; } }
					private string _pendingReason = string.Empty;

					/// <summary>
					/// Gets the cycle period for subscription payments.
					/// </summary>
					public int Period { get { return _period; } }
					private int _period;

					/// <summary>
					/// Gets why PayPal sent the IPN, e.g., chargeback, buyer complaint,
					/// refund, etc.
					/// </summary>
					/// <remarks>
					/// More infomation can be viewed here:
					/// https://www.paypal.com/IntegrationCenter/ic_notify-reasoncodes.html
					/// </remarks>
					public string ReasonCode { get { return _reasonCode; } }
					private string _reasonCode = string.Empty;

					/// <summary>
					/// Gets the flag indicating whether payment is a reattempt.
					/// </summary>
					public bool Reattempt { get { return _reattempt; } }
					private bool _reattempt;

					/// <summary>
					/// Gets the receipt ID.
					/// </summary>
					public string ReceiptID { get { return _receiptID; } }
					private string _receiptID = string.Empty;

					/// <summary>
					/// Gets the country/region in which the Receiver resides.
					/// </summary>
					/// <remarks>
					/// More infomation can be viewed here:
					/// https://www.paypal.com/IntegrationCenter/ic_Locale-TX_Country-Codes.html
					/// 
					/// For more information about this field, see ReceiverID.
					/// </remarks>
					public string ReceiverBusiness { get { return _receiverBusiness; } }
					private string _receiverBusiness = string.Empty;
					
					/// <summary>
					/// Gets the primary email address of the payment recipient (the
					/// merchant).
					/// </summary>
					/// <remarks>
					/// If the payment is sent to a non-primary email address on the
					/// PayPal account, the email address is included.
					/// </remarks>
					public string ReceiverEmail { get { return _receiverEmail; } }
					private string _receiverEmail = string.Empty;
					
					/// <summary>
					/// Gets the unique account ID (encrypted) of the payment recipient
					/// (the merchant).
					/// </summary>
					/// <remarks>
					/// This is the same as the recipient's referral ID.
					/// 
					/// In most cases, the account ID is the same in all 'NVP' transactions
					/// you have with a given merchant.
					/// </remarks>
					public string ReceiverID { get { return _receiverID; } }
					private string _receiverID = string.Empty;

					/// <summary>
					/// Gets the number of scheduled payments for subscription payments.
					/// </summary>
					/// <remarks>
					/// 0 denotes infinity.
					/// </remarks>
					public int Recurrences { get { return _recurrences; } }
					private int _recurrences;

					/// <summary>
					/// Gets the flag indicating whether the subscription is recurring.
					/// </summary>
					/// <remarks>
					/// This indicates whether a subscription amount is different from the regular
					/// amount word of the subscription.
					/// </remarks>
					public bool Recurring { get { return _recurring; } }
					private bool _recurring;

					/// <summary>
					/// Gets the reattempt date, if this is a reattempt.
					/// </summary>
					public DateTime RetryTime { get { return _retryTime; } }
					private DateTime _retryTime = DateTime.Now;

					/// <summary>
					/// Gets the sales tax charged on the transaction.
					/// </summary>
					/// <remarks>
					/// In a recurrent payment, the tax amount when the payment was made.
					/// </remarks>
					public decimal SalesTax { get { return _salesTax; } }
					private decimal _salesTax;

					/// <summary>
					/// Gets the salutation related to the first name field.
					/// </summary>
					public string Salutation { get { return _salutation; } }
					private string _salutation = string.Empty;

					/// <summary>
					/// Gets the settlement amount of a mass payment.
					/// </summary>
					public decimal SettleAmount { get { return _settleAmount; } }
					private decimal _settleAmount;

					/// <summary>
					/// Gets the ship-to city.
					/// </summary>
					public string ShipToCity { get { return _shipToCity; } }
					private string _shipToCity = string.Empty;

					/// <summary>
					/// Gets the ship-to country.
					/// </summary>
					public string ShipToCountryCode { get { return _shipToCountryCode; } }
					private string _shipToCountryCode = string.Empty;

					/// <summary>
					/// Gets the ship-to phone number.
					/// </summary>
					public string ShipToPhoneNumber { get { return _shipToPhoneNumber; } }
					private string _shipToPhoneNumber = string.Empty;

					/// <summary>
					/// Gets the ship-to name.
					/// </summary>
					public string ShipToName { get { return _shipToName; } }
					private string _shipToName = string.Empty;

					/// <summary>
					/// Gets the ship-to state.
					/// </summary>
					public string ShipToState { get { return _shipToState; } }
					private string _shipToState = string.Empty;

					/// <summary>
					/// Gets the ship-to street address.
					/// </summary>
					/// <remarks>
					/// This is the delivery address for products, set on the payment pages.
					/// It is not the address on file with PayPal for the account holder.
					/// 
					/// If this field contains a first and second address field (i.e., a
					/// shipping address overwrite), the two values combine together to
					/// a maximum length of 200.
					/// </remarks>
					public string ShipToStreet { get { return _shipToStreet; } }
					private string _shipToStreet = string.Empty;

					/// <summary>
					/// Gets the ship-to street address second line if supplied.
					/// </summary>
					public string ShipToStreet2 { get { return _shipToStreet2; } }
					private string _shipToStreet2 = string.Empty;

					/// <summary>
					/// Gets the ship-to US zip code.
					/// </summary>
					public string ShipToZip { get { return _shipToZip; } }
					private string _shipToZip = string.Empty;

					/// <summary>
					/// Gets the subscription original purchase date.
					/// </summary>
					public DateTime SubscriptionDate { get { return _subscriptionDate; } }
					private DateTime _subscriptionDate = DateTime.Now;

					/// <summary>
					/// Gets the subscription ID.
					/// </summary>
					public string SubscriptionID { get { return _subscriptionID; } }
					private string _subscriptionID = string.Empty;

					/// <summary>
					/// Gets the buyer's suffix.
					/// </summary>
					public string Suffix { get { return _suffix; } }
					private string _suffix = string.Empty;

					/// <summary>
					/// Gets the amount of tax charged on payment.
					/// </summary>
					/// <remarks>
					/// In a recurrent payment, this field is the tax amount that
					/// was charged for the last transaction.
					/// </remarks>
					public decimal TaxAmount { get { return _taxAmount; } }
					private decimal _taxAmount;

					/// <summary>
					/// Gets the PayPal transaction ID.
					/// </summary>
					public string TransactionID { get { return _transactionID; } }
					private string _transactionID = string.Empty;

					/// <summary>
					/// Gets the authorization of the transaction.
					/// </summary>
					public string TransactionType { get { return _transactionType; } }
					private string _transactionType = string.Empty;

					/// <summary>
					/// Gets account user name.
					/// </summary>
					/// <remarks>
					/// This is not used to authenticate payments.  This is
					/// a leftover descriptor from the original PayPal server
					/// protocol.
					/// </remarks>
					public string Username { get { return _username; } }
					private string _username = string.Empty;

					/// <summary>
					/// Initializes a GetTransactionDetailsResponse object with specified API response values.
					/// </summary>
					/// <param name="values">A set of values returned from a successful API request.</param>
					public GetTransactionDetailsResponse(string values) : base(values)
					{
						if (string.IsNullOrEmpty(values)) { throw new ArgumentException("values is null or empty."); }
						
						if (HeaderValues.Contains("ADDRESSOWNER"))
						{
							_addressOwner = HeaderValues["ADDRESSOWNER"];
						}
						if (HeaderValues.Contains("ADDRESSSTATUS"))
						{
							_addressStatus = HeaderValues["ADDRESSSTATUS"];
						}
						if (HeaderValues.Contains("AMT"))
						{
							// TryParse writes 0 on failure anyway, so an unparsable amount ends up
							// as 0. It uses the current culture, so "1,234.50" reads differently
							// under a culture that uses "," as the decimal mark.
							_amount = 0;
							decimal.TryParse(HeaderValues["AMT"], out _amount);
						}
						if (HeaderValues.Contains("BUYERID"))
						{
							_buyerID = HeaderValues["BUYERID"];
						}
						if (HeaderValues.Contains("CLOSINGDATE"))
						{
							// Convert.ToDateTime throws FormatException on text it cannot parse.
							// That exception escapes the constructor, so one malformed date fails
							// the whole response. The date fields that are absent keep their
							// DateTime.Now default.
							_closingDate = Convert.ToDateTime(HeaderValues["CLOSINGDATE"]);
						}
						if (HeaderValues.Contains("COUNTRYCODE"))
						{
							_countryCode = HeaderValues["COUNTRYCODE"];
						}
						if (HeaderValues.Contains("CURRENCYCODE"))
						{
							_currencyCode = HeaderValues["CURRENCYCODE"];
						}
						if (HeaderValues.Contains("CUSTOM"))
						{
							_custom = HeaderValues["CUSTOM"];
						}
						if (HeaderValues.Contains("EFFECTIVEDATE"))
						{
							_effectiveDate = Convert.ToDateTime(HeaderValues["EFFECTIVEDATE"]);
						}
						if (HeaderValues.Contains("EMAIL"))
						{
							_email = HeaderValues["EMAIL"];
						}
						if (HeaderValues.Contains("EXCHANGERATE"))
						{
							_exchangeRate = 0;
							decimal.TryParse(HeaderValues["EXCHANGERATE"], out _exchangeRate);
						}
						if (HeaderValues.Contains("FEEAMT"))
						{
							_feeAmount = 0;
							decimal.TryParse(HeaderValues["FEEAMT"], out _feeAmount);
						}
						if (HeaderValues.Contains("FIRSTNAME"))
						{
							_firstName = HeaderValues["FIRSTNAME"];
						}
						if (HeaderValues.Contains("INVNUM"))
						{
							_invoiceNumber = HeaderValues["INVNUM"];
						}
						
						// Items are counted from L_AMT0 upward and the count stops at the first
						// gap. Example: L_AMT0, L_AMT1 and L_AMT3 give two items.
						int itemCount = 0;
						while (HeaderValues.Contains("L_AMT" + itemCount.ToString())) { itemCount++; }

						_items = new OrderItem[itemCount];
						for (int index = 0; index < itemCount; index++)
						{
							decimal itemAmount = 0;
							decimal.TryParse(HeaderValues["L_AMT" + index.ToString()], out itemAmount);
							string itemDescription = HeaderValues["L_DESC" + index.ToString()];
							string itemNumber = HeaderValues["L_NUMBER" + index.ToString()];
							string itemOptionsName = HeaderValues["L_OPTIONSNAME" + index.ToString()];
							string itemOptionsValue = HeaderValues["L_OPTIONSVALUE" + index.ToString()];
							int itemQuantity = 0;
							int.TryParse(HeaderValues["L_QTY" + index.ToString()], out itemQuantity);
							// OrderItem throws when L_DESCn is longer than 127 ASCII bytes; an
							// item without a description keeps an empty one.
							OrderItem orderItem = new OrderItem(itemDescription, itemOptionsName, itemOptionsValue, itemNumber, itemQuantity, itemAmount);
							_items[index] = orderItem;
						}

						if (HeaderValues.Contains("LASTNAME"))
						{
							_lastName = HeaderValues["LASTNAME"];
						}
						if (HeaderValues.Contains("MIDDLENAME"))
						{
							_middleName = HeaderValues["MIDDLENAME"];
						}
						if (HeaderValues.Contains("MULTIITEM"))
						{
							_multiItem = 0;
							int.TryParse(HeaderValues["MULTIITEM"], out _multiItem);
						}
						if (HeaderValues.Contains("NOTE"))
						{
							_note = HeaderValues["NOTE"];
						}
						if (HeaderValues.Contains("ORDERTIME"))
						{
							_ordertime = Convert.ToDateTime(HeaderValues["ORDERTIME"]);
						}
						if (HeaderValues.Contains("PARENTTRANSACTIONID"))
						{
							_parentTransactionID = HeaderValues["PARENTTRANSACTIONID"];
						}
						if (HeaderValues.Contains("PASSWORD"))
						{
							_password = HeaderValues["PASSWORD"];
						}
						if (HeaderValues.Contains("PAYERBUSINESS"))
						{
							_payerBusiness = HeaderValues["PAYERBUSINESS"];
						}
						if (HeaderValues.Contains("PAYERID"))
						{
							_payerID = HeaderValues["PAYERID"];
						}
						if (HeaderValues.Contains("PAYERSTATUS"))
						{
							_payerStatus = HeaderValues["PAYERSTATUS"];
						}
						if (HeaderValues.Contains("PAYMENTSTATUS"))
						{
							_paymentStatus = HeaderValues["PAYMENTSTATUS"];
						}
						if (HeaderValues.Contains("PAYMENTTYPE"))
						{
							_paymentType = HeaderValues["PAYMENTTYPE"];
						}
						if (HeaderValues.Contains("PENDINGREASON"))
						{
							_pendingReason = HeaderValues["PENDINGREASON"];
						}
						if (HeaderValues.Contains("PERIOD"))
						{
							_period = 0;
							int.TryParse(HeaderValues["PERIOD"], out _period);
						}
						if (HeaderValues.Contains("REASONCODE"))
						{
							_reasonCode = HeaderValues["REASONCODE"];
						}
						if (HeaderValues.Contains("REATTEMPT"))
						{
							// Convert.ToBoolean accepts only "True" or "False" (any case,
							// surrounding spaces allowed). It throws FormatException for "0" or
							// "1", and that exception escapes the constructor.
							_reattempt = Convert.ToBoolean(HeaderValues["REATTEMPT"]);
						}
						if (HeaderValues.Contains("RECEIPTID"))
						{
							_receiptID = HeaderValues["RECEIPTID"];
						}
						if (HeaderValues.Contains("RECEIVERBUSINESS"))
						{
							_receiverBusiness = HeaderValues["RECEIVERBUSINESS"];
						}
						if (HeaderValues.Contains("RECEIVEREMAIL"))
						{
							_receiverEmail = HeaderValues["RECEIVEREMAIL"];
						}
						if (HeaderValues.Contains("RECEIVERID"))
						{
							_receiverID = HeaderValues["RECEIVERID"];
						}
						if (HeaderValues.Contains("RECURRENCES"))
						{
							_recurrences = 0;
							int.TryParse(HeaderValues["RECURRENCES"], out _recurrences);
						}
						if (HeaderValues.Contains("RECURRING"))
						{
							// RECURRING is converted with the same rule as REATTEMPT.
							_recurring = Convert.ToBoolean(HeaderValues["RECURRING"]);
						}
						if (HeaderValues.Contains("RETRYTIME"))
						{
							_retryTime = Convert.ToDateTime(HeaderValues["RETRYTIME"]);
						}
						if (HeaderValues.Contains("SALESTAX"))
						{
							_salesTax = 0;
							decimal.TryParse(HeaderValues["SALESTAX"], out _salesTax);
						}
						if (HeaderValues.Contains("SALUTATION"))
						{
							_salutation = HeaderValues["SALUTATION"];
						}
						if (HeaderValues.Contains("SETTLEAMT"))
						{
							_settleAmount = 0;
							decimal.TryParse(HeaderValues["SETTLEAMT"], out _settleAmount);
						}
						if (HeaderValues.Contains("SHIPTOCITY"))
						{
							_shipToCity = HeaderValues["SHIPTOCITY"];
						}
						if (HeaderValues.Contains("SHIPTOCOUNTRYCODE"))
						{
							_shipToCountryCode = HeaderValues["SHIPTOCOUNTRYCODE"];
						}
						if (HeaderValues.Contains("SHIPTONAME"))
						{
							_shipToName = HeaderValues["SHIPTONAME"];
						}
						if (HeaderValues.Contains("SHIPTOPHONENUM"))
						{
							_shipToPhoneNumber = HeaderValues["SHIPTOPHONENUM"];
						}
						if (HeaderValues.Contains("SHIPTOSTATE"))
						{
							_shipToState = HeaderValues["SHIPTOSTATE"];
						}
						if (HeaderValues.Contains("SHIPTOSTREET"))
						{
							_shipToStreet = HeaderValues["SHIPTOSTREET"];
						}
						if (HeaderValues.Contains("SHIPTOSTREET2"))
						{
							_shipToStreet2 = HeaderValues["SHIPTOSTREET2"];
						}
						if (HeaderValues.Contains("SHIPTOZIP"))
						{
							_shipToZip = HeaderValues["SHIPTOZIP"];
						}
						if (HeaderValues.Contains("SUBSCRIPTIONDATE"))
						{
							_subscriptionDate = Convert.ToDateTime(HeaderValues["SUBSCRIPTIONDATE"]);
						}
						if (HeaderValues.Contains("SUBSCRIPTIONID"))
						{
							_subscriptionID = HeaderValues["SUBSCRIPTIONID"];
						}
						if (HeaderValues.Contains("SUFFIX"))
						{
							_suffix = HeaderValues["SUFFIX"];
						}
						if (HeaderValues.Contains("TAXAMT"))
						{
							_taxAmount = 0;
							decimal.TryParse(HeaderValues["TAXAMT"], out _taxAmount);
						}
						if (HeaderValues.Contains("TRANSACTIONID"))
						{
							_transactionID = HeaderValues["TRANSACTIONID"];
						}
						if (HeaderValues.Contains("TRANSACTIONTYPE"))
						{
							_transactionType = HeaderValues["TRANSACTIONTYPE"];
						}
						if (HeaderValues.Contains("USERNAME"))
						{
							_username = HeaderValues["USERNAME"];
						}
					}

					/// <summary>
					/// Deconstructs a GetTransactionDetailsResponse object.
					/// </summary>
					~GetTransactionDetailsResponse()
					{
						// clean up
						_items = null;
					}

					/// <summary>
					/// Represents a PayPal order item.
					/// </summary>
					public sealed class OrderItem
					{
						/// <summary>
						/// Gets the cost of the item.
						/// </summary>
						public decimal Amount { get { return _amount; } }
						private decimal _amount;

						/// <summary>
						/// Gets the item description.
						/// </summary>
						public string Description { get { return _description; } }
						private string _description = string.Empty;

						/// <summary>
						/// Gets the item number.
						/// </summary>
						public string Number { get { return _number; } }
						private string _number = string.Empty;

						/// <summary>
						/// Gets the item options name.
						/// </summary>
						public string OptionsName { get { return _optionsName; } }
						private string _optionsName = string.Empty;

						/// <summary>
						/// Gets the item options value.
						/// </summary>
						public string OptionsValue { get { return _optionsValue; } }
						private string _optionsValue = string.Empty;

						/// <summary>
						/// Gets the quantity purchased.
						/// </summary>
						public int Quantity { get { return _quantity; } }
						private int _quantity;

						/// <summary>
						/// Initializes an OrderItem object with specified values.
						/// </summary>
						/// <param name="description">A description about the item.</param>
						/// <param name="optionName">An name for the item option.</param>
						/// <param name="optionValue">A value for the item option.</param>
						/// <param name="number">The item number (ID).</param>
						/// <param name="quantity">The quantity of the item.</param>
						/// <param name="amount">The amount of the item.</param>
						/// <exception cref="ArgumentException">Thrown if description is null, empty or contains more than 127 ASCII characters.</exception>
						/// <exception cref="ArgumentException">Thrown if number contains more than 127 ASCII characters.</exception>
						public OrderItem(string description, string optionName, string optionValue, string number, int quantity, decimal amount)
						{
							if (description == null) { throw new ArgumentNullException("description"); }
							// GetByteCount with ASCII counts one byte per character, because
							// non-ASCII characters are replaced by one "?" each, so the limit is
							// effectively 127 characters.
							if ((ASCIIEncoding.ASCII.GetByteCount(description) > 127))
							{
								throw new ArgumentException("description length is greater than 127.");
							}
							// The number is optional. Only a non-empty number is length-checked.
							if (!String.IsNullOrEmpty(number) && ASCIIEncoding.ASCII.GetByteCount(number) > 127)
							{
								throw new ArgumentException("number length is greater than 127.");
							}

							_description = description;
							_optionsName = optionName;
							_optionsValue = optionValue;
							_number = number;
							_quantity = quantity;
							_amount = amount;
						}
					}
				}

				/// <summary>
				/// Represents a MassPay request.
				/// </summary>
				public sealed class MassPayRequest
				{
					/// <summary>
					/// Gets or sets currency code of the transaction.
					/// </summary>
					public string CurrencyCode
					{
						get { return _currencyCode; }
						set { _currencyCode = value; }
					}
					private string _currencyCode = string.Empty;

					/// <summary>
					/// Gets or sets the subject of the notification email that
					/// each recipient receives.
					/// </summary>
					public string EmailSubject
					{
						get { return _emailSubject; }
						set { _emailSubject = value; }
					}
					private string _emailSubject = string.Empty;
					
					/// <summary>
					/// Gets or sets the recipient list for the transaction.
					/// </summary>
					public MassPayRecipient[] Recipients
					{
						get { return _recipients; }
						set { _recipients = value; }
					}
					private MassPayRecipient[] _recipients = new MassPayRecipient[0];
					
					/// <summary>
					/// Deconstructs a MassPayRequest object.
					/// </summary>
					~MassPayRequest()
					{
						// clean up
						_recipients = null;
					}

					/// <summary>
					/// Represents a mass payment recipient.
					/// </summary>
					public sealed class MassPayRecipient
					{
						/// <summary>
						/// Gets the amount for the current transaction.
						/// </summary>
						public decimal Amount { get { return _amount; } }
						private decimal _amount;
						
						/// <summary>
						/// Gets the email address of the recipient.
						/// </summary>
						public string Email { get { return _email; } }
						private string _email = string.Empty;
						
						/// <summary>
						/// Gets a note associated with this transaction.
						/// </summary>
						public string Note { get { return _note; } }
						private string _note = string.Empty;

						/// <summary>
						/// Gets an optional unique ID for this transaction.
						/// </summary>
						public string UniqueID { get { return _uniqueID; } }
						private string _uniqueID = string.Empty;
						
						/// <summary>
						/// Initializes a MassPayRecipient object with specified values.
						/// </summary>
						/// <param name="email">The email address of the recipient.</param>
						/// <param name="amount">The amount for the current transaction.</param>
						/// <param name="note">A note associated with this transaction.</param>
						/// <param name="uniqueID">An optional unique ID for this transaction.</param>
						/// <exception cref="ArgumentException">Thrown if email is null or empty.</exception>
						/// <exception cref="ArgumentNullException">Thrown if note is null.</exception>
						/// <exception cref="ArgumentNullException">Thrown if uniqueID is null.</exception>
						public MassPayRecipient(string email, decimal amount, string note, string uniqueID)
						{
							// Note and UniqueID must be non-null, possibly empty strings. MassPay
							// depends on this when it compares them with string.Empty.
							if (string.IsNullOrEmpty(email)) { throw new ArgumentException("email is null or empty."); }
							if (note == null) { throw new ArgumentNullException("note"); }
							if (uniqueID == null) { throw new ArgumentNullException("uniqueID"); }

							_amount = amount;
							_email = email;
							_note = note;
							_uniqueID = uniqueID;
						}
					}
				}

				/// <summary>
				/// Represents a MassPay response.
				/// </summary>
				public sealed class MassPayResponse : ApiResponseBase
				{
					/// <summary>
					/// Initializes a MassPayResponse object with specified values.
					/// </summary>
					/// <param name="values">A set of values returned from a successful API request.</param>
					public MassPayResponse(string values) : base(values) { }
				}

				/// <summary>
				/// Represents a RefundTransaction request.
				/// </summary>
				public sealed class RefundTransactionRequest
				{
					/// <summary>
					/// Gets or sets the amount to refund for a partial refund.
					/// </summary>
					public decimal Amount { get { return _amount; } set { _amount = value; } }
					private decimal _amount;

					/// <summary>
					/// Gets or sets the three-character currency code.
					/// </summary>
					/// <remarks>
					/// More infomation can be viewed here:
					/// https://www.paypal.com/IntegrationCenter/ic_currency-codes.html
					/// </remarks>
					public string CurrencyCode { get { return _currencyCode; } set { _currencyCode = value; } }
					private string _currencyCode = string.Empty;

					/// <summary>
					/// Gets or sets whether or not to make a full refund.
					/// </summary>
					public bool IsFullRefund { get { return _isFullRefund; } set { _isFullRefund = value; } }
					/// <summary>
					/// A new request is a full refund unless IsFullRefund is set to false.
					/// </summary>
					private bool _isFullRefund = true;

					/// <summary>
					/// Gets or sets an optional note to include in the notification email.
					/// </summary>
					public string Note
					{
						get { return _note; }
						set
						{
							// A null value throws ArgumentNullException from GetByteCount.
							// Non-ASCII characters count one byte each.
							if (ASCIIEncoding.ASCII.GetByteCount(value) > 255)
							{
								throw new ArgumentException("value length is greater than 255.");
							}
							_note = value;
						}
					}
					private string _note = string.Empty;

					/// <summary>
					/// Gets or sets the target transaction ID.
					/// </summary>
					public string TransactionID { get { return _transactionID; } set { _transactionID = value; } }
					private string _transactionID = string.Empty;
				}

				/// <summary>
				/// Represents a RefundTransaction response.
				/// </summary>
				public sealed class RefundTransactionResponse : ApiResponseBase
				{
					/// <summary>
					/// Gets the fee which was refunded to the original recipient of the payment.
					/// </summary>
					public decimal FeeRefundAmount { get { return _feeRefundAmount; } }
					private decimal _feeRefundAmount;

					/// <summary>
					/// Gets the amount that was refunded to the original sender of the payment.
					/// </summary>
					public decimal GrossRefundAmount { get { return _grossRefundAmount; } }
					private decimal _grossRefundAmount;

					/// <summary>
					/// Gets the amount that was subtracted from the PayPal account balance of the
					/// original recipient of the payment to make this refund.
					/// </summary>
					public decimal NetRefundAmount { get { return _netRefundAmount; } }
					private decimal _netRefundAmount;

					/// <summary>
					/// Gets the transaction ID of the refund.
					/// </summary>
					public string RefundTransactionID { get { return _refundTransactionID; } }
					private string _refundTransactionID = string.Empty;

					/// <summary>
					/// Initializes a RefundTransactionResponse object with specified API response values.
					/// </summary>
					/// <param name="values">A set of values returned from a successful API request.</param>
					public RefundTransactionResponse(string values) : base(values)
					{
						if (String.IsNullOrEmpty(values)) { throw new ArgumentException("values is null or empty."); }

						if (HeaderValues.Contains("FEEREFUNDAMT"))
						{
							decimal.TryParse(HeaderValues["FEEREFUNDAMT"], out _feeRefundAmount);
						}
						if (HeaderValues.Contains("GROSSREFUNDAMT"))
						{
							decimal.TryParse(HeaderValues["GROSSREFUNDAMT"], out _grossRefundAmount);
						}
						if (HeaderValues.Contains("NETREFUNDAMT"))
						{
							decimal.TryParse(HeaderValues["NETREFUNDAMT"], out _netRefundAmount);
						}
						if (HeaderValues.Contains("REFUNDTRANSACTIONID"))
						{
							_refundTransactionID = HeaderValues["REFUNDTRANSACTIONID"];
						}
					}
				}

				/// <summary>
				/// Represents a TransactionSearch request.
				/// </summary>
				public sealed class TransactionSearchRequest
				{
					/// <summary>
					/// Gets or sets the payment amount of the transaction.
					/// </summary>
					public decimal Amount { get { return _amount; } set { _amount = value; } }
					private decimal _amount;

					/// <summary>
					/// Gets or sets the auction item number in an auction-related transaction.
					/// </summary>
					/// <remarks>
					/// This parameter is required if searching for a transaction
					/// that was not initiated via API, such as an eBay checkout.
					/// </remarks>
					public string AuctionItemNumber { get { return _auctionItemNumber; } set { _auctionItemNumber = value; } }
					private string _auctionItemNumber = string.Empty;

					/// <summary>
					/// Gets or sets the email address of the buyer.
					/// </summary>
					/// <remarks>
					/// This parameter is required if searching for a transaction
					/// that was not initiated via API, such as an eBay checkout.
					/// </remarks>
					public string BuyerEmail { get { return _buyerEmail; } set { _buyerEmail = value; } }
					private string _buyerEmail = string.Empty;

					/// <summary>
					/// Gets of sets the ending date from which you want to retrieve transactions.
					/// </summary>
					/// <remarks>
					/// 'StartDate' must be specified, but 'EndDate' is optional.
					/// All dates are in UTC/GMT format, for example, '2005-05-03T17:00:00Z'
					/// </remarks>
					public DateTime EndDate { get { return _endDate; } set { _endDate = value; } }
					private DateTime _endDate = DateTime.Now;

					/// <summary>
					/// Gets or sets the first name of the buyer.
					/// </summary>
					public string FirstName { get { return _firstName; } set { _firstName = value; } }
					private string _firstName = string.Empty;

					/// <summary>
					/// Gets or sets the invoice number of the transaction.
					/// </summary>
					/// <remarks>
					/// This parameter is required if searching for a transaction
					/// that was not initiated via API, such as an eBay checkout.
					/// </remarks>
					public string InvoiceNumber { get { return _invoiceNumber; } set { _invoiceNumber = value; } }
					private string _invoiceNumber = string.Empty;

					/// <summary>
					/// Gets or sets the last name of the buyer.
					/// </summary>
					public string LastName { get { return _lastName; } set { _lastName = value; } }
					private string _lastName = string.Empty;
					
					/// <summary>
					/// Gets or sets the middle name of the buyer.
					/// </summary>
					public string MiddleName { get { return _middleName; } set { _middleName = value; } }
					private string _middleName = string.Empty;
					
					/// <summary>
					/// Gets or sets the purchaser-specific tracking number for the specific transaction.
					/// </summary>
					/// <remarks>
					/// This parameter is searched first without a value specified for the 'TransactionID' parameter, followed by 'RECEIPTID'.
					/// </remarks>
					public string ReceiptID { get { return _receiptID; } set { _receiptID = value; } }
					private string _receiptID = string.Empty;
					
					/// <summary>
					/// Gets or sets the primary email address of the merchant.
					/// </summary>
					/// <remarks>
					/// This parameter is required if searching for a transaction
					/// that was not initiated via API, such as an eBay checkout.
					/// </remarks>
					public string ReceiverEmail { get { return _receiverEmail; } set { _receiverEmail = value; } }
					private string _receiverEmail = string.Empty;

					/// <summary>
					/// Gets or sets a salutation to the first name outputted in the search results, such as 'Mr', 'Ms' and 'Dr'.
					/// </summary>
					public string Salutation { get { return _salutation; } set { _salutation = value; } }
					private string _salutation = string.Empty;
					
					/// <summary>
					/// Gets or sets the starting date to retrieve transactions from.
					/// </summary>
					/// <remarks>
					/// 'StartDate' must be specified, but 'EndDate' is optional.
					/// All dates are in UTC/GMT format, for example, '2005-05-03T17:00:00Z'.
					/// </remarks>
					public DateTime StartDate { get { return _startDate; } set { _startDate = value; } }
					private DateTime _startDate = DateTime.Now;
					
					/// <summary>
					/// Gets or sets a suffix to the first name outputted in the search results, such as 'Jr', 'II', and 'III'.
					/// </summary>
					public string Suffix { get { return _suffix; } set { _suffix = value; } }
					private string _suffix = string.Empty;

					/// <summary>
					/// Gets or sets the payment transaction class for which to search.
					/// </summary>
					public TransactionClass TransactionClass { get { return _transactionClass; } set { _transactionClass = value; } }
					private TransactionClass _transactionClass;

					/// <summary>
					/// Gets or sets the PayPal transaction ID of the transaction.
					/// </summary>
					/// <remarks>
					/// This parameter takes priority over other parameter values.  If the 'TransactionID' parameter
					/// is specified along with other parameters, the 'TransactionID' prevails and other search criteria are ignored.
					/// </remarks>
					public string TransactionID { get { return _transactionID; } set { _transactionID = value; } }
					private string _transactionID = string.Empty;
					
					/// <summary>
					/// Gets or sets the status of the transaction.
					/// </summary>
					public TransactionStatus TransactionStatus { get { return _transactionStatus; } set { _transactionStatus = value; } }
					/// <summary>
					/// A new search request filters on Success unless TransactionStatus is set.
					/// </summary>
					private TransactionStatus _transactionStatus = TransactionStatus.Success;
				}

				/// <summary>
				/// Represents a TransactionSearch response.
				/// </summary>
				public sealed class TransactionSearchResponse : ApiResponseBase
				{
					/// <summary>
					/// Gets the found transactions.
					/// </summary>
					public TransactionInfo[] Transactions { get { return _transactions; } }
					private TransactionInfo[] _transactions = new TransactionInfo[0];

					/// <summary>
					/// Initializes a TransactionSearchResponse object with specified API response values.
					/// </summary>
					/// <param name="values">A set of values returned from a successful API request.</param>
					public TransactionSearchResponse(string values) : base(values)
					{
						if (String.IsNullOrEmpty(values)) { throw new ArgumentException("values is null or empty."); }

						int transactionCount = 0;
						// Transactions are counted by L_TIMESTAMPn from index 0 and stop at the
						// first missing index. The other L_ fields for each index are read without
						// a presence check.
						while (HeaderValues.Contains("L_TIMESTAMP" + transactionCount.ToString())) { transactionCount++; }

						_transactions = new TransactionInfo[transactionCount];
						for (int index = 0; index < transactionCount; index++)
						{
							decimal transactionAmount = 0;
							decimal.TryParse(HeaderValues["L_AMT" + index.ToString()], out transactionAmount);
							string transactionEmail = HeaderValues["L_EMAIL" + index.ToString()];
							decimal transactionFee = 0;
							decimal.TryParse(HeaderValues["L_FEEAMT" + index.ToString()], out transactionFee);
							string transactionName = HeaderValues["L_NAME" + index.ToString()];
							decimal transactionNet = 0;
							decimal.TryParse(HeaderValues["L_NETAMT" + index.ToString()], out transactionNet);
							// A malformed timestamp throws FormatException out of the constructor,
							// so one bad row fails the whole search result.
							DateTime transactionTimestamp = Convert.ToDateTime(HeaderValues["L_TIMESTAMP" + index.ToString()]);
							string transactionTimeZone = HeaderValues["L_TIMEZONE" + index.ToString()];
							string transactionId = HeaderValues["L_TRANSACTIONID" + index.ToString()];
							string transactionStatus = HeaderValues["L_STATUS" + index.ToString()];
							string transactionType = HeaderValues["L_TYPE" + index.ToString()];
							TransactionInfo transactionInfo = new TransactionInfo(transactionAmount, transactionEmail, transactionFee,
								transactionName, transactionNet, transactionTimestamp, transactionTimeZone, transactionId,
								transactionStatus, transactionType);

							_transactions[index] = transactionInfo;
						}
					}

					/// <summary>
					/// Represents a information about a transaction.
					/// </summary>
					public class TransactionInfo
					{
						/// <summary>
						/// Gets the amount of transaction.
						/// </summary>
						public decimal Amount { get { return _amount; } }
						private decimal _amount;
						
						/// <summary>
						/// Gets the email address of the buyer.
						/// </summary>
						public string Email { get { return _email; } }
						private string _email = string.Empty;

						/// <summary>
						/// Gets the fee charged for transaction.
						/// </summary>
						public decimal FeeAmount { get { return _feeAmount; } }
						private decimal _feeAmount;

						/// <summary>
						/// Gets a flag that indicates whether the email address is the primary email address or a subscribed email address.
						/// </summary>
						public bool IsRecipient { get { return _isRecipient; } }
						private bool _isRecipient;
						
						/// <summary>
						/// Gets the name of buyer.
						/// </summary>
						public string Name { get { return _name; } }
						private string _name = string.Empty;

						/// <summary>
						/// Gets the net amount of transaction.
						/// </summary>
						public decimal NetAmount { get { return _netAmount; } }
						private decimal _netAmount;
						
						/// <summary>
						/// Gets the time stamp of a transaction.
						/// </summary>
						public DateTime TimeStamp { get { return _timeStamp; } }
						private DateTime _timeStamp = DateTime.Now;
						
						/// <summary>
						/// Gets the time zone of a transaction.
						/// </summary>
						public string TimeZone { get { return _timeZone; } }
						private string _timeZone = string.Empty;
						
						/// <summary>
						/// Gets the transaction ID of a transaction.
						/// </summary>
						public string TransactionID { get { return _transactionID; } }
						private string _transactionID = string.Empty;
						
						/// <summary>
						/// Gets the transaction status of a transaction.
						/// </summary>
						public string TransactionStatus { get { return _transactionStatus; } }
						private string _transactionStatus = string.Empty;

						/// <summary>
						/// Gets the cessation type of transaction.
						/// </summary>
						public string TransactionType { get { return _transactionType; } }
						private string _transactionType = string.Empty;
						
						/// <summary>
						/// Initializes a TransactionInfo object with specified values.
						/// </summary>
						/// <param name="amount">The amount of transaction.</param>
						/// <param name="email">The email address of the buyer.</param>
						/// <param name="feeAmount">The fee charged for transaction.</param>
						/// <param name="name">The name of buyer.</param>
						/// <param name="netAmount">The net amount of transaction.</param>
						/// <param name="timestamp">The time stamp of a transaction.</param>
						/// <param name="timezone">The time zone of a transaction.</param>
						/// <param name="transactionID">The transaction ID of a transaction.</param>
						/// <param name="transactionStatus">The transaction status of a transaction.</param>
						/// <param name="transactionType">The cessation type of transaction.</param>
						public TransactionInfo(decimal amount, string email, decimal feeAmount, string name, decimal netAmount,
							DateTime timestamp, string timezone, string transactionID, string transactionStatus, string transactionType)
						{
							_amount = amount;
							_email = email;
							_feeAmount = feeAmount;
							// IsRecipient is derived from the sign of the amount: a positive
							// amount counts as received, and zero or negative does not.
							_isRecipient = (_amount > 0);
							_name = name;
							_netAmount = netAmount;
							_timeStamp = timestamp;
							_timeZone = timezone;
							_transactionID = transactionID;
							_transactionStatus = transactionStatus;
							_transactionType = transactionType;
						}
					}
				}

				/// <summary>
				/// Specifies a transaction class.
				/// </summary>
				public enum TransactionClass
				{
					/// <summary>
					/// Specifies all transactions.
					/// </summary>
					All,
					/// <summary>
					/// Specifies general sent transactions.
					/// </summary>
					Sent,
					/// <summary>
					/// Specifies general received transactions.
					/// </summary>
					Received,
					/// <summary>
					/// Specifies mass payment transactions.
					/// </summary>
					MassPay,
					/// <summary>
					/// Specifies money request transactions.
					/// </summary>
					MoneyRequest,
					/// <summary>
					/// Specifies funds added to a balance transactions.
					/// </summary>
					FundsAdded,
					/// <summary>
					/// Specifies funds withdrawn from a balance transactions.
					/// </summary>
					FundsWithdrawn,
					/// <summary>
					/// Specifies referral transactions.
					/// </summary>
					Referral,
					/// <summary>
					/// Specifies fee transactions.
					/// </summary>
					Fee,
					/// <summary>
					/// Specifies subscription payment transactions.
					/// </summary>
					Subscription,
					/// <summary>
					/// Specifies dividend payment transactions.
					/// </summary>
					Dividend,
					/// <summary>
					/// Specifies bill payment transactions.
					/// </summary>
					Billpay,
					/// <summary>
					/// Specifies refund transactions.
					/// </summary>
					Refund,
					/// <summary>
					/// Specifies currency exchange transactions.
					/// </summary>
					CurrencyConversions,
					/// <summary>
					/// Specifies balance transfer transactions.
					/// </summary>
					BalanceTransfer,
					/// <summary>
					/// Specifies payment reversal transactions.
					/// </summary>
					Reversal,
					/// <summary>
					/// Specifies shipping fee transactions.
					/// </summary>
					Shipping,
					/// <summary>
					/// Specifies cancellation transactions.
					/// </summary>
					BalanceAffecting,
					/// <summary>
					/// Specifies eCheck transactions.
					/// </summary>
					ECheck
				}

				/// <summary>
				/// Specifies a transaction status.
				/// </summary>
				public enum TransactionStatus
				{
					Pending,
					Processing,
					Success,
					Denied,
					Reversed
				}
			}

			/// <summary>
			/// A class represent an API response base.
			/// </summary>
			public abstract class ApiResponseBase
			{
				/// <summary>
				/// Gets the build number returned by the operation.
				/// </summary>
				public string Build { get { return _build; } }
				private string _build = string.Empty;
				
				/// <summary>
				/// Gets the correlation ID in case you need to contact PayPal Customer Service.
				/// </summary>
				public string CorrelationID { get { return _correlationID; } }
				private string _correlationID = string.Empty;
				
				/// <summary>
				/// Gets the response errors for the API response.
				/// </summary>
				public ResponseError[] Errors { get { return _errors; } }
				private ResponseError[] _errors = new ResponseError[0];

				/// <summary>
				/// Gets an UrlEncodedNameValuePairsCollection of the header values returned by the operation.
				/// </summary>
				protected Collections.UrlEncodedNameValuePairsCollection HeaderValues
				{
					get { return _headerValues; }
					set { _headerValues = value; }
				}
				private Collections.UrlEncodedNameValuePairsCollection _headerValues = new Evrelix.Collections.UrlEncodedNameValuePairsCollection();

				/// <summary>
				/// Gets whether or not the API call was successful.
				/// </summary>
				public bool Success { get { return _success; } }
				private bool _success;

				/// <summary>
				/// Gets the timestamp of the response returned by the operation.
				/// </summary>
				public DateTime TimeStamp { get { return _timestamp; } }
				private DateTime _timestamp = DateTime.Now;
				
				/// <summary>
				/// Gets the version number returned by the operation. This is not your API version.
				/// </summary>
				public string Version { get { return _version; } }
				private string _version = string.Empty;
				
				/// <summary>
				/// Initializes an ApiResponseBase object with specified values and does standard response checks for PayPal. This is an abstract class.
				/// </summary>
				/// <param name="values">A set of values returned from a successful API request.</param>
				/// <exception cref="ArgumentException">Thrown if values is null or empty.</exception>
				public ApiResponseBase(string values)
				{
					if (String.IsNullOrEmpty(values)) { throw new ArgumentException("values is null or empty."); }

					// The response text is split on "&" into name and value pairs before any field
					// is read. Derived classes read HeaderValues only after this base constructor
					// has run.
					_headerValues.LoadString(values, "&");
					if (_headerValues.Contains("ACK"))
					{
						// Success is true only for the exact, case-sensitive values "Success" and
						// "SuccessWithWarning". Any other ACK, or no ACK at all, leaves Success
						// false.
						if (_headerValues["ACK"] == "Success" || _headerValues["ACK"] == "SuccessWithWarning")
						{
							_success = true;
						}
						// Errors are collected only for these ACK values. A response with no ACK,
						// or another ACK value, has an empty Errors array.
						if (_headerValues["ACK"] == "Error" || _headerValues["ACK"] == "Warning" || _headerValues["ACK"] == "Failure")
						{
							_success = false;

							// load errors
							int errorCount = 0;
							// Errors are counted from L_ERRORCODE0 upward, stopping at the first
							// missing index.
							while (_headerValues.Contains("L_ERRORCODE" + errorCount.ToString())) { errorCount++; }

							_errors = new ResponseError[errorCount];
							for (int index = 0; index < errorCount; index++)
							{
								string responseError = _headerValues["L_ERRORCODE" + index.ToString()];
								string responseShortMessage = _headerValues["L_SHORTMESSAGE" + index.ToString()];
								string responseLongMessage = _headerValues["L_LONGMESSAGE" + index.ToString()];
								string responseSeverityCode = _headerValues["L_SEVERITYCODE" + index.ToString()];
								// A slot stays null when any of its four fields is empty, so
								// Errors can contain null entries.
								if (!string.IsNullOrEmpty(responseError) && !string.IsNullOrEmpty(responseShortMessage) &&
									!string.IsNullOrEmpty(responseLongMessage) && !string.IsNullOrEmpty(responseSeverityCode))
								{
									ResponseError error = new ResponseError(responseError, responseShortMessage,
										responseLongMessage, responseSeverityCode);
									_errors[index] = error;
								}
							}
						}
					}
					if (_headerValues.Contains("BUILD"))
					{
						_build = _headerValues["BUILD"];
					}
					if (_headerValues.Contains("CORRELATIONID"))
					{
						_correlationID = _headerValues["CORRELATIONID"];
					}
					if (_headerValues.Contains("TIMESTAMP"))
					{
						// A TIMESTAMP that does not parse sets the timestamp to DateTime.MinValue,
						// because TryParse overwrites the out field on failure.
						DateTime.TryParse(_headerValues["TIMESTAMP"], out _timestamp);
					}
					if (_headerValues.Contains("VERSION"))
					{
						_version = _headerValues["VERSION"];
					}
				}

				/// <summary>
				/// Deconstructs an ApiResponseBase object.
				/// </summary>
				~ApiResponseBase()
				{
					// clean up
					_errors = null;
					_headerValues = null;
				}

				/// <summary>
				/// Returns a string that represents the current object.
				/// </summary>
				/// <returns>A string that represents the current object.</returns>
				public string GetHeaderValues()
				{
					// This rebuilds the "&"-joined text from the parsed pairs and decodes it, for
					// display or logging.
					return HttpUtility.UrlDecode(_headerValues.ToString("&"));
				}

				/// <summary>
				/// Represents a response error.
				/// </summary>
				public sealed class ResponseError
				{
					/// <summary>
					/// Gets the error code.
					/// </summary>
					public string Code { get { return _code; } }
					private string _code = string.Empty;

					/// <summary>
					/// Gets the short error message.
					/// </summary>
					public string ShortMessage { get { return _shortMessage; } }
					private string _shortMessage = string.Empty;

					/// <summary>
					/// Gets the long error message.
					/// </summary>
					public string LongMessage { get { return _longMessage; } }
					private string _longMessage = string.Empty;

					/// <summary>
					/// Gets the severity code of the notification.
					/// </summary>
					/// <remarks>
					/// If any error or warning messages are returned, this parameter is included.  Severity codes are:
					/// Error
					/// Warning 
					/// </remarks>
					public string SeverityCode { get { return _severityCode; } }
					private string _severityCode = string.Empty;
					
					/// <summary>
					/// Initializes a ResponseError object with specified values.
					/// </summary>
					/// <param name="code">The error code.</param>
					/// <param name="longMessage">The long error message.</param>
					/// <param name="severityCode">The error severity code.</param>
					/// <param name="shortMessage">The short error message.</param>
					/// <exception cref="ArgumentException">Thrown if code is null or empty.</exception>
					/// <exception cref="ArgumentException">Thrown if longMessage is null or empty.</exception>
					/// <exception cref="ArgumentException">Thrown if severityCode is null or empty.</exception>
					/// <exception cref="ArgumentException">Thrown if shortMessage is null or empty.</exception>
					public ResponseError(string code, string shortMessage, string longMessage, string severityCode)
					{
						if (String.IsNullOrEmpty(code)) { throw new ArgumentException("code is null or empty."); }
						if (String.IsNullOrEmpty(shortMessage)) { throw new ArgumentException("shortMessage is null or empty."); }
						if (String.IsNullOrEmpty(longMessage)) { throw new ArgumentException("longMessage is null or empty."); }
						if (String.IsNullOrEmpty(severityCode)) { throw new ArgumentException("severityCode is null or empty."); }

						_code = code;
						_longMessage = longMessage;
						_severityCode = severityCode;
						_shortMessage = shortMessage;
					}

					/// <summary>
					/// Returns a string that represents the current object.
					/// </summary>
					/// <returns>A string that represents the current object.</returns>
					public override string ToString()
					{
						// The four fields are joined in query-string style, so a message that
						// contains "&" or "=" cannot be split back apart reliably.
						return "Code=" + _code + "&ShortMessage=" + _shortMessage + "&LongMessage=" + _longMessage + "&SeverityCode=" + _severityCode;
					}
				}
			}

			/// <summary>
			/// Represents a PayPal API profile.
			/// </summary>
			public sealed class ProfileInfo
			{
				/// <summary>
				/// Gets flag of whether or not to use a live merchant server.  A value of false indicates to use a Sandbox merchant server.
				/// </summary>
				public bool IsLive { get { return _isLive; } }
				private bool _isLive;
				
				/// <summary>
				/// Gets password used by the merchant to authenticate calls.
				/// </summary>
				public string Password { get { return _password; } }
				private string _password = string.Empty;
				
				/// <summary>
				/// Gets the server URI to use based on IsLive value, or sets another NVP endpoint.
				/// </summary>
				public string ServerUri { get { return _serverUri; } set { _serverUri = value; } }
				private string _serverUri = string.Empty;
				
				/// <summary>
				/// Gets signature used by the merchant to authenticate calls.
				/// </summary>
				public string Signature { get { return _signature; } }
				private string _signature = string.Empty;
				
				/// <summary>
				/// Gets username used by the merchant to authenticate calls.
				/// </summary>
				public string Username { get { return _username; } }
				private string _username = string.Empty;

				/// <summary>
				/// Gets version used by the merchant to authenticate calls.
				/// </summary>
				public string Version { get { return _version; } }
				private string _version = string.Empty;
				
				/// <summary>
				/// Initialies a ProfileInfo object with specified values.
				/// </summary>
				/// <param name="isLive">A flag of whether or not to use a live merchant server.  A value of false indicates to
				/// use a Sandbox merchant server.</param>
				/// <param name="username">The username used by the merchant to authenticate calls.</param>
				/// <param name="password">The password used by the merchant to authenticate calls.</param>
				/// <param name="signature">The signature used by the merchant to authenticate calls.</param>
				/// <param name="version">The version used by the merchant to authenticate calls.</param>
				/// <exception cref="ArgumentException">Thrown if username is null or empty.</exception>
				/// <exception cref="ArgumentException">Thrown if password is null or empty.</exception>
				/// <exception cref="ArgumentException">Thrown if signature is null or empty.</exception>
				/// <exception cref="ArgumentException">Thrown if version is null or empty.</exception>
				public ProfileInfo(bool isLive, string username, string password, string signature, string version)
				{
					if (String.IsNullOrEmpty(username)) { throw new ArgumentException("username is null or empty."); }
					if (String.IsNullOrEmpty(password)) { throw new ArgumentException("password is null or empty."); }
					if (String.IsNullOrEmpty(signature)) { throw new ArgumentException("signature is null or empty."); }
					if (String.IsNullOrEmpty(version)) { throw new ArgumentException("version is null or empty."); }

					_isLive = isLive;
					_password = password;
					// IsLive chooses between the live and sandbox NVP endpoints. Both the API
					// calls and the checkout redirects follow this flag.
					if (isLive)
					{
						_serverUri = "https://api-3t.paypal.com/nvp/";
					}
					else
					{
						_serverUri = "https://api-3t.sandbox.paypal.com/nvp/";
					}
					_signature = signature;
					_username = username;
					_version = version;
				}
			}

			/// <summary>
			/// A class for PayPal Express Checkout API methods.
			/// </summary>
			public sealed class ExpressCheckout
			{
				/// <summary>
				/// Calls the 'DoExpressCheckoutPayment' PayPal Express Checkout API method with a specified security profile and request.
				/// </summary>
				/// <param name="profile">A security profile.</param>
				/// <param name="request">A request.</param>
				/// <exception cref="ArgumentNullException">Thrown if info is null.</exception>
				/// <exception cref="ArgumentNullException">Thrown if request is null.</exception>
				/// <returns>A DoExpressCheckoutPaymentResponse.</returns>
				public static DoExpressCheckoutPaymentResponse DoExpressCheckoutPayment(ProfileInfo profile, DoExpressCheckoutPaymentRequest request)
				{
					if (profile == null) { throw new ArgumentNullException("info"); }
					if (request == null) { throw new ArgumentNullException("request"); }

					Collections.AttributesList attributeList = new Evrelix.Collections.AttributesList();
					// Every amount uses the culture-dependent "N" format. Example: 1234.5 becomes
					// "1,234.50" under en-US.
					attributeList.Add("AMT", request.Amount.ToString("N"));
					attributeList.Add("CURRENCYCODE", request.CurrencyCode);
					if (!string.IsNullOrEmpty(request.Custom))
					{
						attributeList.Add("CUSTOM", request.Custom);
					}
					if (!string.IsNullOrEmpty(request.Description))
					{
						attributeList.Add("DESC", request.Description);
					}
					attributeList.Add("HANDLINGAMT", request.HandlingAmount.ToString("N"));
					if (!string.IsNullOrEmpty(request.InvoiceID))
					{
						attributeList.Add("INVNUM", request.InvoiceID);
					}
					attributeList.Add("ITEMAMT", request.ItemAmount.ToString("N"));
					// Line items are numbered from 0 in array order. Each item sends up to five L_
					// fields, including tax; L_NUMBER only when the item has a number.
					if (request.Items.Length > 0)
					{
						for (int itemIndex = 0; itemIndex < request.Items.Length; itemIndex++)
						{
							DoExpressCheckoutPaymentRequest.OrderItem item = request.Items[itemIndex];
							attributeList.Add("L_NAME" + itemIndex.ToString(), item.Name);
							if (!string.IsNullOrEmpty(item.Number))
							{
								attributeList.Add("L_NUMBER" + itemIndex.ToString(), item.Number);
							}
							attributeList.Add("L_QTY" + itemIndex.ToString(), item.Quantity.ToString());
							attributeList.Add("L_AMT" + itemIndex.ToString(), item.Amount.ToString("N"));
							attributeList.Add("L_TAXAMT" + itemIndex.ToString(), item.TaxAmount.ToString("N"));
						}
					}
					attributeList.Add("METHOD", "DoExpressCheckoutPayment");
					if (!string.IsNullOrEmpty(request.NotifyUri))
					{
						attributeList.Add("NOTIFYURL", request.NotifyUri);
					}
					// PAYERID and TOKEN are sent even when empty. They normally come from
					// GetExpressCheckoutDetails for the same checkout.
					attributeList.Add("PAYERID", request.PayerID);
					// PAYMENTACTION is always "Sale". The same value is sent by
					// SetExpressCheckout.
					attributeList.Add("PAYMENTACTION", "Sale");
					attributeList.Add("PWD", profile.Password);
					attributeList.Add("SHIPPINGAMT", request.ShippingAmount.ToString("N"));
					attributeList.Add("SIGNATURE", profile.Signature);
					attributeList.Add("TAXAMT", request.TaxAmount.ToString("N"));
					attributeList.Add("TOKEN", request.Token);
					attributeList.Add("USER", profile.Username);
					attributeList.Add("VERSION", profile.Version);

					string url = String.Empty;
					string response = HttpUtility.UrlDecode(Net.DownloadString(profile.ServerUri, 30000, 60000, true, "", "POST", attributeList, out url));
					attributeList.Clear();
					attributeList = null;
					
					return new DoExpressCheckoutPaymentResponse(response);
				}

				/// <summary>
				/// Calls the 'GetExpressCheckoutDetails' PayPal Express Checkout API method with a specified security profile and request.
				/// </summary>
				/// <param name="profile">A security profile.</param>
				/// <param name="token">The token id.</param>
				/// <returns></returns>
				public static GetExpressCheckoutDetailsResponse GetExpressCheckoutDetails(ProfileInfo profile, string token)
				{
					if (profile == null) { throw new ArgumentNullException("profile"); }
					if (String.IsNullOrEmpty(token)) { throw new ArgumentException("token is null or empty."); }

					Collections.AttributesList attributeList = new Evrelix.Collections.AttributesList();
					attributeList.Add("METHOD", "GetExpressCheckoutDetails");
					attributeList.Add("PWD", profile.Password);
					attributeList.Add("SIGNATURE", profile.Signature);
					attributeList.Add("TOKEN", token);
					attributeList.Add("USER", profile.Username);
					attributeList.Add("VERSION", profile.Version);

					string url = String.Empty;
					string response = HttpUtility.UrlDecode(Net.DownloadString(profile.ServerUri, 30000, 60000, true, "", "POST", attributeList, out url));
					attributeList.Clear();
					attributeList = null;
					
					return new GetExpressCheckoutDetailsResponse(response);
				}

				/// <summary>
				/// Redirects a client to PayPal's Express Checkout URL.
				/// </summary>
				/// <param name="context">A reference to the HttpContext.</param>
				/// <param name="profile">A security profile.</param>
				/// <param name="token">The token being redirected to.</param>
				/// <remarks>You should have the receiving page prevent caching so no one can reuse the token.
				/// Use Session and Cache Technique 8 from RFC 2616 Hypertext Transfer Protocol.</remarks>
				public static void RedirectToPayPalCheckout(HttpContext context, ProfileInfo profile, string token)
				{
					if (context == null) { throw new ArgumentNullException("context"); }
					if (profile == null) { throw new ArgumentNullException("profile"); }
					if (String.IsNullOrEmpty(token)) { throw new ArgumentException("token is null or empty."); }

					// Response.Redirect with one argument also sets 302 and ends the response,
					// which raises ThreadAbortException in the calling page. Code placed after
					// this call in the caller does not run.
					context.Response.StatusCode = 302;
					if (profile.IsLive)
					{
						// The token is appended as it is. The caller passes the value returned by
						// SetExpressCheckout.
						context.Response.Redirect("https://www.paypal.com/cgi-bin/webscr?cmd=_express-checkout&token=" + token);
					}
					else
					{
						context.Response.Redirect("https://www.sandbox.paypal.com/cgi-bin/webscr?cmd=_express-checkout&token=" + token);
					}
				}

				/// <summary>
				/// Redirects the client to PayPal's Express Checkout URL.
				/// </summary>
				/// <param name="profile">A security profile.</param>
				/// <param name="token">The token being redirected to.</param>
				public static void RedirectToPayPalCheckout(ProfileInfo profile, string token)
				{
					if (profile == null) { throw new ArgumentNullException("profile"); }
					if (String.IsNullOrEmpty(token)) { throw new ArgumentException("token is null or empty."); }
					
					if (profile.IsLive)
					{
						// Process.Start with a URL opens the default browser, so this overload is
						// only meaningful in a desktop process.
						System.Diagnostics.Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_express-checkout&token=" + token);
					}
					else
					{
						System.Diagnostics.Process.Start("https://www.sandbox.paypal.com/cgi-bin/webscr?cmd=_express-checkout&token=" + token);
					}
				}

				/// <summary>
				/// Calls the 'SetExpressCheckout' PayPal Express Checkout API method with a specified security profile and request.
				/// </summary>
				/// <param name="profile">A security profile.</param>
				/// <param name="request">A security request.</param>
				/// <returns></returns>
				public static SetExpressCheckoutResponse SetExpressCheckout(ProfileInfo profile, SetExpressCheckoutRequest request)
				{
					if (profile == null) { throw new ArgumentNullException("profile"); }
					if (request == null) { throw new ArgumentNullException("request"); }

					// Only an exact zero is rejected here.
					if (request.Amount == 0)
					{
						throw new ArgumentOutOfRangeException("amount is zero.");
					}
					if (String.IsNullOrEmpty(request.CurrencyCode))
					{
						throw new ArgumentException("CurrencyCode is null or empty.");
					}
					if (String.IsNullOrEmpty(request.BuyerEmail))
					{
						throw new ArgumentException("BuyerEmail is null or empty.");
					}
					if (String.IsNullOrEmpty(request.InvoiceID))
					{
						throw new ArgumentException("InvoiceID is null or empty.");
					}
					if (String.IsNullOrEmpty(request.ReturnUri))
					{
						throw new ArgumentException("ReturnUri is null or empty.");
					}
					if (String.IsNullOrEmpty(request.CancelUri))
					{
						throw new ArgumentException("CancelUri is null or empty.");
					}
					// PageStyle is checked for null separately because the empty string is allowed
					// and simply means no PAGESTYLE pair is sent.
					if (request.PageStyle == null)
					{
						throw new ArgumentNullException("PageStyle");
					}

					Collections.UrlEncodedNameValuePairsCollection headerValues = new Evrelix.Collections.UrlEncodedNameValuePairsCollection();
					headerValues.Add("AMT", request.Amount.ToString("N"));
					headerValues.Add("EMAIL", request.BuyerEmail);
					headerValues.Add("CANCELURL", request.CancelUri);
					headerValues.Add("CURRENCYCODE", request.CurrencyCode);
					if (!string.IsNullOrEmpty(request.Custom))
					{
						headerValues.Add("CUSTOM", request.Custom);
					}
					if (!string.IsNullOrEmpty(request.Description))
					{
						headerValues.Add("DESC", request.Description);
					}
					// PayPal's flag has the opposite sense: DisplayShippingAddress true sends
					// NOSHIPPING=0, and false sends NOSHIPPING=1.
					if (request.DisplayShippingAddress)
					{
						headerValues.Add("NOSHIPPING", "0");
					}
					else
					{
						headerValues.Add("NOSHIPPING", "1");
					}
					headerValues.Add("INVNUM", request.InvoiceID);
					headerValues.Add("MAXAMT", request.MaximumAmount.ToString("N"));
					headerValues.Add("METHOD", "SetExpressCheckout");
					if (request.PageStyle != string.Empty)
					{
						headerValues.Add("PAGESTYLE", request.PageStyle);
					}
					headerValues.Add("PAYMENTACTION", "Sale");
					headerValues.Add("PWD", profile.Password);
					// REQCONFIRMSHIPPING is sent only when it is required. Otherwise the pair is
					// omitted.
					if (request.RequireConfirmedAddress)
					{
						headerValues.Add("REQCONFIRMSHIPPING", "1");
					}
					headerValues.Add("RETURNURL", request.ReturnUri);
					headerValues.Add("SIGNATURE", profile.Signature);
					headerValues.Add("USER", profile.Username);
					headerValues.Add("VERSION", profile.Version);
					string url = String.Empty;
					// Unlike the other calls, this response is passed to the parser without
					// UrlDecode. Its values stay in URL-encoded form, for example a token that
					// contains "-" or "%2d".
					string response = Net.DownloadString(profile.ServerUri, 30000, 60000, true, "", "POST", (Collections.AttributesList)headerValues, out url);
					headerValues.Clear();
					headerValues = null;
					
					// An empty response from a failed call makes this constructor throw
					// ArgumentException.
					return new SetExpressCheckoutResponse(response);
				}

				/// <summary>
				/// Represents a DoExpressCheckoutPayment request.
				/// </summary>
				public sealed class DoExpressCheckoutPaymentRequest : ApiRequestBase
				{
					/// <summary>
					/// Gets or sets the handling amount of the purchase.
					/// </summary>
					public decimal HandlingAmount { get { return _handlingAmount; } set { _handlingAmount = value; } }
					private decimal _handlingAmount;
					
					/// <summary>
					/// Gets or sets the item amount of the purchase.
					/// </summary>
					public decimal ItemAmount { get { return _itemAmount; } set { _itemAmount = value; } }
					private decimal _itemAmount;
					
					/// <summary>
					/// Gets or sets a list of items to include in the purchase.
					/// </summary>
					public OrderItem[] Items  { get { return _items; } set { _items = value; } }
					private OrderItem[] _items = new OrderItem[0];

					/// <summary>
					/// Gets or sets an optional URL for receiving Instant Payment Notification (IPN) about this transaction.
					/// </summary>
					/// <remarks>
					/// Can be 2048 characters in length.
					/// </remarks>
					public string NotifyUri
					{
						get { return _notifyUri; }
						set
						{
							_notifyUri = value;
						}
					}
					private string _notifyUri = string.Empty;

					/// <summary>
					/// Gets or sets unique PayPal customer account identification number.
					/// </summary>
					/// <remarks>
					/// Can be 13 characters in length.
					/// </remarks>
					public string PayerID
					{
						get { return _payerID; }

						set
						{
							_payerID = value;
						}
					}
					private string _payerID = string.Empty;
					
					/// <summary>
					/// Gets or sets the shipping amount of the purchase.
					/// </summary>
					public decimal ShippingAmount { get { return _shippingAmount; } set { _shippingAmount = value; } }
					private decimal _shippingAmount;
					
					/// <summary>
					/// Gets or sets the tax amount of the purchase.
					/// </summary>
					public decimal TaxAmount { get { return _taxAmount; } set { _taxAmount = value; } }
					private decimal _taxAmount;

					/// <summary>
					/// Gets or sets the token for the transaction.
					/// </summary>
					/// <remarks>
					/// Can be 20 characters in length.
					/// </remarks>
					public string Token
					{
						get { return _token; }
						set
						{
							_token = value;
						}
					}
					private string _token = string.Empty;
					
					/// <summary>
					/// Class for order items to include in the purchase.
					/// </summary>
					public class OrderItem
					{
						/// <summary>
						/// Gets the purchase amount.
						/// </summary>
						public decimal Amount { get { return _amount; } }
						private decimal _amount;
						
						/// <summary>
						/// Gets the item name.
						/// </summary>
						public string Name { get { return _name; } }
						private string _name = string.Empty;

						/// <summary>
						/// Gets the item number.
						/// </summary>
						public string Number { get { return _number; } }
						private string _number = string.Empty;

						/// <summary>
						/// Gets the item quantity.
						/// </summary>
						public int Quantity { get { return _quantity; } }
						private int _quantity;

						/// <summary>
						/// Gets the tax ammount for the item.
						/// </summary>
						public decimal TaxAmount { get { return _taxAmount; } }
						private decimal _taxAmount;
						
						/// <summary>
						/// Initializes an OrderItem object with specified values.
						/// </summary>
						/// <param name="name">The item name.</param>
						/// <param name="number">The item number.</param>
						/// <param name="quantity">The item quantity.</param>
						/// <param name="amount">The purchase amount.</param>
						/// <param name="taxAmount">The tax amount for the item.</param>
						/// <exception cref="ArgumentException">Thrown if title is null or empty.</exception>
						/// <exception cref="ArgumentException">Thrown if name contains more than 127 ASCII characters.</exception>
						/// <exception cref="ArgumentException">Thrown if number contains more than 127 ASCII characters.</exception>
						public OrderItem(string name, string number, int quantity, decimal amount, decimal taxAmount)
						{
							if (String.IsNullOrEmpty(name)) { throw new ArgumentException("title is null or empty."); }
							// The name limit counts ASCII bytes, one per character (non-ASCII
							// characters become "?"), so 127 characters is the maximum.
							if ((ASCIIEncoding.ASCII.GetByteCount(name) > 127))
							{
								throw new ArgumentException("title length is greater than 127.");
							}
							if (!String.IsNullOrEmpty(number) && ASCIIEncoding.ASCII.GetByteCount(number) > 127)
							{
								throw new ArgumentException("number length is greater than 127.");
							}

							_amount = amount;
							_name = name;
							_number = number;
							_quantity = quantity;
							_taxAmount = taxAmount;
						}
					}
				}

				/// <summary>
				/// Represents a DoExpressCheckoutPayment response.
				/// </summary>
				/// <remarks>
				/// If OrderTime is empty, this value will be set to DateTime.Now.
				/// </remarks>
				public sealed class DoExpressCheckoutPaymentResponse : ApiResponseBase
				{
					/// <summary>
					/// Gets the total amount of the payment.
					/// </summary>
					public decimal Amount { get { return _amount; } }
					private decimal _amount;
					
					/// <summary>
					/// Gets the currency code of the transaction.
					/// </summary>
					public string CurrencyCode { get { return _currencyCode; } }
					private string _currencyCode = string.Empty;
					
					/// <summary>
					/// Gets the exchange rate if a currency conversion occurred.
					/// </summary>
					public decimal ExchangeRate { get { return _exchangeRate; } }
					private decimal _exchangeRate;

					/// <summary>
					/// Gets the transaction fee amount.
					/// </summary>
					public decimal FeeAmount { get { return _feeAmount; } }
					private decimal _feeAmount;

					/// <summary>
					/// Gets the time/date stamp of payment.
					/// </summary>
					public DateTime OrderTime { get { return _orderTime; } }
					private DateTime _orderTime = DateTime.Now;
					
					/// <summary>
					/// Gets the status of the payment.
					/// </summary>
					/// <remarks>
					/// If the status is Pending, the 'PendingReason' response variable will include
					/// more information about the status of the transaction.
					/// Valid values are:
					/// 
					/// None - No action taken
					/// CompletedType - Payment received; transaction complete
					/// Denied - The payment was denied.  This happens only if the payment was
					/// previously pending because of one of the reasons listed for the
					/// 'PendingReason' element.
					/// Failed - The payment has failed.
					/// Pending - The transaction has started, but not completed.  Statuses are
					/// refreshed as transactions proceed, so check back again if this status
					/// appears.
					/// Refunded - You refunded the payment.
					/// Reversed - A payment was reversed due to a chargeback or other type of
					/// reversal.  The funds have been removed from your account balance and
					/// returned to the buyer.  The reason for the reversal is specified in the
					/// 'ReasonCode' element.
					/// Voided - An authorization for this transaction has been voided.
					/// ExpiredType - This authorization has expired and cannot be captured.
					/// </remarks>
					public string PaymentStatus { get { return _paymentStatus; } }
					private string _paymentStatus = string.Empty;

					/// <summary>
					/// Gets the payment type as specified by 'PaymentType' or 'eCheck' for
					/// eCheck transactions.
					/// </summary>
					public string PaymentType { get { return _paymentType; } }
					private string _paymentType = string.Empty;

					/// <summary>
					/// Gets the reason why the payment is in the state specified in the
					/// 'PaymentStatus' element.
					/// </summary>
					/// <remarks>
					/// For information about this element, please see:
					/// https://www.paypal.com/IntegrationCenter/ic_pendingReasonCodes.html
					/// </remarks>
					public string PendingReason { get { return _pendingReason; } }
					private string _pendingReason = string.Empty;
					
					/// <summary>
					/// Gets the reason for a reversal if 'PaymentStatus' says 'Reversed'.
					/// </summary>
					/// <remarks>
					/// This element is blank for most transactions.
					/// 
					/// For information about this element, please see:
					/// https://www.paypal.com/IntegrationCenter/ic_notify-reasoncodes.html
					/// </remarks>
					public string ReasonCode { get { return _reasonCode; } }
					private string _reasonCode = string.Empty;

					/// <summary>
					/// Gets the total amount of the payment.
					/// </summary>
					public decimal SettleAmount { get { return _settleAmount; } }
					private decimal _settleAmount;

					/// <summary>
					/// Gets the amount of tax charged on payment.
					/// </summary>
					public decimal TaxAmount { get { return _taxAmount; } }
					private decimal _taxAmount;

					/// <summary>
					/// Gets the token.
					/// </summary>
					public string Token { get { return _token; } }
					private string _token = string.Empty;
					
					/// <summary>
					/// Gets the unique PayPal transaction identifier of the payment.
					/// </summary>
					public string TransactionID { get { return _transactionID; } }
					private string _transactionID = string.Empty;

					/// <summary>
					/// Gets the type of payment as specified by Payment Type.
					/// </summary>
					/// <remarks>
					/// Possible values are:
					/// 
					/// CompletedType - The payment has been claimed by both the account holder and the payment
					/// has been deposited.
					/// Pending - Some English-language countries do not have the claimed status available; the status
					/// is changed to Completed when the account holder completes the registration process.
					/// </remarks>
					public string TransactionType { get { return _transactionType; } }
					private string _transactionType = string.Empty;
					
					/// <summary>
					/// Initializes an DoExpressCheckoutPaymentResponse object with specified API response values.
					/// </summary>
					/// <param name="values">A set of values returned from a successful API request.</param>
					/// <exception cref="ArgumentException">Thrown if values is null or empty.</exception>
					public DoExpressCheckoutPaymentResponse(string values) : base(values)
					{
						if (String.IsNullOrEmpty(values)) { throw new ArgumentException("values is null or empty."); }

						if (HeaderValues.Contains("AMT"))
						{
							// The amount fields use TryParse, so a malformed amount becomes 0
							// instead of throwing.
							decimal.TryParse(HeaderValues["AMT"], out _amount);
						}
						if (HeaderValues.Contains("CURRENCYCODE"))
						{
							_currencyCode = HeaderValues["CURRENCYCODE"];
						}
						if (HeaderValues.Contains("EXCHANGERATE"))
						{
							decimal.TryParse(HeaderValues["EXCHANGERATE"], out _exchangeRate);
						}
						if (HeaderValues.Contains("FEEAMT"))
						{
							decimal.TryParse(HeaderValues["FEEAMT"], out _feeAmount);
						}
						// An ORDERTIME that does not parse sets OrderTime to DateTime.MinValue. An
						// absent ORDERTIME keeps the DateTime.Now default.
						if (HeaderValues.Contains("ORDERTIME"))
						{
							DateTime.TryParse(HeaderValues["ORDERTIME"], out _orderTime);
						}
						if (HeaderValues.Contains("PAYMENTSTATUS"))
						{
							_paymentStatus = HeaderValues["PAYMENTSTATUS"];
						}
						if (HeaderValues.Contains("PAYMENTTYPE"))
						{
							_paymentType = HeaderValues["PAYMENTTYPE"];
						}
						if (HeaderValues.Contains("PENDINGREASON"))
						{
							_pendingReason = HeaderValues["PENDINGREASON"];
						}
						if (HeaderValues.Contains("REASONCODE"))
						{
							_reasonCode = HeaderValues["REASONCODE"];
						}
						if (HeaderValues.Contains("SETTLEAMT"))
						{
							decimal.TryParse(HeaderValues["SETTLEAMT"], out _settleAmount);
						}
						if (HeaderValues.Contains("TAXAMT"))
						{
							decimal.TryParse(HeaderValues["TAXAMT"], out _taxAmount);
						}
						if (HeaderValues.Contains("TOKEN"))
						{
							_token = HeaderValues["TOKEN"];
						}
						if (HeaderValues.Contains("TRANSACTIONID"))
						{
							_transactionID = HeaderValues["TRANSACTIONID"];
						}
						if (HeaderValues.Contains("TRANSACTIONTYPE"))
						{
							_transactionType = HeaderValues["TRANSACTIONTYPE"];
						}
					}
				}

				/// <summary>
				/// Represents a GetExpressCheckoutDetails response.
				/// </summary>
				public sealed class GetExpressCheckoutDetailsResponse : ApiResponseBase
				{
					/// <summary>
					/// Gets the address ID.
					/// </summary>
					public string AddressID { get { return _addressID; } }
					private string _addressID = string.Empty;

					/// <summary>
					/// Gets the status of the street address on file with PayPal.
					/// </summary>
					public string AddressStatus { get { return _addressStatus; } }
					private string _addressStatus = string.Empty;
					
					/// <summary>
					/// Gets the email address of the payment recipient
					/// (the merchant).
					/// </summary>
					public string Business { get { return _business; } }
					private string _business = string.Empty;

					/// <summary>
					/// Gets the country/region.
					/// </summary>
					public string CountryCode { get { return _countryCode; } }
					private string _countryCode = string.Empty;
					
					/// <summary>
					/// Gets a free-form field for your own internal use.
					/// </summary>
					public string Custom { get { return _custom; } }
					private string _custom = string.Empty;
					
					/// <summary>
					/// Gets the buyer's account name.
					/// </summary>
					public string Email { get { return _email; } }
					private string _email = string.Empty;

					/// <summary>
					/// Gets the buyer's first name.
					/// </summary>
					public string FirstName { get { return _firstName; } }
					private string _firstName = string.Empty;

					/// <summary>
					/// Gets the invoice number if you specified 'INVOICEID' in the request.
					/// </summary>
					public string InvoiceID { get { return _invoiceID; } }
					private string _invoiceID = string.Empty;
					
					/// <summary>
					/// Gets the buyer's last name.
					/// </summary>
					public string LastName { get { return _lastName; } }
					private string _lastName = string.Empty;

					/// <summary>
					/// Gets the buyer's middle name.
					/// </summary>
					public string MiddleName { get { return _middleName; } }
					private string _middleName = string.Empty;

					/// <summary>
					/// Gets the unique customer ID (encrypted) assigned to the
					/// buyer's account.
					/// </summary>
					/// <remarks>
					/// This is required in an Express Checkout 'DoExpressCheckoutPayment'
					/// request.  Do not use the account holder's email address
					/// for this value, since PayPal support will reject the request.
					/// </remarks>
					public string PayerID { get { return _payerID; } }
					private string _payerID = string.Empty;

					/// <summary>
					/// Gets the buyer's status.
					/// </summary>
					/// <remarks>
					/// This can be either 'verified' or 'unverified'.
					/// 
					/// More infomation on the 'PayerStatus' value can be viewed here:
					/// https://www.paypal.com/IntegrationCenter/ic_Verified-Status-Codes.html
					/// </remarks>
					public string PayerStatus { get { return _payerStatus; } }
					private string _payerStatus = string.Empty;

					/// <summary>
					/// Gets the buyer's phone number.
					/// </summary>
					public string PhoneNumber { get { return _phoneNumber; } }
					private string _phoneNumber = string.Empty;

					/// <summary>
					/// Gets the buyer's salutation.
					/// </summary>
					public string Salutation { get { return _salutation; } }
					private string _salutation = string.Empty;

					/// <summary>
					/// Gets the ship-to city.
					/// </summary>
					public string ShipToCity { get { return _shipToCity; } }
					private string _shipToCity = string.Empty;

					/// <summary>
					/// Gets the ship-to country.
					/// </summary>
					public string ShipToCountryCode { get { return _shipToCountryCode; } }
					private string _shipToCountryCode = string.Empty;
					
					/// <summary>
					/// Gets the ship-to name.
					/// </summary>
					public string ShipToName { get { return _shipToName; } }
					private string _shipToName = string.Empty;

					/// <summary>
					/// Gets the ship-to state.
					/// </summary>
					public string ShipToState { get { return _shipToState; } }
					private string _shipToState = string.Empty;

					/// <summary>
					/// Gets the ship-to street address.
					/// </summary>
					/// <remarks>
					/// This is the delivery address for products, set on the payment pages.
					/// It is not the address on file with PayPal for the account holder.
					/// 
					/// If this field contains a first and second address field (i.e., a
					/// shipping address overwrite), the two values combine together to
					/// a maximum length of 200.
					/// </remarks>
					public string ShipToStreet { get { return _shipToStreet; } }
					private string _shipToStreet = string.Empty;

					/// <summary>
					/// Gets the ship-to street address second line if supplied.
					/// </summary>
					public string ShipToStreet2 { get { return _shipToStreet2; } }
					private string _shipToStreet2 = string.Empty;

					/// <summary>
					/// Gets the ship-to US zip code.
					/// </summary>
					public string ShipToZip { get { return _shipToZip; } }
					private string _shipToZip = string.Empty;
					
					/// <summary>
					/// Gets the suffix.
					/// </summary>
					public string Suffix { get { return _suffix; } }
					private string _suffix = string.Empty;

					/// <summary>
					/// Gets the token of the initial call.
					/// </summary>
					public string Token { get { return _token; } }
					private string _token = string.Empty;

					/// <summary>
					/// Initializes an GetExpressCheckoutDetailsResponse object with specified API response values.
					/// </summary>
					/// <param name="values">A set of values returned from a successful API request.</param>
					/// <exception cref="ArgumentException">Thrown if values is null or empty.</exception>
					public GetExpressCheckoutDetailsResponse(string values) : base(values)
					{
						if (String.IsNullOrEmpty(values)) { throw new ArgumentException("values is null or empty."); }

						if (HeaderValues.Contains("ADDRESSID"))
						{
							_addressID = HeaderValues["ADDRESSID"];
						}
						if (HeaderValues.Contains("ADDRESSSTATUS"))
						{
							_addressStatus = HeaderValues["ADDRESSSTATUS"];
						}
						if (HeaderValues.Contains("BUSINESS"))
						{
							_business = HeaderValues["BUSINESS"];
						}
						if (HeaderValues.Contains("COUNTRYCODE"))
						{
							_countryCode = HeaderValues["COUNTRYCODE"];
						}
						if (HeaderValues.Contains("CUSTOM"))
						{
							_custom = HeaderValues["CUSTOM"];
						}
						if (HeaderValues.Contains("EMAIL"))
						{
							_email = HeaderValues["EMAIL"];
						}
						if (HeaderValues.Contains("FIRSTNAME"))
						{
							_firstName = HeaderValues["FIRSTNAME"];
						}
						if (HeaderValues.Contains("INVNUM"))
						{
							_invoiceID = HeaderValues["INVNUM"];
						}
						if (HeaderValues.Contains("LASTNAME"))
						{
							_lastName = HeaderValues["LASTNAME"];
						}
						if (HeaderValues.Contains("MIDDLENAME"))
						{
							_middleName = HeaderValues["MIDDLENAME"];
						}
						if (HeaderValues.Contains("PAYERID"))
						{
							_payerID = HeaderValues["PAYERID"];
						}
						if (HeaderValues.Contains("PAYERSTATUS"))
						{
							_payerStatus = HeaderValues["PAYERSTATUS"];
						}
						if (HeaderValues.Contains("PHONENUM"))
						{
							_phoneNumber = HeaderValues["PHONENUM"];
						}
						if (HeaderValues.Contains("SALUTATION"))
						{
							_salutation = HeaderValues["SALUTATION"];
						}
						if (HeaderValues.Contains("SHIPTOCITY"))
						{
							_shipToCity = HeaderValues["SHIPTOCITY"];
						}
						if (HeaderValues.Contains("SHIPTOCOUNTRYCODE"))
						{
							_shipToCountryCode = HeaderValues["SHIPTOCOUNTRYCODE"];
						}
						if (HeaderValues.Contains("SHIPTONAME"))
						{
							_shipToName = HeaderValues["SHIPTONAME"];
						}
						if (HeaderValues.Contains("SHIPTOSTATE"))
						{
							_shipToState = HeaderValues["SHIPTOSTATE"];
						}
						if (HeaderValues.Contains("SHIPTOSTREET"))
						{
							_shipToStreet = HeaderValues["SHIPTOSTREET"];
						}
						if (HeaderValues.Contains("SHIPTOSTREET2"))
						{
							_shipToStreet2 = HeaderValues["SHIPTOSTREET2"];
						}
						if (HeaderValues.Contains("SHIPTOZIP"))
						{
							_shipToZip = HeaderValues["SHIPTOZIP"];
						}
						if (HeaderValues.Contains("SUFFIX"))
						{
							_suffix = HeaderValues["SUFFIX"];
						}
						if (HeaderValues.Contains("TOKEN"))
						{
							_token = HeaderValues["TOKEN"];
						}
					}
				}

				/// <summary>
				/// Represents a SetExpressCheckout request.
				/// </summary>
				public sealed class SetExpressCheckoutRequest : ApiRequestBase
				{
					/// <summary>
					/// Gets or sets the buyer's email address.
					/// </summary>
					/// <exception cref="ArgumentException">Thrown if length is greater than 127.</exception>
					/// <exception cref="ArgumentNullException">Thrown if value is null.</exception>
					public string BuyerEmail
					{
						get { return _buyerEmail; }
						set
						{
							// A null value throws ArgumentNullException from GetByteCount, so
							// BuyerEmail can never be null. SetExpressCheckout still rejects an
							// empty one.
							if ((ASCIIEncoding.ASCII.GetByteCount(value) > 127))
							{
								throw new ArgumentException("value length is greater than 127.");
							}
							_buyerEmail = value;
						}
					}
					private string _buyerEmail = string.Empty;
					
					/// <summary>
					/// Gets or sets the URL to which the buyer's browser is returned if the buyer does not
					/// approve the payment (for example, the buyer clicks cancel).
					/// </summary>
					public string CancelUri { get { return _cancelUri; } set { _cancelUri = value; } }
					private string _cancelUri = string.Empty;
					
					/// <summary>
					/// Gets or sets a flag to indicate whether shipping information is to be displayed to
					/// the buyer.  If true, shipping information is displayed.
					/// </summary>
					public bool DisplayShippingAddress
					{
						get { return _displayShippingAddress; }

						set
						{
							_displayShippingAddress = value;
						}
					}
					/// <summary>
					/// A new request shows the shipping address unless this is set to false, which
					/// means NOSHIPPING=0 is sent by default.
					/// </summary>
					private bool _displayShippingAddress = true;
					
					/// <summary>
					/// Gets or sets the expected maximum total amount of the order, including shipping, handling,
					/// and taxes.
					/// </summary>
					public decimal MaximumAmount { get { return _maximumAmount; } set { _maximumAmount = value; } }
					private decimal _maximumAmount;
					
					/// <summary>
					/// Gets or sets the page style for the order.
					/// </summary>
					public string PageStyle
					{
						get { return _pageStyle; }
						set
						{
							// The page style is limited to 30 ASCII bytes. A null value throws
							// ArgumentNullException from GetByteCount.
							if (ASCIIEncoding.ASCII.GetByteCount(value) > 30)
							{
								throw new ArgumentException("value length is greater than 30.");
							}
							_pageStyle = value;
						}
					}
					private string _pageStyle = string.Empty;

					/// <summary>
					/// Gets or sets a flag to indicate that a confirmed shipping address is required.
					/// </summary>
					public bool RequireConfirmedAddress
					{
						get { return _requireConfirmedAddress; }
						set
						{
							_requireConfirmedAddress = value;
						}
					}
					private bool _requireConfirmedAddress;
					
					/// <summary>
					/// Gets or sets the URL to which the buyer is returned if the buyer approves the payment.
					/// </summary>
					public string ReturnUri
					{
						get { return _returnUri; }
						set
						{
							_returnUri = value;
						}
					}
					private string _returnUri = string.Empty;
				}

				/// <summary>
				/// Represents a SetExpressCheckout response.
				/// </summary>
				public sealed class SetExpressCheckoutResponse : ApiResponseBase
				{
					/// <summary>
					/// Gets the token.
					/// </summary>
					public string Token { get { return _token; } }
					private string _token = string.Empty;
					
					/// <summary>
					/// Initializes a SetExpressCheckoutResponse object with specified API response values.
					/// </summary>
					/// <param name="values">A set of values returned from a successful API request.</param>
					/// <exception cref="ArgumentException">Thrown if values is null or empty.</exception>
					public SetExpressCheckoutResponse(string values) : base(values)
					{
						if (String.IsNullOrEmpty(values)) { throw new ArgumentException("values is null or empty."); }

						if (HeaderValues.Contains("TOKEN"))
						{
							_token = HeaderValues["TOKEN"];
						}
					}
				}

				/// <summary>
				/// Represents an abstract PayPal API request.
				/// </summary>
				public abstract class ApiRequestBase
				{
					/// <summary>
					/// Gets or sets the total amount of the payment, including shipping, handling, tax and item includes.
					/// </summary>
					public decimal Amount { get { return _amount; } set { _amount = value; } }
					private decimal _amount;
					
					/// <summary>
					/// Gets or sets the currency code of the transaction.
					/// </summary>
					public string CurrencyCode
					{
						get { return _currencyCode; }

						set
						{
							_currencyCode = value;
						}
					}
					private string _currencyCode = string.Empty;

					/// <summary>
					/// Gets or sets a free-form field you can specify to track something such as a transaction ID or order number.
					/// </summary>
					/// <remarks>
					/// Can be 256 characters in length.
					/// </remarks>
					public string Custom
					{
						get { return _custom; }
						set
						{
							// Custom is limited to 256 bytes. A null value throws here, so the
							// IsNullOrEmpty tests at the call sites only ever see an empty string.
							if ((ASCIIEncoding.ASCII.GetByteCount(value) > 256))
							{
								throw new ArgumentException("value length is greater than 256.");
							}
							_custom = value;
						}
					}
					private string _custom = string.Empty;

					/// <summary>
					/// Gets or sets the description for the transaction.
					/// </summary>
					/// <remarks>
					/// Can by 127 characters in length.
					/// </remarks>
					public string Description
					{
						get { return _description; }
						set
						{
							if ((ASCIIEncoding.ASCII.GetByteCount(value) > 127))
							{
								throw new ArgumentException("value length is greater than 127.");
							}
							_description = value;
						}
					}
					private string _description = string.Empty;
					
					/// <summary>
					/// Gets or sets a reference to the invoice ID for the transaction.
					/// </summary>
					/// <remarks>
					/// Can by 127 characters in length.
					/// </remarks>
					public string InvoiceID
					{
						get { return _invoiceID; }
						set
						{
							// The invoice ID is limited to 127 ASCII bytes. SetExpressCheckout
							// additionally requires it to be non-empty.
							if ((ASCIIEncoding.ASCII.GetByteCount(value) > 127))
							{
								throw new ArgumentException("value length is greater than 127.");
							}
							_invoiceID = value;
						}
					}
					private string _invoiceID = string.Empty;
					
					/// <summary>
					/// Initializes an ApiRequestBase object. This is an abstract class.
					/// </summary>
					protected ApiRequestBase() { }
				}
			}
		}
	}
}
