/*
 * Serves a legacy CGI-style endpoint that accepts GET or POST, reads the action from the form body
 * or else the query string, and sends it to either server selection or assigned-server listing.
 * Any other action gets a plain-text 503. A setting read from AppControlIni can refuse GET
 * requests. Both handlers build a login query from l and d and ask ILocalApiService. On failure or
 * exception they return fixed fallback text instead of an error status.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using WebPortal.Common.Helpers;
using AppControlIni = Api.AppControlIni;
using WebPortal.Common.Settings;
using WebPortal.Filters;
using WebPortal.Services;

namespace WebPortal.Controllers;

[AllowAnonymous]
[IgnoreAntiforgeryToken]
public class LegacyHbController : Controller
{
	public const string LoadBalancingAction = "lb";
	public const string AssignedServersAction = "srvassigned";
	public const string HbPath = "/cgi-bin/hb.exe";
	private const long MaxLegacyBodyLength = 16384L;

	private readonly ILogger<LegacyHbController> logger;
	private readonly ILocalApiService localApiService;

	public LegacyHbController(ILogger<LegacyHbController> logger, ILocalApiService localApiService)
	{
		this.logger = logger;
		this.localApiService = localApiService;
	}

	[AcceptVerbs("GET", "POST")]
	[Route(HbPath)]
	[LegacyFormContentType]
	[RequestSizeLimit(MaxLegacyBodyLength)]
	public IActionResult Hb([FromForm(Name = "action")] string formAction, [FromQuery(Name = "action")] string queryAction, string? l, string? d)
	{
		// The form value wins only when the body is form-encoded and actually contains "action". A
		// POST that carries the action only in the URL falls back to the query value.
		string? requestedAction = this.Request.HasFormContentType && this.Request.Form.ContainsKey("action")
			? formAction
			: queryAction;

		// The comparison is ordinal and case-sensitive, so "LB" or a missing action is blocked.
		if (!LoadBalancingAction.Equals(requestedAction) && !AssignedServersAction.Equals(requestedAction))
		{
			logger.LogWarning("Request blocked on legacy endpoint {Path}", this.Request.Path);
			var blocked = new ContentResult();
			blocked.StatusCode = 503;
			blocked.Content = "Service unavailable";
			blocked.ContentType = "text/plain; charset=utf-8";
			return blocked;
		}

		// The refusal goes through HbContent, so it still returns status 200 with error text.
		if (HttpMethods.IsGet(this.Request.Method) && AreGetRequestsDisabled())
		{
			logger.LogError("GET is disabled for {Action} requests", requestedAction);
			return HbContent("Error: GET is disabled for " + requestedAction + " requests");
		}

		// A missing l or d becomes an empty string before the login query is built.
		string login = l ?? "";
		string domain = d ?? "";

		// Only "srvassigned" can reach here besides "lb", because the check above blocked every
		// other action.
		if (!LoadBalancingAction.Equals(requestedAction))
		{
			return AssignedServers(login, domain);
		}

		return LoadBalancing(login, domain);
	}

	private ContentResult LoadBalancing(string login, string domain)
	{
		try
		{
			logger.LogDebug("Load balancing request for login {Login} and domain {Domain}", login, domain);
			string loginQuery = LoadBalancingHelper.GetLoginQuery(login, domain);

			if (!localApiService.TryChooseServer(loginQuery, out string ipAddress, out string errorMessage))
			{
				logger.LogError("Failed to choose a load balanced server: {ErrorMessage}", errorMessage);
				return HbContent("loadbalancing-off");
			}

			return HbContent(ipAddress);
		}
		catch (Exception ex)
		{
			logger.LogError(ex, "An error occured while processing load balancing request");
			return HbContent("loadbalancing-off");
		}
	}

	private ContentResult AssignedServers(string login, string domain)
	{
		try
		{
			logger.LogDebug("Assigned servers request for login {Login} and domain {Domain}", login, domain);
			string loginQuery = LoadBalancingHelper.GetLoginQuery(login, domain);

			if (!localApiService.TryGetAssignedServers(loginQuery, out List<KeyValuePair<string, string>> assignedServers, out string errorMessage))
			{
				// A failure with an empty message is not logged, but it still returns "KO".
				if (!string.IsNullOrEmpty(errorMessage))
				{
					logger.LogError("Failed to get the assigned servers: {ErrorMessage}", errorMessage);
				}

				return HbContent("KO");
			}

			return HbContent(LoadBalancingHelper.FormatAssignedServers(assignedServers));
		}
		catch (Exception ex)
		{
			logger.LogError(ex, "An error occured while processing assigned servers request");
			return HbContent("KO");
		}
	}

	private static bool AreGetRequestsDisabled()
	{
		// Settings are re-read on every GET request. GET stays allowed unless the Security section
		// holds exactly "yes" for this key.
		var appControlIni = new AppControlIni();
		return appControlIni.Data["Security"]?.ContainsKey("disable_getrequests_webportal") == true
			&& "yes".Equals(appControlIni.Data["Security"]["disable_getrequests_webportal"]);
	}

	/// <summary>
	/// Every reply, including bare IPs and "KO", is labelled text/html.
	/// </summary>
	private ContentResult HbContent(string content)
	{
		return Content(content, "text/html; charset=utf-8");
	}
}
