/*
 * Runs the authenticated management page of the SCIM service and the small data endpoints that
 * page calls. Index builds a ManagementView from the injected user-mapping, group-mapping and
 * synchronisation objects. Restarting, issuing a signing token, clearing user data and editing
 * either mapping each need a signed-in Identity user with two-factor enabled and a matching
 * authenticator code. Mapping edits are pushed through writable options and then copied onto the
 * same injected objects that Index reads, so later renders show them. The Get/Post/Put/Delete
 * endpoints give DevExtreme grids CRUD access to three tables: a grid's JSON "values" string is
 * parsed into a dictionary, copied onto the entity by a TryPopulate helper, validated and saved.
 */
using Briritor.SCIM.Service.Code.Helpers;
using Briritor.SCIM.Service.Code.HostedServices.ScimSynchronisationService;
using Briritor.SCIM.Service.Data;
using Briritor.SCIM.Service.Data.Identity;
using Briritor.SCIM.Service.Models.Management;
using Briritor.SCIM.Service.Models.SCIM;
using SolnoLor.Code.SCIM;
using TalriVio.Models.Scim;
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Briritor.SCIM.Service.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user under the default policy. The two-factor checks
    /// inside some actions are an extra per-action gate on top of this one.
    /// </summary>
    [Authorize]
    public class ManagementController : Controller
    {
        /// <summary>
        /// Injected and stored, but no action in this controller writes through it.
        /// </summary>
        private readonly ILogger<ManagementController> _logger;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Used only by ForceRestart, to ask the host to shut down.
        /// </summary>
        private readonly IHostApplicationLifetime _appLifetime;
        /// <summary>
        /// Turns the request's claims principal into a stored Identity user and checks
        /// authenticator codes against that user.
        /// </summary>
        private readonly UserManager<ScimIdentityUser> _userManager;
        private readonly SignInManager<ScimIdentityUser> _signInManager;
        /// <summary>
        /// Supplies the current request's principal. HttpContext is null-checked before use, and a
        /// null principal skips the protected work.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// One context serves every table touched here: ScimGroups, UserData, GroupData,
        /// IxviDexColumnNames and AlfaProfiles.
        /// </summary>
        private readonly ScimDataDbContext _scimDataDbContext;

        /// <summary>
        /// Applied when the requested expiry is not after the current UTC time. An omitted expiry
        /// binds to DateTime.MinValue, which is in the past, so the token gets now plus 30 days.
        /// </summary>
        private const int DefaultTokenExpirationTimeInDays = 30;

        /// <summary>
        /// Read by Index and the GET ControlSynchronization, and changed in place by the POST
        /// ControlSynchronization. These values are never written through writable options here.
        /// </summary>
        private readonly BriritorSyncConfiguration _syncConfiguration;
        /// <summary>
        /// Only its Enabled flag is used: shown on the page and overwritten by the POST
        /// ControlSynchronization.
        /// </summary>
        private readonly UserNameMigration _userNameMigrationConfig;
        /// <summary>
        /// Holds the user-attribute mapping as a dictionary keyed by names such as "Active" or
        /// "Manager". EditMapping swaps the whole dictionary for the one the writable options
        /// update produced.
        /// </summary>
        private readonly ScimMappingUser _userMappingConfig;
        /// <summary>
        /// Holds the group-to-profile mapping list. CreateMappingConfigurationForGroups reads it,
        /// and EditGroupsMapping replaces the list after updating the writable options.
        /// </summary>
        private readonly ScimMappingGroups _groupsMappingConfig;
        /// <summary>
        /// Update hands this dictionary to a callback that EditMapping fills in field by field, one
        /// known key at a time.
        /// </summary>
        private readonly IWritableOptions<Dictionary<string, PropertyConfig>> _writableLocations;
        /// <summary>
        /// Update hands this group configuration to a callback that EditGroupsMapping uses to
        /// replace GroupMappings as a whole.
        /// </summary>
        private readonly IWritableOptions<ScimMappingGroups> _writableGroupConfig;

        /// <summary>
        /// Only stores the injected services. It checks none of them for null, so a missing
        /// registration shows up at first use.
        /// </summary>
        public ManagementController(UserManager<ScimIdentityUser> userManager,
            SignInManager<ScimIdentityUser> signInManager, IHttpContextAccessor httpContextAccessor, IHostApplicationLifetime appLifetime,
            ILogger<ManagementController> logger, IConfiguration configuration, ScimDataDbContext scimDataDbContext,
            BriritorSyncConfiguration syncConfiguration, UserNameMigration userNameMigrationConfig,
            ScimMappingUser userMappingConfig, ScimMappingGroups groupsMappingConfig, IWritableOptions<Dictionary<string, PropertyConfig>> writableLocations, IWritableOptions<ScimMappingGroups> writableGroupConfig)
        {
            _userManager = userManager;
            _signInManager = signInManager;
            _httpContextAccessor = httpContextAccessor;
            _appLifetime = appLifetime;
            _logger = logger;
            _configuration = configuration;
            _scimDataDbContext = scimDataDbContext;

            _syncConfiguration = syncConfiguration;
            _userNameMigrationConfig = userNameMigrationConfig;
            _userMappingConfig = userMappingConfig;
            _groupsMappingConfig = groupsMappingConfig;
            _writableLocations = writableLocations;
            _writableGroupConfig = writableGroupConfig;
        }

        /// <summary>
        /// Only this action fills every section of the view. Most other actions return the same
        /// "Index" view with only some sections set and the rest left at the model's defaults.
        /// </summary>
        public IActionResult Index()
        {
            // Filled from the in-memory user mapping, so it shows the most recent EditMapping
            // result.
            MappingsConfigurationViewModel mappingsConfigurationViewModel = new MappingsConfigurationViewModel();
            CreateMappingConfigurationViewModel(mappingsConfigurationViewModel);

            // Built from the configured group mappings and the ScimGroups table together, so
            // groups present in the database but never configured still get a row.
            GroupMappingsViewModel groupMappingViewModel = new GroupMappingsViewModel();
            CreateMappingConfigurationForGroups(groupMappingViewModel);

            var generateToken = new GenerateTokenViewModel();
            // Reads the synchronisation flags and the schedule straight from the injected objects
            // that the POST ControlSynchronization changes.
            var managementView = new ManagementView
            {
                IsSynchronizationEnabled = _syncConfiguration.ScheduledExecutionEnabled,
                IsUserNameMigrationEnabled = _userNameMigrationConfig.Enabled,
                ScheduledExecution = _syncConfiguration.ScheduledExecution,
                Mapping = mappingsConfigurationViewModel,
                GenerateToken = generateToken,
                GroupMappings = groupMappingViewModel
            };
            // The view name is explicit because several other actions return this same "Index"
            // view, whatever their own names are.
            return View("Index", managementView);
        }

        /// <summary>
        /// Merges in two passes. First it keeps each configured mapping whose ScimGroup is not
        /// blank and names a group in the database, in configured order. Then it appends a disabled
        /// entry for each database group not yet listed. Example: configured [A enabled, X] with
        /// database groups [A, B] gives [A enabled, B disabled]. X is dropped because no database
        /// group has that name.
        /// </summary>
        private void CreateMappingConfigurationForGroups(GroupMappingsViewModel groupsMappingViewModel)
        {
            // Loads the whole group table once, so the Any and Exists checks below run in memory
            // rather than one query per mapping.
            var scimGroups = _scimDataDbContext.ScimGroups.ToList();
            // From existing Mappings
            if (_groupsMappingConfig.GroupMappings.Count > 0)
            {
                // A group configured twice and present in the database is kept twice, because this
                // pass does no duplicate check.
                foreach (var group in _groupsMappingConfig.GroupMappings)
                {
                    var groupName = group.ScimGroup;
                    // Names are compared with ordinal, case-sensitive string equality. A mapping
                    // for "Sales" is therefore dropped if the database holds "sales".
                    if (!string.IsNullOrEmpty(groupName) && !string.IsNullOrWhiteSpace(groupName) && scimGroups.Any(g => g.GroupName == groupName))
                    {
                        groupsMappingViewModel.GroupMappings.Add(group);
                    }
                }
            }
            // From database
            foreach (var groupName in scimGroups)
            {
                // Exists sees the entries added so far, including earlier ones from this loop. A
                // name repeated in the table therefore produces only one placeholder.
                if (!groupsMappingViewModel.GroupMappings.Exists(m => m.ScimGroup == groupName.GroupName))
                {
                    // New placeholder rows start disabled, so showing a database group on the page
                    // enables nothing until the mapping is saved.
                    groupsMappingViewModel.GroupMappings.Add(new GroupMappingConfig { Enabled = false, ScimGroup = groupName.GroupName, AlfaProfile = "" });
                }
            }
        }

        /// <summary>
        /// Copies each recognised mapping key onto its own typed property of the view model. A key
        /// not listed in the switch is ignored, and a listed key missing from the configuration
        /// leaves that property unset. Type becomes the enum member name, which EditMapping later
        /// parses back with Enum.TryParse.
        /// </summary>
        private void CreateMappingConfigurationViewModel(MappingsConfigurationViewModel mappingsConfigurationViewModel)
        {
            // Order does not matter because each key fills a different property, and a dictionary
            // cannot hold the same key twice.
            foreach (KeyValuePair<string, PropertyConfig> pC in _userMappingConfig.Mapping)
            {
                // Keys are matched exactly and case-sensitively. A configuration key "active"
                // would fall through every case and not be shown.
                switch (pC.Key)
                {
                    case "Active":
                        mappingsConfigurationViewModel.Active = new Models.Management.Active
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "DisplayName":
                        mappingsConfigurationViewModel.DisplayName = new Models.Management.DisplayName
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "UserType":
                        mappingsConfigurationViewModel.UserType = new Models.Management.UserType
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "Title":
                        mappingsConfigurationViewModel.Title = new Models.Management.Title
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "Manager":
                        // Manager is the only entry that also carries CompareTo and
                        // ReplaceWithValue. EditMapping writes those two fields back for this key
                        // alone.
                        mappingsConfigurationViewModel.Manager = new Models.Management.Manager
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString(),
                            CompareTo = pC.Value.CompareTo,
                            ReplaceWithValue = pC.Value.ReplaceWithValue
                        };
                        break;
                    case "CostCenter":
                        mappingsConfigurationViewModel.CostCenter = new Models.Management.CostCenter
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "Department":
                        mappingsConfigurationViewModel.Department = new Models.Management.Department
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "Division":
                        mappingsConfigurationViewModel.Division = new Models.Management.Division
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "EmployeeNumber":
                        mappingsConfigurationViewModel.EmployeeNumber = new Models.Management.EmployeeNumber
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "Organization":
                        mappingsConfigurationViewModel.Organization = new Models.Management.Organization
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "AddressCountry":
                        mappingsConfigurationViewModel.AddressCountry = new Models.Management.AddressCountry
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "AddressPostalCode":
                        mappingsConfigurationViewModel.AddressPostalCode = new Models.Management.AddressPostalCode
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "AddressLocality":
                        mappingsConfigurationViewModel.AddressLocality = new Models.Management.AddressLocality
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "AddressRegion":
                        mappingsConfigurationViewModel.AddressRegion = new Models.Management.AddressRegion
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "AddressStreet":
                        mappingsConfigurationViewModel.AddressStreet = new Models.Management.AddressStreet
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "AddressFormatted":
                        mappingsConfigurationViewModel.AddressFormatted = new Models.Management.AddressFormatted
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                    case "PhoneNumber":
                        mappingsConfigurationViewModel.PhoneNumber = new Models.Management.PhoneNumber
                        {
                            BriritorColumn = pC.Value.BriritorColumn,
                            Enabled = pC.Value.Enabled,
                            MappingName = pC.Key,
                            Type = pC.Value.Type.ToString()
                        };
                        break;
                }
            }
        }

        /// <summary>
        /// Restarts the service once the signed-in user's authenticator code checks out. If any
        /// check fails, it quietly re-renders Index with only the token section set, and no error
        /// is reported.
        /// </summary>
        [HttpPost("/Management/ForceRestart")]
        public async Task<IActionResult> ForceRestart(string twoFaCode, bool yesNo)
        {
            var generateToken = new GenerateTokenViewModel();
            var managementView = new ManagementView
            {
                GenerateToken = generateToken
            };

            // HttpContext can be null outside a request. In that case every check is skipped and
            // the plain view is returned.
            var user = _httpContextAccessor.HttpContext?.User;
            if (user != null)
            {
                // Resolves the stored Identity user from the principal's claims. The result is
                // null when no stored user matches, and the next check then skips the restart.
                var userManagerUser = await _userManager.GetUserAsync(user);
                if (user is null) throw new InvalidOperationException("Unable to load two-factor authentication user.");

                // Both a stored user and a signed-in principal are needed before the two-factor
                // state is looked at.
                bool isSignedIn = _signInManager.IsSignedIn(user);

                if (userManagerUser != null && isSignedIn)
                {
                    // An account without two-factor enabled can never trigger a restart; the
                    // request falls through to the view.
                    if (await _signInManager.IsTwoFactorEnabledAsync(userManagerUser))
                    {
                        var authenticatorCode = twoFaCode;
                        // Removes spaces and hyphens so that codes typed as "123 456" or "123-456"
                        // are checked as the six digits "123456".
                        var verificationCode = authenticatorCode.Replace(" ", string.Empty).Replace("-", string.Empty);
                        // Checks the code with the authenticator (time-based) token provider
                        // registered with Identity, against this user's stored authenticator key.
                        if (await _userManager.VerifyTwoFactorTokenAsync(userManagerUser, TokenOptions.DefaultAuthenticatorProvider, verificationCode))
                        {
                            // Asks the host to start a graceful shutdown. The method still runs on
                            // to choose whether to relaunch and to build the redirect.
                            _appLifetime.StopApplication();
                            // The APP_POOL_ID environment variable being present is taken as
                            // running inside an IIS application pool worker.
                            bool launchedByAppPool =
                                Environment.GetEnvironmentVariable("APP_POOL_ID") is not null;

                            // The in-process ASP.NET Core Module case is detected when
                            // ASPNETCORE_HOSTINGSTARTUPASSEMBLIES contains the IIS integration
                            // namespace. A missing variable counts as false through the
                            // null-coalescing operator.
                            string? iisIntegrationNamespace = typeof(Microsoft.AspNetCore.Server.IISIntegration.IISDefaults).Namespace;
                            bool launchedWithAspNetCoreModuleInProcess =
                                iisIntegrationNamespace != null &&
                                (Environment.GetEnvironmentVariable("ASPNETCORE_HOSTINGSTARTUPASSEMBLIES")?.Contains(
                                    iisIntegrationNamespace) ??
                                 false);

                            // The process starts a copy of itself only when hosted outside IIS by
                            // both tests. Under IIS the hosting server is left to start the
                            // application again.
                            if (!launchedByAppPool && !launchedWithAspNetCoreModuleInProcess)
                            {
                                // Resolves the full path of the current process's main executable,
                                // then launches it with no arguments.
                                string executablePath = Path.GetFullPath(Process.GetCurrentProcess().MainModule.FileName);
                                Process.Start(executablePath);
                            }
                            // Builds the home URL from the "default" route. If that route cannot
                            // produce a URL, the redirect goes to the site root instead.
                            string homeUrl = Url.RouteUrl("default", new { controller = "Home", action = "Index", id = "" });
                            return Redirect(homeUrl ?? "/");
                        }
                    }
                }
            }
            // Reached whenever any check fails or the code is wrong. Only the token section is set
            // on this view.
            return View("Index", managementView);
        }

        /// <summary>
        /// Issues a signed JWT after checking the posted authenticator code. Failures come back as
        /// problem responses: 401 for a missing or wrong code, 406 when two-factor is off or
        /// signing throws. On success the reply is a JSON object with a single token property.
        /// </summary>
        [HttpPost("/Management/GenerateToken")]
        public async Task<IActionResult> GenerateToken([FromBody] GenerateTokenViewModel viewModel)
        {
            // The requested expiry is only compared with DateTime.UtcNow. Any value at or before
            // that moment is replaced by the 30-day default.
            var tokenValidUntilDay = viewModel.TokenValidUntil;
            if (tokenValidUntilDay <= DateTime.UtcNow)
            {
                tokenValidUntilDay = DateTime.UtcNow.AddDays(DefaultTokenExpirationTimeInDays);
            }

            // Keeps the effective expiry for the fallback view at the end, so the page can show
            // the date that would have been used.
            var inputs = new GenerateTokenViewModel
            {
                Token = "",
                TokenValidUntil = tokenValidUntilDay
            };

            // The length check runs on the raw input, before separators are removed. "123456"
            // passes, but "123 456" (seven characters) is rejected with 401 before Identity is
            // consulted.
            var twoFaCode = viewModel.MfaCode;

            // Server-side validation
            if (string.IsNullOrEmpty(twoFaCode) || string.IsNullOrWhiteSpace(twoFaCode) || twoFaCode.Length != 6)
            {
                // Problem builds an RFC 7807 problem-details response. The first argument is the
                // detail text and the last is the HTTP status code.
                return Problem("MFA Token validation error.", null, 401);
            }

            // When no principal is available, the method skips to the plain view below rather than
            // returning a problem response.
            var user = _httpContextAccessor.HttpContext?.User;
            if (user != null)
            {
                var userManagerUser = await _userManager.GetUserAsync(user);
                if (user is null) throw new InvalidOperationException("Unable to load two-factor authentication user.");

                bool isSignedIn = _signInManager.IsSignedIn(user);

                // A missing stored user or a principal that is not signed in also skips to the
                // plain view, not to a problem response.
                if (userManagerUser != null && isSignedIn)
                {
                    // Unlike ForceRestart, this action reports an account without two-factor
                    // enabled as a 406 problem instead of re-rendering quietly.
                    if (!await _signInManager.IsTwoFactorEnabledAsync(userManagerUser))
                    {
                        return Problem("Error: Please enable MFA on the account.", null, 406);
                    }

                    var authenticatorCode = twoFaCode;
                    // Hyphens and spaces are removed here too. Because of the length check above,
                    // this only matters for six-character inputs such as "12-456".
                    var verificationCode = authenticatorCode.Replace(" ", string.Empty).Replace("-", string.Empty);

                    // Only an exact match for the current authenticator window leads on to
                    // signing. Any other code gets a 401 problem response.
                    if (await _userManager.VerifyTwoFactorTokenAsync(
                        userManagerUser, TokenOptions.DefaultAuthenticatorProvider, verificationCode))
                    {
                        try
                        {
                            // Certificate loading and signing happen inside this call. A missing
                            // certificate file or an expiry the token cannot accept surfaces as an
                            // exception, handled below.
                            var token = GenerateJsonWebToken(tokenValidUntilDay);
                            inputs.Token = token;
                            return Json(new { token });
                        }
                        catch (Exception exc)
                        {
                            // The exception message is passed back to the caller inside the 406
                            // problem detail.
                            return Problem("Error: " + exc.Message, null, 406);
                        }
                    }
                    else
                    {
                        // A well-formed six-digit code that does not match the authenticator gets
                        // the same message and status as a malformed one.
                        return Problem("MFA Token validation error.", null, 401);
                    }
                }
            }

            // Reached only when the principal, stored user or sign-in check fails. It renders
            // Index with the token inputs and the user mapping.
            var mappingsConfigurationViewModel = new MappingsConfigurationViewModel();
            CreateMappingConfigurationViewModel(mappingsConfigurationViewModel);

            var managementView = new ManagementView
            {
                GenerateToken = inputs,
                Mapping = mappingsConfigurationViewModel
            };
            return View("Index", managementView);
        }

        /// <summary>
        /// Picks the issuer and audience from the "Token" section's Azure or OAuth sub-settings,
        /// chosen by the exact string in Enabled. It then signs with the certificate file under
        /// Config/Certs. The two branches differ only in where issuer and audience come from. Any
        /// other configuration falls through and returns an empty string without signing.
        /// </summary>
        private string GenerateJsonWebToken(DateTime tokenValidUntilDay)
        {
            // GetSection never returns null. Exists reports whether the section has a value or any
            // children, which is why it is checked before binding.
            var section = _configuration.GetSection("Token");
            if (section.Exists())
            {
                // Binds the section to Code.Helpers.Token. Binding can yield null, which the
                // branch conditions guard against.
                var token = section.Get<Code.Helpers.Token>();
                // Enabled is compared case-sensitively. "azure" matches neither branch and ends in
                // the empty-string return.
                if (token != null && token.Enabled == "Azure" && token.Azure != null)
                {
                    // Issuer and audience go into the token's iss and aud claims, which receivers
                    // check during validation.
                    string issuer = token.Azure.TokenIssuer;
                    string audience = token.Azure.TokenAudience;

                    // Define the directory and file name for the certificate path
                    string certificatesPath = Path.Combine(AppContext.BaseDirectory, "Config", "Certs");
                    // The certificate path is fixed relative to the application base directory,
                    // not the current working directory. Both branches load the same file.
                    string certificatePath = Path.Combine(certificatesPath, "signing-certificate.pfx");

                    // Load the certificate
                    var certificate = new X509Certificate2(
                        certificatePath,
                        "",
                        X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable
                        );

                    // Create a security key from the certificate
                    var signingKey = new X509SecurityKey(certificate);

                    // Set up signing credentials
                    var now = DateTime.UtcNow;
                    // RsaSha256 sets the header's alg to RS256. Verifiers need the certificate's
                    // public key, while signing needs the private key held in the pfx.
                    var signingCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.RsaSha256);

                    // Create the JWT
                    var jwtToken = new JwtSecurityToken(
                        issuer: issuer,
                        audience: audience,
                        claims: null,
                        notBefore: now,
                        expires: tokenValidUntilDay,
                        signingCredentials: signingCredentials
                    )
                    {
                        SigningKey = signingKey // Explicitly set the signing key
                    };

                    // Generate the JWT as a string
                    JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
                    // WriteToken produces the compact header.payload.signature string, signing it
                    // with the credentials above. The payload holds no custom claims, only issuer,
                    // audience and the validity window.
                    string generatedToken = tokenHandler.WriteToken(jwtToken);
                    // JwtSecurityToken rejects an expiry that is not after notBefore. That is why
                    // GenerateToken moves past or current expiries to 30 days ahead before calling
                    // this method.
                    return generatedToken;
                }
                else if (token != null && token.Enabled == "OAuth" && token.OAuth != null)
                {
                    // Same flow as the Azure branch, but issuer and audience come from the OAuth
                    // sub-settings.
                    string issuer = token.OAuth.TokenIssuer;
                    string audience = token.OAuth.TokenAudience;

                    // Define the directory and file name for the certificate path
                    string certificatesPath = Path.Combine(AppContext.BaseDirectory, "Config", "Certs");
                    string certificatePath = Path.Combine(certificatesPath, "signing-certificate.pfx");

                    // Load the certificate
                    var certificate = new X509Certificate2(
                        certificatePath,
                        "",
                        X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable
                        );

                    // Create a security key from the certificate
                    var signingKey = new X509SecurityKey(certificate);

                    // Set up signing credentials
                    var now = DateTime.UtcNow;
                    // Same RS256 credentials as the Azure branch, built from the same certificate
                    // file.
                    var signingCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.RsaSha256);

                    // Create the JWT
                    var jwtToken = new JwtSecurityToken(
                        issuer: issuer,
                        audience: audience,
                        claims: null,
                        notBefore: now,
                        expires: tokenValidUntilDay,
                        signingCredentials: signingCredentials
                    )
                    {
                        SigningKey = signingKey // Explicitly set the signing key
                    };

                    // Generate the JWT as a string
                    JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
                    // Output has the same compact format as the Azure branch; the two differ only
                    // in the iss and aud values.
                    string generatedToken = tokenHandler.WriteToken(jwtToken);
                    return generatedToken;
                }
            }
            // Returned when the section is missing, Enabled matches neither branch, or the chosen
            // sub-section did not bind. GenerateToken then sends this value back as the token.
            return "";
        }

        /// <summary>
        /// Deletes every UserData row once the authenticator code is verified. Every outcome,
        /// including a failed check, ends in the same Index view with only the token section set.
        /// </summary>
        public async Task<IActionResult> ClearUsers(string twoFaCode, bool yesNo)
        {
            // A null HttpContext or principal skips the delete without reporting anything.
            var user = _httpContextAccessor.HttpContext?.User;
            if (user != null)
            {
                // A principal with no stored Identity user leaves userManagerUser null, so the
                // delete below is skipped.
                var userManagerUser = await _userManager.GetUserAsync(user);
                if (user is null) throw new InvalidOperationException("Unable to load two-factor authentication user.");

                bool isSignedIn = _signInManager.IsSignedIn(user);

                if (userManagerUser != null && isSignedIn)
                {
                    // Accounts without two-factor enabled can never clear the table through this
                    // action.
                    if (await _signInManager.IsTwoFactorEnabledAsync(userManagerUser))
                    {
                        var authenticatorCode = twoFaCode;
                        // Spaces and hyphens are stripped as in ForceRestart. No length check
                        // comes first in this action.
                        var verificationCode = authenticatorCode.Replace(" ", string.Empty).Replace("-", string.Empty);
                        if (await _userManager.VerifyTwoFactorTokenAsync(userManagerUser, TokenOptions.DefaultAuthenticatorProvider, verificationCode))
                        {
                            // ExecuteDeleteAsync sends one DELETE statement straight to the
                            // database. It neither loads nor tracks the rows, and the delete takes
                            // effect before SaveChangesAsync runs.
                            await _scimDataDbContext.UserData.ExecuteDeleteAsync();
                            // The bulk delete above does not go through the change tracker, so
                            // this call only saves changes already tracked on the context.
                            await _scimDataDbContext.SaveChangesAsync();
                        }
                    }
                }
            }
            // Every path through this action, whether the delete ran or not, ends in this same
            // view.
            var generateToken = new GenerateTokenViewModel();
            var managementView = new ManagementView
            {
                GenerateToken = generateToken
            };

            return View("Index", managementView);
        }

        /// <summary>
        /// Writes the posted user-attribute mapping to the writable options once the code checks
        /// out, then swaps the in-memory mapping for the result. Only the 17 keys that
        /// CreateMappingConfigurationViewModel knows are written. Problem responses are 401 for a
        /// bad or wrong code and 406 for any exception during the update. A missing principal or
        /// user, or an account without two-factor, re-renders Index quietly.
        /// </summary>
        public async Task<IActionResult> EditMapping([FromBody] MappingsConfigurationViewModel modelResponse)
        {
            // Server-side validation
            var twoFaCode = modelResponse.MfaCode;
            // A missing, blank or not-exactly-six-character code is rejected before any Identity
            // lookup.
            if (string.IsNullOrEmpty(twoFaCode) || string.IsNullOrWhiteSpace(twoFaCode) || twoFaCode.Length != 6)
            {
                return Problem("MFA Token validation error.", null, 401);
            }

            // From here to the final render, a missing principal, missing user or account without
            // two-factor leads to the view, not to a problem response.
            var user = _httpContextAccessor.HttpContext?.User;
            if (user != null)
            {
                var userManagerUser = await _userManager.GetUserAsync(user);
                if (user is null) throw new InvalidOperationException("Unable to load two-factor authentication user.");

                bool isSignedIn = _signInManager.IsSignedIn(user);

                if (userManagerUser != null && isSignedIn)
                {
                    // When two-factor is off, the posted mapping is not saved, but the view below
                    // still shows it as submitted.
                    if (await _signInManager.IsTwoFactorEnabledAsync(userManagerUser))
                    {
                        var authenticatorCode = twoFaCode;
                        var verificationCode = authenticatorCode.Replace(" ", string.Empty).Replace("-", string.Empty);
                        // Only a matching code reaches the update. A mismatch returns the 401
                        // problem in the else branch.
                        if (await _userManager.VerifyTwoFactorTokenAsync(userManagerUser, TokenOptions.DefaultAuthenticatorProvider, verificationCode))
                        {
                            try
                            {
                                // Set only inside the Update callback, so the in-memory mapping
                                // can point at the same updated dictionary.
                                Dictionary<string, PropertyConfig> userMappings = null;
                                // The dictionary indexer throws KeyNotFoundException when a key
                                // such as "Title" is missing from the stored dictionary. A section
                                // left null in the posted model throws too. Either exception is
                                // caught below and returned as a 406 problem.
                                _writableLocations.Update(action =>
                                {
                                    // Each key gets the same treatment: Enabled and BriritorColumn
                                    // are copied as posted, and Type is parsed back from the name
                                    // CreateMappingConfigurationViewModel produced.
                                    action["Active"].Enabled = modelResponse.Active.Enabled;
                                    // A Type string that does not parse falls back to Boolean for
                                    // Active. Enum.TryParse is case-sensitive here and also
                                    // accepts numeric strings: "1" becomes whichever member has
                                    // the value 1.
                                    action["Active"].Type = Enum.TryParse(modelResponse.Active.Type, out PropertyType typeP) ? typeP : PropertyType.Boolean;
                                    action["Active"].BriritorColumn = modelResponse.Active.BriritorColumn;

                                    action["DisplayName"].Enabled = modelResponse.DisplayName.Enabled;
                                    // Unlike Active and Manager, DisplayName and most other keys
                                    // fall back to NoMapping. A typo such as "Strng" therefore
                                    // switches the mapping's type to NoMapping.
                                    action["DisplayName"].Type = Enum.TryParse(modelResponse.DisplayName.Type, out PropertyType type) ? type : PropertyType.NoMapping;
                                    action["DisplayName"].BriritorColumn = modelResponse.DisplayName.BriritorColumn;

                                    action["UserType"].Enabled = modelResponse.UserType.Enabled;
                                    action["UserType"].Type = Enum.TryParse(modelResponse.UserType.Type, out PropertyType typeU) ? typeU : PropertyType.NoMapping;
                                    action["UserType"].BriritorColumn = modelResponse.UserType.BriritorColumn;

                                    action["Title"].Enabled = modelResponse.Title.Enabled;
                                    action["Title"].Type = Enum.TryParse(modelResponse.Title.Type, out PropertyType typeT) ? typeT : PropertyType.NoMapping;
                                    action["Title"].BriritorColumn = modelResponse.Title.BriritorColumn;

                                    // Manager is the only key that also stores CompareTo and
                                    // ReplaceWithValue, which CreateMappingConfigurationViewModel
                                    // sends to the page.
                                    action["Manager"].Enabled = modelResponse.Manager.Enabled;
                                    // An unparseable type for Manager falls back to Reference
                                    // rather than NoMapping.
                                    action["Manager"].Type = Enum.TryParse(modelResponse.Manager.Type, out PropertyType typeM) ? typeM : PropertyType.Reference;
                                    action["Manager"].BriritorColumn = modelResponse.Manager.BriritorColumn;
                                    action["Manager"].CompareTo = modelResponse.Manager.CompareTo;
                                    action["Manager"].ReplaceWithValue = modelResponse.Manager.ReplaceWithValue;

                                    action["CostCenter"].Enabled = modelResponse.CostCenter.Enabled;
                                    action["CostCenter"].Type = Enum.TryParse(modelResponse.CostCenter.Type, out PropertyType typeCC) ? typeCC : PropertyType.NoMapping;
                                    action["CostCenter"].BriritorColumn = modelResponse.CostCenter.BriritorColumn;

                                    action["Department"].Enabled = modelResponse.Department.Enabled;
                                    action["Department"].Type = Enum.TryParse(modelResponse.Department.Type, out PropertyType typeD) ? typeD : PropertyType.NoMapping;
                                    action["Department"].BriritorColumn = modelResponse.Department.BriritorColumn;

                                    action["Division"].Enabled = modelResponse.Division.Enabled;
                                    action["Division"].Type = Enum.TryParse(modelResponse.Division.Type, out PropertyType typeDV) ? typeDV : PropertyType.NoMapping;
                                    action["Division"].BriritorColumn = modelResponse.Division.BriritorColumn;

                                    action["EmployeeNumber"].Enabled = modelResponse.EmployeeNumber.Enabled;
                                    action["EmployeeNumber"].Type = Enum.TryParse(modelResponse.EmployeeNumber.Type, out PropertyType typeE) ? typeE : PropertyType.NoMapping;
                                    action["EmployeeNumber"].BriritorColumn = modelResponse.EmployeeNumber.BriritorColumn;

                                    action["Organization"].Enabled = modelResponse.Organization.Enabled;
                                    action["Organization"].Type = Enum.TryParse(modelResponse.Organization.Type, out PropertyType typeO) ? typeO : PropertyType.NoMapping;
                                    action["Organization"].BriritorColumn = modelResponse.Organization.BriritorColumn;

                                    action["AddressCountry"].Enabled = modelResponse.AddressCountry.Enabled;
                                    action["AddressCountry"].Type = Enum.TryParse(modelResponse.AddressCountry.Type, out PropertyType typeDeparaments) ? typeDeparaments : PropertyType.NoMapping;
                                    action["AddressCountry"].BriritorColumn = modelResponse.AddressCountry.BriritorColumn;

                                    action["AddressPostalCode"].Enabled = modelResponse.AddressPostalCode.Enabled;
                                    action["AddressPostalCode"].Type = Enum.TryParse(modelResponse.AddressPostalCode.Type, out PropertyType typeDDepartment) ? typeDDepartment : PropertyType.NoMapping;
                                    action["AddressPostalCode"].BriritorColumn = modelResponse.AddressPostalCode.BriritorColumn;

                                    action["AddressLocality"].Enabled = modelResponse.AddressLocality.Enabled;
                                    action["AddressLocality"].Type = Enum.TryParse(modelResponse.AddressLocality.Type, out PropertyType typeCost) ? typeCost : PropertyType.NoMapping;
                                    action["AddressLocality"].BriritorColumn = modelResponse.AddressLocality.BriritorColumn;

                                    action["AddressRegion"].Enabled = modelResponse.AddressRegion.Enabled;
                                    action["AddressRegion"].Type = Enum.TryParse(modelResponse.AddressRegion.Type, out PropertyType typeCostCenter) ? typeCostCenter : PropertyType.NoMapping;
                                    action["AddressRegion"].BriritorColumn = modelResponse.AddressRegion.BriritorColumn;

                                    action["AddressStreet"].Enabled = modelResponse.AddressStreet.Enabled;
                                    action["AddressStreet"].Type = Enum.TryParse(modelResponse.AddressStreet.Type, out PropertyType typeCountry) ? typeCountry : PropertyType.NoMapping;
                                    action["AddressStreet"].BriritorColumn = modelResponse.AddressStreet.BriritorColumn;

                                    action["AddressFormatted"].Enabled = modelResponse.AddressFormatted.Enabled;
                                    action["AddressFormatted"].Type = Enum.TryParse(modelResponse.AddressFormatted.Type, out PropertyType typeDisplayName) ? typeDisplayName : PropertyType.NoMapping;
                                    action["AddressFormatted"].BriritorColumn = modelResponse.AddressFormatted.BriritorColumn;

                                    action["PhoneNumber"].Enabled = modelResponse.PhoneNumber.Enabled;
                                    action["PhoneNumber"].Type = Enum.TryParse(modelResponse.PhoneNumber.Type, out PropertyType typeEmpN) ? typeEmpN : PropertyType.NoMapping;
                                    action["PhoneNumber"].BriritorColumn = modelResponse.PhoneNumber.BriritorColumn;
                                    // Captures the same dictionary the callback just edited, so
                                    // the in-memory configuration and the writable options hold
                                    // the same values afterward.
                                    userMappings = action;
                                });
                                // Replaces the whole in-memory mapping, so later Index calls show
                                // the new values straight away.
                                _userMappingConfig.Mapping = userMappings;
                            }
                            catch (Exception exc)
                            {
                                // The caller receives the exception message inside a 406 problem
                                // response.
                                return Problem("Error: " + exc.Message, null, 406);
                            }
                        }
                        else
                        {
                            // A code of the right length that fails verification gets the same 401
                            // message as a malformed one.
                            return Problem("MFA Token validation error.", null, 401);
                        }
                    }
                }
            }
            // The group section is rebuilt from the configuration and the database, while the
            // mapping section echoes the posted model as received.
            var groupMappingViewModel = new GroupMappingsViewModel();
            CreateMappingConfigurationForGroups(groupMappingViewModel);

            var generateToken = new GenerateTokenViewModel();
            // Sets the mapping, token and group sections but not the synchronisation fields, which
            // keep the model's defaults.
            var managementView = new ManagementView
            {
                Mapping = modelResponse,
                GenerateToken = generateToken,
                GroupMappings = groupMappingViewModel
            };
            // Also reached when two-factor is off or the principal is missing, in which case
            // nothing was saved.
            return View("Index", managementView);
        }

        /// <summary>
        /// Deletes every GroupData row with a single database statement and then re-renders Index
        /// with only the token section set.
        /// </summary>
        public async Task<IActionResult> ClearGroups()
        {
            // As in ClearUsers, ExecuteDeleteAsync runs the DELETE immediately in the database
            // without loading or tracking the rows.
            await _scimDataDbContext.GroupData.ExecuteDeleteAsync();
            // Only changes already tracked on the context are saved here; the bulk delete has
            // already run.
            await _scimDataDbContext.SaveChangesAsync();
            var generateToken = new GenerateTokenViewModel();
            var managementView = new ManagementView
            {
                GenerateToken = generateToken
            };
            return View("Index", managementView);
        }

        /// <summary>
        /// Shows the current synchronisation settings without changing them. Mapping sections are
        /// left unset on this view.
        /// </summary>
        [HttpGet("/Management/ControlSynchronization")]
        public IActionResult ControlSynchronization()
        {
            // Reads the same injected objects the POST overload changes, so a GET right after a
            // POST shows the new values.
            var generateToken = new GenerateTokenViewModel();
            var managementView = new ManagementView
            {
                IsSynchronizationEnabled = _syncConfiguration.ScheduledExecutionEnabled,
                IsUserNameMigrationEnabled = _userNameMigrationConfig.Enabled,
                ScheduledExecution = _syncConfiguration.ScheduledExecution,
                GenerateToken = generateToken
            };
            return View("Index", managementView);
        }

        /// <summary>
        /// Applies the form's three values straight to the injected configuration objects. Nothing
        /// here writes them through writable options, so they last only as long as those objects
        /// do.
        /// </summary>
        [HttpPost("/Management/ControlSynchronization")]
        public IActionResult ControlSynchronization(bool isSynchronizationEnabled, bool isUserNameMigrationEnabled, ExecutionAlignment scheduledExecution)
        {
            // Both flags are overwritten on every post. A checkbox left out of the form binds as
            // false and turns that setting off.
            _userNameMigrationConfig.Enabled = isUserNameMigrationEnabled;
            _syncConfiguration.ScheduledExecutionEnabled = isSynchronizationEnabled;
            // The comparison must run before the assignment below; otherwise the old and new
            // values would always be equal.
            if (_syncConfiguration.ScheduledExecution != scheduledExecution)
            {
                // This action only ever sets Changed to true and never clears it. Posting the same
                // schedule again leaves the flag as it was.
                _syncConfiguration.Changed = true;
            }
            // Written whether or not it changed, which is harmless because equal values are simply
            // stored again.
            _syncConfiguration.ScheduledExecution = scheduledExecution;

            var generateToken = new GenerateTokenViewModel();
            var managementView = new ManagementView
            {
                IsSynchronizationEnabled = _syncConfiguration.ScheduledExecutionEnabled,
                IsUserNameMigrationEnabled = _userNameMigrationConfig.Enabled,
                ScheduledExecution = _syncConfiguration.ScheduledExecution,
                GenerateToken = generateToken
            };
            return View("Index", managementView);
        }

        // Columns
        [HttpGet("/Management/GetBriritorColumns")]
        public async Task<IActionResult> GetBriritorColumns(DataSourceLoadOptions loadOptions)
        {
            // DataSourceLoader applies the grid's filter, sort, grouping and paging to the query.
            // Only TechName is projected, so these options can only use that field.
            var result = await DataSourceLoader.LoadAsync(
                from i in _scimDataDbContext.IxviDexColumnNames
                select new
                {
                    i.TechName
                },
                loadOptions
            );
            // Serialised with Newtonsoft before returning, so the client receives the loader's
            // result exactly as Newtonsoft writes it.
            return Ok(JsonConvert.SerializeObject(result));
        }

        /// <summary>
        /// Pages the column-name table by primary key for the editing grid. Each row carries Id and
        /// TechName.
        /// </summary>
        [HttpGet("/Management/GetIxviDexNames")]
        public async Task<IActionResult> GetIxviDexNames(DataSourceLoadOptions loadOptions)
        {
            // PrimaryKey must name a property of the projection. That is why Id is selected here
            // but not in GetBriritorColumns.
            loadOptions.PrimaryKey = new[] { "Id" };
            // With this on, the loader first selects the key values for the requested page and
            // then loads those rows. The order of rows across pages follows Id.
            loadOptions.PaginateViaPrimaryKey = true;
            var result = await DataSourceLoader.LoadAsync(
                from i in _scimDataDbContext.IxviDexColumnNames
                select new
                {
                    i.Id,
                    i.TechName
                },
                loadOptions
            );

            // Uses the same serialisation as the other grid loaders, so one client parser handles
            // every grid.
            return Ok(JsonConvert.SerializeObject(result));
        }

        // Post method
        [HttpPost("/Management/PostIxviDexNames")]
        public async Task<IActionResult> PostIxviDexNames(string values)
        {
            // A new IxviDexColumnName is filled only from the posted values. Fields the grid did
            // not send keep the entity's defaults.
            var model = new IxviDexColumnName();
            // The grid posts its changed fields as a JSON object string. A body of "null" yields a
            // null dictionary, and TryPopulateIxviDexNamesModel accepts that without changes.
            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);
            // Populate errors and validation errors both become a 400 response whose text is every
            // ModelState message joined by GetFullErrorMessage.
            if (!TryPopulateIxviDexNamesModel(model, valuesDict))
                return BadRequest(GetFullErrorMessage(ModelState));

            // TryValidateModel checks the entity's validation attributes and adds any failures to
            // ModelState for the 400 message.
            if (!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            // An Id present in the posted values was already copied onto the entity, so it goes
            // into the insert as given.
            var result = _scimDataDbContext.IxviDexColumnNames.Add(model);
            await _scimDataDbContext.SaveChangesAsync();

            // Returns the saved entity's Id so the grid can key the new row.
            return Json(new { result.Entity.Id });
        }

        // Put method
        [HttpPut("/Management/PutIxviDexNames")]
        public async Task<IActionResult> PutIxviDexNames(int key, string values)
        {
            // Looks up the row by its key. A missing row gets a 409 with a plain message, not a
            // 404.
            var model = await _scimDataDbContext.IxviDexColumnNames.Where(item => item.Id == key).FirstOrDefaultAsync();
            if (model == null)
                return StatusCode(409, "Object not found");
            // Only the fields present in the JSON are applied, so a PUT carrying just TechName
            // leaves every other field as it was.
            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);
            if (!TryPopulateIxviDexNamesModel(model, valuesDict))
                return BadRequest(GetFullErrorMessage(ModelState));

            if (!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            // The entity was loaded through this context and is tracked, so changed properties are
            // saved without any Update call.
            await _scimDataDbContext.SaveChangesAsync();

            return Ok();
        }

        // Delete method
        [HttpDelete("/Management/DeleteIxviDexNames")]
        public async Task DeleteIxviDexNames(int key)
        {
            // Deleting a key that does not exist does nothing. The task completes with an empty
            // success response either way.
            var model = await _scimDataDbContext.IxviDexColumnNames.Where(item => item.Id == key).FirstOrDefaultAsync();

            if (model != null)
            {
                _scimDataDbContext.IxviDexColumnNames.Remove(model);
                await _scimDataDbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Copies Id and TechName from the grid's dictionary onto the entity when present. Keys
        /// must equal the property names exactly as written by nameof.
        /// </summary>
        private bool TryPopulateIxviDexNamesModel(IxviDexColumnName model, IDictionary values)
        {
            // A null dictionary counts as success with nothing changed, so the caller goes on to
            // validation.
            if (values is null)
                return true;

            // nameof gives "Id" and "TechName", which must match the field names the grid sends.
            string keyId = nameof(model.Id);
            string keyTechName = nameof(model.TechName);
            if (values.Contains(keyId))
            {
                // Convert.ToInt32 accepts boxed numbers and numeric strings alike: 5 and "5" both
                // give 5. A non-numeric value such as "x" throws FormatException, which this
                // method does not catch.
                model.Id = Convert.ToInt32(values[keyId]);
            }

            if (values.Contains(keyTechName))
            {
                // Convert.ToString turns whatever value arrived (string, number or boolean) into
                // text before it is stored.
                string? value = Convert.ToString(values[keyTechName]);
                if (value is null)
                    return false;
                // Overwrites TechName only when the key was sent, which is how PUT leaves
                // untouched fields alone.
                model.TechName = value;
            }
            // Reaching here means every key present was applied, and the caller goes on to
            // validation.
            return true;
        }

        /// <summary>
        /// Replaces the whole group mapping list with the posted one, in order, once the code
        /// checks out. It mirrors EditMapping: 401 for a bad or wrong code, 406 for an exception
        /// during the update, and a quiet re-render when the principal, user or two-factor state is
        /// missing. An empty posted list clears every mapping.
        /// </summary>
        public async Task<IActionResult> EditGroupsMapping([FromBody] GroupMappingsViewModel modelResponse)
        {
            // Server-side validation
            var twoFaCode = modelResponse.GroupMfaCode;
            // Checks GroupMfaCode, the group form's own code field, not the user mapping's
            // MfaCode.
            if (string.IsNullOrEmpty(twoFaCode) || string.IsNullOrWhiteSpace(twoFaCode) || twoFaCode.Length != 6)
            {
                return Problem("MFA Token validation error.", null, 401);
            }

            // A missing principal or user skips the save and renders the submitted groups as
            // received.
            var user = _httpContextAccessor.HttpContext?.User;
            if (user != null)
            {
                var userManagerUser = await _userManager.GetUserAsync(user);
                if (user is null) throw new InvalidOperationException("Unable to load two-factor authentication user.");

                bool isSignedIn = _signInManager.IsSignedIn(user);

                if (userManagerUser != null && isSignedIn)
                {
                    if (await _signInManager.IsTwoFactorEnabledAsync(userManagerUser))
                    {
                        var authenticatorCode = twoFaCode;
                        var verificationCode = authenticatorCode.Replace(" ", string.Empty).Replace("-", string.Empty);
                        // Spaces and hyphens are stripped before checking, as in the other
                        // actions, after the six-character length check above.
                        if (await _userManager.VerifyTwoFactorTokenAsync(userManagerUser, TokenOptions.DefaultAuthenticatorProvider, verificationCode))
                        {
                            try
                            {
                                // One list object ends up as both the writable options'
                                // GroupMappings and the in-memory configuration's. Changing its
                                // contents later changes both.
                                var groupsConfiguration = new List<GroupMappingConfig>();
                                // Everything that goes into the writable options happens inside
                                // this callback. An exception here, or in the copy after it,
                                // becomes a 406 problem.
                                _writableGroupConfig.Update(action =>
                                {
                                    // Entries are copied as posted, with no check that the group
                                    // names exist and no removal of duplicates.
                                    foreach (var groupMapping in modelResponse.GroupMappings)
                                    {
                                        groupsConfiguration.Add(groupMapping);
                                    }
                                    // Replaces the list rather than merging, so a mapping left out
                                    // of the post is removed.
                                    action.GroupMappings = groupsConfiguration;
                                });
                                // Makes later Index renders use the new list straight away,
                                // through CreateMappingConfigurationForGroups.
                                _groupsMappingConfig.GroupMappings = groupsConfiguration;
                            }
                            catch (Exception exc)
                            {
                                // The exception message is returned inside a 406 problem, as in
                                // EditMapping.
                                return Problem("Error: " + exc.Message, null, 406);
                            }
                        }
                        else
                        {
                            // A well-formed code that fails verification gets the same 401 message
                            // as a malformed one.
                            return Problem("MFA Token validation error.", null, 401);
                        }
                    }
                }
            }
            // The user mapping section is rebuilt from the current configuration, while the group
            // section echoes the posted model.
            var mappingsConfigurationViewModel = new MappingsConfigurationViewModel();
            CreateMappingConfigurationViewModel(mappingsConfigurationViewModel);

            var generateToken = new GenerateTokenViewModel();
            var managementView = new ManagementView
            {
                Mapping = mappingsConfigurationViewModel,
                GroupMappings = modelResponse,
                GenerateToken = generateToken
            };
            // Blanks the posted code before rendering so the verification code is not written back
            // into the page.
            managementView.GroupMappings.GroupMfaCode = "";
            return View("Index", managementView);
        }

        /// <summary>
        /// Pages the SCIM group table by primary key, returning Id and GroupName to the grid.
        /// </summary>
        [HttpGet("/Management/GetScimGroupsNames")]
        public async Task<IActionResult> GetScimGroupsNames(DataSourceLoadOptions loadOptions)
        {
            // Same key-based paging as GetIxviDexNames: Id must be in the projection for this to
            // work.
            loadOptions.PrimaryKey = new[] { "Id" };
            loadOptions.PaginateViaPrimaryKey = true;
            var result = await DataSourceLoader.LoadAsync(
                from i in _scimDataDbContext.ScimGroups
                select new
                {
                    i.Id,
                    i.GroupName
                },
                loadOptions
            );
            // Serialised with Newtonsoft, like the other grid loaders.
            return Ok(JsonConvert.SerializeObject(result));
        }

        /// <summary>
        /// Inserts a group from the grid's JSON values. New names then appear in
        /// CreateMappingConfigurationForGroups as disabled placeholders.
        /// </summary>
        [HttpPost("/Management/PostScimGroupsNames")]
        public async Task<IActionResult> PostScimGroupsNames(string values)
        {
            var model = new ScimGroups();
            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);
            // The null-forgiving operator only silences the compiler's warning. A "null" body
            // still reaches the helper, which treats it as success.
            if (!TryPopulateScimGroupsNamesModel(model, valuesDict!))
                return BadRequest(GetFullErrorMessage(ModelState));

            if (!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            // An Id sent in the values is kept on the new entity before the insert.
            var result = _scimDataDbContext.ScimGroups.Add(model);
            await _scimDataDbContext.SaveChangesAsync();

            // Returns the new Id so the grid can key the added row.
            return Json(new { result.Entity.Id });
        }

        /// <summary>
        /// Updates only the fields present in the JSON on an existing group. A missing key gets a
        /// 409.
        /// </summary>
        [HttpPut("/Management/PutScimGroupsNames")]
        public async Task<IActionResult> PutScimGroupsNames(int key, string values)
        {
            // The tracked entity loaded here is what SaveChangesAsync writes after the populate
            // step.
            var model = await _scimDataDbContext.ScimGroups.Where(item => item.Id == key).FirstOrDefaultAsync();
            if (model == null)
                return StatusCode(409, "Object not found");
            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);
            if (!TryPopulateScimGroupsNamesModel(model, valuesDict!))
                return BadRequest(GetFullErrorMessage(ModelState));

            if (!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            await _scimDataDbContext.SaveChangesAsync();

            return Ok();
        }

        [HttpDelete("/Management/DeleteScimGroupsNames")]
        public async Task DeleteScimGroupsNames(int key)
        {
            // A missing key is ignored. Deleting a group also drops its configured mapping from
            // the next CreateMappingConfigurationForGroups result, because that method keeps only
            // names found in the table.
            var model = await _scimDataDbContext.ScimGroups.Where(item => item.Id == key).FirstOrDefaultAsync();

            if (model != null)
            {
                _scimDataDbContext.ScimGroups.Remove(model);
                await _scimDataDbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Same rules as TryPopulateIxviDexNamesModel, applied to Id and GroupName.
        /// </summary>
        private bool TryPopulateScimGroupsNamesModel(ScimGroups model, IDictionary values)
        {
            if (values is null)
                return true;

            string keyId = nameof(model.Id);
            string keyGroupName = nameof(model.GroupName);
            if (values.Contains(keyId))
            {
                // Convert.ToInt32 throws FormatException for non-numeric text; the null-forgiving
                // operator only silences the compiler's warning.
                model.Id = Convert.ToInt32(values[keyId]!);
            }

            if (values.Contains(keyGroupName))
            {
                string? value = Convert.ToString(values[keyGroupName]);
                if (value is null)
                    return false;
                model.GroupName = value;
            }
            return true;
        }

        #region AlfaProfiles

        /// <summary>
        /// Pages the profile table by primary key, returning Id and ProfileName to the grid.
        /// </summary>
        [HttpGet("/Management/GetAlfaProfilesNames")]
        public async Task<IActionResult> GetAlfaProfilesNames(DataSourceLoadOptions loadOptions)
        {
            // As in the other key-paged loaders, Id must be part of the projection.
            loadOptions.PrimaryKey = new[] { "Id" };
            loadOptions.PaginateViaPrimaryKey = true;
            var result = await DataSourceLoader.LoadAsync(
                from i in _scimDataDbContext.AlfaProfiles
                select new
                {
                    i.Id,
                    i.ProfileName
                },
                loadOptions
            );
            return Ok(JsonConvert.SerializeObject(result));
        }

        /// <summary>
        /// Inserts a profile from the grid's JSON values and returns its new Id.
        /// </summary>
        [HttpPost("/Management/PostAlfaProfilesNames")]
        public async Task<IActionResult> PostAlfaProfilesNames(string values)
        {
            var model = new AlfaProfiles();
            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);
            if (!TryPopulateAlfaProfilesNamesModel(model, valuesDict))
                return BadRequest(GetFullErrorMessage(ModelState));

            if (!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            var result = _scimDataDbContext.AlfaProfiles.Add(model);
            await _scimDataDbContext.SaveChangesAsync();

            return Json(new { result.Entity.Id });
        }

        /// <summary>
        /// Partial update of an existing profile. A missing key gets a 409 with a plain message.
        /// </summary>
        [HttpPut("/Management/PutAlfaProfilesNames")]
        public async Task<IActionResult> PutAlfaProfilesNames(int key, string values)
        {
            var model = await _scimDataDbContext.AlfaProfiles.Where(item => item.Id == key).FirstOrDefaultAsync();
            if (model == null)
                return StatusCode(409, "Object not found");
            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);
            if (!TryPopulateAlfaProfilesNamesModel(model, valuesDict))
                return BadRequest(GetFullErrorMessage(ModelState));

            if (!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            await _scimDataDbContext.SaveChangesAsync();

            return Ok();
        }

        /// <summary>
        /// A missing key completes silently with no body, like the other grid deletes.
        /// </summary>
        [HttpDelete("/Management/DeleteAlfaProfilesNames")]
        public async Task DeleteAlfaProfilesNames(int key)
        {
            var model = await _scimDataDbContext.AlfaProfiles.Where(item => item.Id == key).FirstOrDefaultAsync();

            if (model != null)
            {
                _scimDataDbContext.AlfaProfiles.Remove(model);
                await _scimDataDbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Same rules as the other populate helpers, applied to Id and ProfileName.
        /// </summary>
        private bool TryPopulateAlfaProfilesNamesModel(AlfaProfiles model, IDictionary values)
        {
            if (values is null)
                return true;

            string keyId = nameof(model.Id);
            string keyProfileName = nameof(model.ProfileName);
            if (values.Contains(keyId))
            {
                model.Id = Convert.ToInt32(values[keyId]);
            }

            if (values.Contains(keyProfileName))
            {
                string? value = Convert.ToString(values[keyProfileName]);
                if (value is null)
                    return false;
                model.ProfileName = value;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Flattens every ModelState error across all keys into one string, with entries separated
        /// by single spaces. Two errors, "Name is required." and "Id is invalid.", become "Name is
        /// required. Id is invalid.".
        /// </summary>
        private string GetFullErrorMessage(ModelStateDictionary modelState)
        {
            // Messages keep ModelState's key order and then each key's own error order.
            var messages = new List<string>();

            // Every entry's errors are included, whichever property they belong to.
            foreach (var entry in modelState)
            {
                foreach (var error in entry.Value.Errors)
                    messages.Add(error.ErrorMessage);
            }

            // With no errors recorded, this returns an empty string, which then becomes the 400
            // response body.
            return String.Join(" ", messages);
        }
    }
}
