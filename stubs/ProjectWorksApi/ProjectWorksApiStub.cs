// Stand-in for the ProjectWorks REST API, which can't be reached here. It serves the records of a
// JSON document on a free 127.0.0.1 port, and answers only the paths, filters and paging that the
// connector's engine asks for. Every answer is computed from the document and the request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProjectWorksApi
{
	public sealed class ProjectWorksApiStub : IDisposable
	{
		const string BASE_PATH = "/api/v1.0/";
		const int DEFAULT_PAGE_SIZE = 100;

		/// <summary>
		/// Path under the base path, the document's array it serves, and each query filter with
		/// the record field that it compares.
		/// </summary>
		static readonly Dictionary<string, (string array, Dictionary<string, string> filters)> ROUTES = new Dictionary<string, (string, Dictionary<string, string>)>
		{
			["Users"] = ("Users", new Dictionary<string, string> { ["query.email"] = "Email", ["query.userID"] = "UserID" }),
			["Clients"] = ("Clients", new Dictionary<string, string> { ["query.clientID"] = "ClientID", ["query.name"] = "ClientName" }),
			["Clients/BillingContacts"] = ("BillingContacts", new Dictionary<string, string> { ["query.email"] = "ContactEmail", ["query.billingContactID"] = "BillingContactID", ["query.clientID"] = "ClientID" }),
			["Projects"] = ("Projects", new Dictionary<string, string> { ["query.projectNumber"] = "ProjectNumber", ["query.modifiedSinceDate"] = "ModifiedDate" }),
			["CustomFields"] = ("CustomFields", new Dictionary<string, string> { ["entityTypeID"] = "EntityTypeID" }),
		};

		readonly JObject _document;
		readonly string _auth_header;
		readonly HttpListener _listener = new HttpListener();
		readonly Thread _thread;
		volatile bool _stopped;

		/// <summary>
		/// What the Base URL setting points at, with the trailing slash that the default has.
		/// </summary>
		public string BaseUrl { get; }

		public ProjectWorksApiStub(string json_document, string key, string secret)
		{
			_document = JObject.Parse(json_document);
			_auth_header = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{key}:{secret}"));

			var port_finder = new TcpListener(IPAddress.Loopback, 0);
			port_finder.Start();
			var port = ((IPEndPoint)port_finder.LocalEndpoint).Port;
			port_finder.Stop();

			BaseUrl = $"http://127.0.0.1:{port}{BASE_PATH}";
			_listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			_listener.Start();
			_thread = new Thread(Serve) { IsBackground = true };
			_thread.Start();
		}

		void Serve()
		{
			while (!_stopped)
			{
				try
				{
					var context = _listener.GetContext();
					using (var response = context.Response)
					{
						var body = Answer(context.Request, response);
						var bytes = Encoding.UTF8.GetBytes(body);
						response.ContentType = "application/json";
						response.OutputStream.Write(bytes, 0, bytes.Length);
					}
				}
				catch (Exception) when (_stopped)
				{
					return;
				}
			}
		}

		string Answer(HttpListenerRequest request, HttpListenerResponse response)
		{
			if (request.Headers["Authorization"] != _auth_header)
			{
				response.StatusCode = 401;
				return "{\"Message\":\"Authorization has been denied for this request.\"}";
			}

			var path = request.Url.AbsolutePath;
			if (!path.StartsWith(BASE_PATH) || !ROUTES.TryGetValue(path.Substring(BASE_PATH.Length), out var route))
			{
				response.StatusCode = 404;
				return "{\"Message\":\"No resource was found that matches the request.\"}";
			}

			var query = request.QueryString;
			IEnumerable<JToken> records = (_document[route.array] as JArray) ?? new JArray();
			foreach (var filter in route.filters.Where(f => query[f.Key] != null))
			{
				records = records.Where(r => Matches(r[filter.Value], filter.Key, query[filter.Key])).ToList();
			}

			var all = records.ToList();
			var page = int.TryParse(query["page"], out var p) && p > 0 ? p : 1;
			var page_size = int.TryParse(query["pageSize"], out var s) && s > 0 ? s : DEFAULT_PAGE_SIZE;
			response.Headers["x-page-count"] = ((all.Count + page_size - 1) / page_size).ToString(CultureInfo.InvariantCulture);
			return new JArray(all.Skip((page - 1) * page_size).Take(page_size)).ToString(Formatting.None);
		}

		/// <summary>
		/// A name matches when it contains the wanted text in any case; a modified date when it is
		/// at or after the wanted date; anything else when it equals the wanted value.
		/// </summary>
		static bool Matches(JToken value, string filter, string wanted)
		{
			switch (filter)
			{
				case "query.name":
					return value?.ToString().IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
				case "query.modifiedSinceDate":
					return value?.Type == JTokenType.Date
						&& value.Value<DateTime>() >= DateTime.Parse(wanted, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
				default:
					return string.Equals(value?.ToString(), wanted, StringComparison.OrdinalIgnoreCase);
			}
		}

		public void Dispose()
		{
			_stopped = true;
			_listener.Stop();
			_listener.Close();
		}
	}
}
