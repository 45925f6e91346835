/*
 * Carries session state: an id that starts empty, a duplicate-request flag, and an idle timeout
 * that may be absent.
 */
using System;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace TalleRia.Authentication {
	public class AlfaAuthenticationFeature {
		public string AlfaSessionId { get; set; } = string.Empty;
		public bool SessionIdDuplicateRequested { get; set; }
		public TimeSpan? SessionIdleTimeout { get; set; }
	}
}
