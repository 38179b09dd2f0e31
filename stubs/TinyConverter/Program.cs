// Stand-in for the outside short-link service that SMSSender posts to (TinyConverterURL).
// A POST with url=<long address> in its query keeps that address and answers a short link
// on this stand-in's own address; a GET of the short link redirects (302) to the kept address.
using System.Collections.Generic;
using System.Net;
using System.Text;

string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
List<string> links = new List<string>();
HttpListener listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
while (true)
{
	HttpListenerContext ctx = listener.GetContext();
	// The listener has already answered 411 and closed a POST or PUT that has no Content-Length.
	if (ctx.Response.StatusCode == 411)
		continue;
	string raw = ctx.Request.RawUrl;
	int query = raw.IndexOf('?'), at = query < 0 ? -1 : raw.IndexOf("url=", query), id;
	if (ctx.Request.HttpMethod == "POST" && at >= 0)
	{
		links.Add(raw.Substring(at + 4));
		byte[] body = Encoding.ASCII.GetBytes(prefix + links.Count);
		ctx.Response.OutputStream.Write(body, 0, body.Length);
	}
	else if (ctx.Request.HttpMethod == "GET" && int.TryParse(raw.TrimStart('/'), out id) && id > 0 && id <= links.Count)
		ctx.Response.Redirect(links[id - 1]);
	else
		ctx.Response.StatusCode = 404;
	ctx.Response.Close();
}
