<%@ WebHandler Language="C#" Class="SiteVerify" %>
// Stand-in for the reCAPTCHA verification service (not the real one): a token passes when the
// secret is this stand-in's own and the token is not empty.
using System.Web;

public class SiteVerify : IHttpHandler {
	public bool IsReusable { get { return true; } }

	public void ProcessRequest(HttpContext context) {
		string error = context.Request["secret"] != "stand-in-secret" ? "invalid-input-secret"
			: string.IsNullOrEmpty(context.Request["response"]) ? "missing-input-response" : null;
		context.Response.ContentType = "application/json";
		context.Response.Write(error == null ? "{\"success\": true}" : "{\"success\": false, \"error-codes\": [\"" + error + "\"]}");
	}
}
