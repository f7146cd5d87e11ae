/*
 * Fetches one page of a JSON list over HTTP GET with a Basic authorization header and turns each
 * element of the parsed body into T. GetAuthHeader builds the header value from a key and secret,
 * joined by a colon, UTF-8 encoded and base64'd. GetPagedData appends paging parameters with a
 * fixed page size of 100. It reads the x-page-count response header to report the next page, or -1
 * when there is none. A blank body yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ConnectorProjectWorks
{
	public static class HttpHelper
	{
		const int PAGE_SIZE = 100;

		public static string GetAuthHeader(string key, string secret)
		{
			var base64EncodedAuthorisation = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{key}:{secret}"));
			return "Basic " + base64EncodedAuthorisation;
		}

		public static List<T> GetPagedData<T>(string url, string auth_header, int page, out int next_page)
		{
			next_page = -1;

			// Keeps any existing query intact. For example, "clients?query.name=A" becomes
			// "clients?query.name=A&page=2&pageSize=100".
			var separator = url.Contains("?") ? "&" : "?";
			var paged_url = $"{url}{separator}page={page}&pageSize={PAGE_SIZE}";

			using (var response = SendRequest(paged_url, auth_header))
			{
				var json = ParseResponseBody(response);

				if (string.IsNullOrWhiteSpace(json))
				{
					return new List<T>();
				}

				var responseObject = JToken.Parse(json);

				var returnItems = responseObject.Select(token => token.ToObject<T>()).ToList();

				var page_count = 0;

				// The header is the total page count. With page 1 and a count of 3, next_page is
				// 2. With page 3 and a count of 3, or with a missing or non-numeric header, it
				// stays -1.
				if (Int32.TryParse(response.Headers["x-page-count"], out page_count) && page_count > page)
				{
					next_page = page + 1;
				}

				return returnItems;
			}
		}

		private static WebResponse SendRequest(string url, string auth_header)
		{
			var request = WebRequest.Create(url) as HttpWebRequest;
			request.Method = "GET";
			request.Accept = "application/json";

			request.Headers.Add("Authorization", auth_header);

			// An HTTP error status raises a WebException here, which propagates out of
			// GetPagedData.
			return request.GetResponse();
		}

		private static string ParseResponseBody(WebResponse response)
		{
			using (var bodyReader = new StreamReader(response.GetResponseStream()))
			{
				return bodyReader.ReadToEnd();
			}
		}
	}
}
