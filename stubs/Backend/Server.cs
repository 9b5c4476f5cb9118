// Stands in for the app's backend server: the REST endpoints the app calls, answered from
// data.json, and the images it loads, served from media/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace Backend
{
	public class Server : IDisposable
	{
		const int CookieAge = 31449600;

		readonly HttpListener listener = new HttpListener();
		readonly string media, tokenFile, sessionFile;
		readonly JsonElement data;
		readonly Dictionary<int, JsonElement> users = new Dictionary<int, JsonElement>();
		readonly Dictionary<int, JsonElement> companies = new Dictionary<int, JsonElement>();
		readonly Dictionary<string, Dictionary<int, JsonElement>> opportunityRefs, eventRefs, communityRefs, noRefs;
		readonly HashSet<string> tokens = new HashSet<string>();
		readonly Dictionary<string, int> sessions = new Dictionary<string, int>();
		readonly object gate = new object();

		public Server(int port, string root = null)
		{
			root = root ?? AppContext.BaseDirectory;
			media = Path.GetFullPath(Path.Combine(root, "media")) + Path.DirectorySeparatorChar;
			tokenFile = Path.Combine(root, "tokens.txt");
			sessionFile = Path.Combine(root, "sessions.txt");
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(root, "data.json"))))
				data = doc.RootElement.Clone();
			foreach (JsonElement u in data.GetProperty("users").EnumerateArray())
				users[u.GetProperty("id").GetInt32()] = u;
			foreach (JsonElement c in data.GetProperty("companies").EnumerateArray())
				companies[c.GetProperty("id").GetInt32()] = c;
			opportunityRefs = new Dictionary<string, Dictionary<int, JsonElement>> { { "company", companies } };
			eventRefs = new Dictionary<string, Dictionary<int, JsonElement>> { { "organizerCompany", companies } };
			communityRefs = new Dictionary<string, Dictionary<int, JsonElement>> { { "owner", users }, { "member", users } };
			noRefs = new Dictionary<string, Dictionary<int, JsonElement>>();
			if (File.Exists(tokenFile))
				tokens.UnionWith(File.ReadAllLines(tokenFile).Where(l => l.Length > 0));
			if (File.Exists(sessionFile))
				foreach (string[] s in File.ReadAllLines(sessionFile).Select(l => l.Split(' ')).Where(s => s.Length == 2))
					sessions[s[0]] = int.Parse(s[1]);
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public void Start()
		{
			listener.Start();
			Task.Run(Accept);
		}

		public void Dispose()
		{
			if (listener.IsListening)
				listener.Stop();
			listener.Close();
		}

		async Task Accept()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Handle(ctx));
			}
		}

		void Handle(HttpListenerContext ctx)
		{
			HttpListenerRequest req = ctx.Request;
			HttpListenerResponse res = ctx.Response;
			try
			{
				string route = req.Url.AbsolutePath.Trim('/');
				string body = req.HasEntityBody ? new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd() : "";
				switch (route)
				{
					case "backend/auth/getUserLogged": GetUserLogged(req, res); break;
					case "backend/auth/login": Login(req, res, body); break;
					case "backend/auth/password_reset": PasswordReset(req, res, body); break;
					case "backend/api/opportunity": List(res, "opportunities", opportunityRefs); break;
					case "backend/api/event": List(res, "events", eventRefs); break;
					case "backend/api/volCompanyForSearch": List(res, "companies", noRefs); break;
					case "backend/api/community": List(res, "communities", communityRefs); break;
					case "backend/api/locationEbooks": List(res, "ebooks", noRefs); break;
					case "backend/api/follow_opportunity_recommendation_query": SameCountry(req, res, "opportunities", opportunityRefs); break;
					case "backend/api/follow_event_recommendation_query": SameCountry(req, res, "events", eventRefs); break;
					case "backend/api/matchedCompanies": Matched(req, res); break;
					default:
						if (route.StartsWith("backend/"))
							Reply(res, 404, w => Detail(w, "Not found."));
						else
							ServeFile(req, res, Uri.UnescapeDataString(route));
						break;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				res.StatusCode = 500;
			}
			finally
			{
				try { res.Close(); } catch (Exception) { }
			}
		}

		void GetUserLogged(HttpListenerRequest req, HttpListenerResponse res)
		{
			string token = Cookie(req, "csrftoken");
			int user;
			lock (gate)
			{
				sessions.TryGetValue(token ?? "", out user);
				if (token == null || !tokens.Contains(token))
				{
					token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
					tokens.Add(token);
					File.AppendAllText(tokenFile, token + "\n");
				}
			}
			string expires = DateTime.UtcNow.AddSeconds(CookieAge).ToString("R", CultureInfo.InvariantCulture);
			res.AppendHeader("Set-Cookie", "csrftoken=" + token + "; expires=" + expires + "; Max-Age=" + CookieAge + "; Path=/");
			// The user logged in with this token, or an empty object when there is none.
			Reply(res, 200, w =>
			{
				if (users.ContainsKey(user))
					users[user].WriteTo(w);
				else
				{
					w.WriteStartObject();
					w.WriteEndObject();
				}
			});
		}

		void Login(HttpListenerRequest req, HttpListenerResponse res, string body)
		{
			string email = null, password = null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(body))
				{
					email = doc.RootElement.GetProperty("email").GetString();
					password = doc.RootElement.GetProperty("password").GetString();
				}
			}
			catch (Exception) { }
			JsonElement? account = CsrfOk(req) ? Account(email) : null;
			if (account == null || account.Value.GetProperty("password").GetString() != password)
			{
				Reply(res, 400, w => Detail(w, "Unable to log in with provided credentials."));
				return;
			}
			int id = account.Value.GetProperty("user").GetInt32();
			JsonElement user = users[id];
			lock (gate)
			{
				string token = Cookie(req, "csrftoken");
				sessions[token] = id;
				File.AppendAllText(sessionFile, token + " " + id + "\n");
			}
			Reply(res, 200, w =>
			{
				w.WriteStartObject();
				foreach (JsonProperty p in user.EnumerateObject())
					p.WriteTo(w);
				w.WriteString("email", account.Value.GetProperty("email").GetString());
				w.WriteEndObject();
			});
		}

		void PasswordReset(HttpListenerRequest req, HttpListenerResponse res, string body)
		{
			string email = HttpUtility.ParseQueryString(body)["email"];
			if (!CsrfOk(req) || Account(email) == null)
			{
				Reply(res, 400, w => Detail(w, "No account with this e-mail."));
				return;
			}
			Console.WriteLine("Password reset requested for " + email);
			Reply(res, 200, w => Detail(w, "Password reset e-mail has been sent."));
		}

		void List(HttpListenerResponse res, string name, Dictionary<string, Dictionary<int, JsonElement>> refs)
		{
			JsonElement items = data.GetProperty(name);
			Reply(res, 200, w =>
			{
				w.WriteStartObject();
				w.WriteNumber("count", items.GetArrayLength());
				w.WritePropertyName("results");
				Write(w, items, refs);
				w.WriteEndObject();
			});
		}

		void SameCountry(HttpListenerRequest req, HttpListenerResponse res, string name, Dictionary<string, Dictionary<int, JsonElement>> refs)
		{
			JsonElement company;
			string country = Company(req.QueryString["company"], out company) ? company.GetProperty("country").GetString() : null;
			Reply(res, 200, w =>
			{
				w.WriteStartObject();
				w.WriteStartArray("sameCountry");
				foreach (JsonElement item in data.GetProperty(name).EnumerateArray())
					if (country != null && Text(item, "country") == country)
						Write(w, item, refs);
				w.WriteEndArray();
				w.WriteEndObject();
			});
		}

		void Matched(HttpListenerRequest req, HttpListenerResponse res)
		{
			JsonElement company;
			HashSet<string> sectors = Company(req.QueryString["id"], out company) ? Sectors(company) : new HashSet<string>();
			int id = sectors.Count > 0 ? company.GetProperty("id").GetInt32() : 0;
			Reply(res, 200, w =>
			{
				w.WriteStartArray();
				foreach (JsonElement c in data.GetProperty("companies").EnumerateArray())
					if (c.GetProperty("id").GetInt32() != id && Sectors(c).Overlaps(sectors))
						c.WriteTo(w);
				w.WriteEndArray();
			});
		}

		void ServeFile(HttpListenerRequest req, HttpListenerResponse res, string relative)
		{
			string file = Path.GetFullPath(Path.Combine(media, relative));
			if (!file.StartsWith(media) || !File.Exists(file))
			{
				res.StatusCode = 404;
				return;
			}
			FileInfo info = new FileInfo(file);
			DateTime modified = info.LastWriteTimeUtc;
			modified = modified.AddTicks(-(modified.Ticks % TimeSpan.TicksPerSecond));
			string etag = "\"" + info.Length.ToString("x") + "-" + modified.Ticks.ToString("x") + "\"";
			res.AppendHeader("Last-Modified", modified.ToString("R", CultureInfo.InvariantCulture));
			res.AppendHeader("ETag", etag);
			res.AppendHeader("Cache-Control", "max-age=86400");
			string match = req.Headers["If-None-Match"], since = req.Headers["If-Modified-Since"];
			DateTime sinceDate;
			bool unchanged = match != null
				? match.Split(',').Any(t => t.Trim() == etag || t.Trim() == "*")
				: since != null && DateTime.TryParse(since, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out sinceDate) && sinceDate >= modified;
			if (unchanged)
			{
				res.StatusCode = 304;
				return;
			}
			byte[] bytes = File.ReadAllBytes(file);
			res.ContentType = ContentType(Path.GetExtension(file));
			res.ContentLength64 = bytes.Length;
			res.OutputStream.Write(bytes, 0, bytes.Length);
		}

		static string ContentType(string extension)
		{
			return extension.ToLowerInvariant() == ".png" ? "image/png" : "application/octet-stream";
		}

		bool CsrfOk(HttpListenerRequest req)
		{
			string token = Cookie(req, "csrftoken");
			lock (gate)
				return token != null && token == req.Headers["X-CSRFToken"] && tokens.Contains(token);
		}

		static string Cookie(HttpListenerRequest req, string name)
		{
			foreach (string part in (req.Headers["Cookie"] ?? "").Split(';'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0 && part.Substring(0, eq).Trim() == name)
					return part.Substring(eq + 1).Trim();
			}
			return null;
		}

		JsonElement? Account(string email)
		{
			foreach (JsonElement a in data.GetProperty("accounts").EnumerateArray())
				if (email != null && string.Equals(a.GetProperty("email").GetString(), email.Trim(), StringComparison.OrdinalIgnoreCase))
					return a;
			return null;
		}

		bool Company(string id, out JsonElement company)
		{
			int n;
			company = default(JsonElement);
			return int.TryParse(id, out n) && companies.TryGetValue(n, out company);
		}

		static HashSet<string> Sectors(JsonElement company)
		{
			HashSet<string> set = new HashSet<string>();
			foreach (string key in new[] { "sector", "sector2", "sector3" })
				if (Text(company, key) != null)
					set.Add(Text(company, key));
			return set;
		}

		static string Text(JsonElement item, string key)
		{
			JsonElement v;
			return item.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
		}

		/// <summary>
		/// Writes a record, replacing each integer id held by a property named in refs with the
		/// record it points to, at any depth (a community's members[].member as well as its owner).
		/// </summary>
		static void Write(Utf8JsonWriter w, JsonElement e, Dictionary<string, Dictionary<int, JsonElement>> refs)
		{
			if (e.ValueKind == JsonValueKind.Object)
			{
				w.WriteStartObject();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					w.WritePropertyName(p.Name);
					Dictionary<int, JsonElement> table;
					JsonElement target;
					if (refs.TryGetValue(p.Name, out table) && p.Value.ValueKind == JsonValueKind.Number && table.TryGetValue(p.Value.GetInt32(), out target))
						target.WriteTo(w);
					else
						Write(w, p.Value, refs);
				}
				w.WriteEndObject();
			}
			else if (e.ValueKind == JsonValueKind.Array)
			{
				w.WriteStartArray();
				foreach (JsonElement item in e.EnumerateArray())
					Write(w, item, refs);
				w.WriteEndArray();
			}
			else
				e.WriteTo(w);
		}

		static void Detail(Utf8JsonWriter w, string text)
		{
			w.WriteStartObject();
			w.WriteString("detail", text);
			w.WriteEndObject();
		}

		static void Reply(HttpListenerResponse res, int status, Action<Utf8JsonWriter> body)
		{
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				body(w);
			res.StatusCode = status;
			res.ContentType = "application/json; charset=utf-8";
			res.ContentLength64 = stream.Length;
			res.OutputStream.Write(stream.GetBuffer(), 0, (int)stream.Length);
		}
	}
}
