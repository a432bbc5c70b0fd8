/*
 * Signs users in and out through Identity's cookie sign-in, carrying the return address from the
 * form page to the post and back.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Sellerix.Authorization.Web.DAL.Models.Core;

namespace Sellerix.Storage.Example.Controllers;

/// <summary>
/// Sign-in stand-in: a plain user name and password form over Identity.
/// </summary>
[AllowAnonymous]
public class AccountController(SignInManager<ApplicationUser> signInManager) : Controller
{
    [HttpGet]
    public IActionResult Login(string returnUrl) => View(model: returnUrl);

    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> Login(string userName, string password, string returnUrl)
    {
        // Null fields become empty strings and fail the sign-in. The cookie lasts only for the
        // session, and failures don't count toward lockout.
        var result = await signInManager.PasswordSignInAsync(userName ?? "", password ?? "", false, false);
        if (!result.Succeeded)
        {
            ViewBag.Error = "Wrong user name or password";
            return View(model: returnUrl);
        }
        // A non-local or null return address goes to the root instead.
        return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
    }

    public async Task<IActionResult> Logout()
    {
        await signInManager.SignOutAsync();
        return RedirectToAction(nameof(Login));
    }
}
