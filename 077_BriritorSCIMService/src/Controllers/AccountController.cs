/*
 * Takes an administrator through creating an account, enrolling an authenticator app and signing
 * in in two steps, using Identity's UserManager and SignInManager. Register creates the user,
 * gives it a fresh authenticator key and signs it in with a cookie. That cookie lets the
 * [Authorize] EnableAuthenticator actions find the user. Two-factor is switched on only after a
 * code verifies. After that, Login stops at the password step and LoginWithCode finishes the
 * sign-in.
 */
using Briritor.SCIM.Service.Data.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace Briritor.SCIM.Service.Controllers
{
    /// <summary>
    /// Sign-up and sign-in of the service's administrators (Identity, Program): an administrator signs
    /// up with a name and a password and sets up an authenticator (the key for an authenticator app,
    /// confirmed with a code; the management actions ask for a code again), and signs in with the
    /// password and then a code of the authenticator.
    /// </summary>
    public class AccountController : Controller
    {
        private readonly UserManager<ScimIdentityUser> _userManager;
        private readonly SignInManager<ScimIdentityUser> _signInManager;

        public AccountController(UserManager<ScimIdentityUser> userManager, SignInManager<ScimIdentityUser> signInManager)
        {
            _userManager = userManager;
            _signInManager = signInManager;
        }

        [HttpGet]
        public IActionResult Register() => View();

        [HttpPost]
        public async Task<IActionResult> Register(string userName, string password)
        {
            var user = new ScimIdentityUser { UserName = userName, Email = userName };
            // A missing password is passed as an empty string. It then fails Identity's password
            // rules and shows as an error, instead of reaching CreateAsync as null.
            var result = await _userManager.CreateAsync(user, password ?? "");
            if (!result.Succeeded)
            {
                ViewData["Error"] = string.Join(" ", result.Errors.Select(e => e.Description));
                return View();
            }
            // A key must exist before the enrolment page asks for it. Resetting it here gives each
            // new account its own key.
            await _userManager.ResetAuthenticatorKeyAsync(user);
            // Two-factor is not yet enabled, so this is a full sign-in. It is not persistent, so
            // it lasts only for the browser session.
            await _signInManager.SignInAsync(user, false);
            return RedirectToAction(nameof(EnableAuthenticator));
        }

        [Authorize]
        [HttpGet]
        public async Task<IActionResult> EnableAuthenticator()
        {
            var user = await _userManager.GetUserAsync(User);
            ViewData["Key"] = await _userManager.GetAuthenticatorKeyAsync(user);
            return View();
        }

        [Authorize]
        [HttpPost]
        public async Task<IActionResult> EnableAuthenticator(string code)
        {
            var user = await _userManager.GetUserAsync(User);
            // Spaces and hyphens are removed, so "123 456" and "123-456" are both checked as
            // "123456".
            string verificationCode = (code ?? "").Replace(" ", string.Empty).Replace("-", string.Empty);
            if (!await _userManager.VerifyTwoFactorTokenAsync(user, _userManager.Options.Tokens.AuthenticatorTokenProvider, verificationCode))
            {
                ViewData["Key"] = await _userManager.GetAuthenticatorKeyAsync(user);
                ViewData["Error"] = "The code is not valid.";
                return View();
            }
            // Until this runs, the account signs in with the password alone, because Login's
            // RequiresTwoFactor stays false.
            await _userManager.SetTwoFactorEnabledAsync(user, true);
            return RedirectToAction("Index", "Management");
        }

        [HttpGet]
        public IActionResult Login() => View();

        [HttpPost]
        public async Task<IActionResult> Login(string userName, string password, string returnUrl)
        {
            // The sign-in is neither persistent nor counted towards lockout. For a two-factor
            // user, a correct password only records a pending second step.
            var result = await _signInManager.PasswordSignInAsync(userName ?? "", password ?? "", false, false);
            if (result.RequiresTwoFactor)
                return View("LoginWithCode");
            if (result.Succeeded)
                return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
            ViewData["Error"] = "Invalid sign-in.";
            return View();
        }

        [HttpPost]
        public async Task<IActionResult> LoginWithCode(string code, string returnUrl)
        {
            string verificationCode = (code ?? "").Replace(" ", string.Empty).Replace("-", string.Empty);
            // This works only after Login's password step has recorded the pending user. Without
            // it, the code check cannot succeed. The browser is not remembered, so every sign-in
            // asks for a code.
            var result = await _signInManager.TwoFactorAuthenticatorSignInAsync(verificationCode, false, false);
            if (result.Succeeded)
                return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
            ViewData["Error"] = "The code is not valid.";
            return View();
        }
    }
}
