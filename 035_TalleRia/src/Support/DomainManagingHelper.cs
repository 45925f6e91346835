/*
 * Gives the base domain for resources: the configured CDN domain if there is one, otherwise the
 * scheme and host of the current request. The value is recomputed on every read of Domain.
 */
using MibeNor.Model.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using System;

namespace TalleRia.Support
{
  public class DomainManagingHelper : IDomainManagingHelper
  {
    private string _cdnDomain;
    private IHttpContextAccessor _httpContextAccessor;

    public DomainManagingHelper(
      IOptions<BriritorWebOptions> briritorWebOptions,
      IHttpContextAccessor httpContextAccessor)
    {
      _cdnDomain = briritorWebOptions.Value.cdnDomainUrl;
      _httpContextAccessor = httpContextAccessor;
    }

    public string Domain => GetDomainForResource();
    private string GetDomainForResource()
    {
      string resUrl = "";
      // A whitespace-only domain counts as absent. Trailing slashes are trimmed, so "x/" and "x"
      // produce the same base.
      if (!String.IsNullOrEmpty(_cdnDomain) && !String.IsNullOrWhiteSpace(_cdnDomain))
      {
        resUrl = _cdnDomain.TrimEnd('/');
      }
      else
      {
        // This needs an active HttpContext. Host includes the port when the request had one.
        HttpRequest r = _httpContextAccessor.HttpContext.Request;
        resUrl = $"{r.Scheme}://{r.Host}";
      }
      return resUrl;
    }
  }
}
