/*
 * Serves the host's start page, a view with no model.
 */
using Microsoft.AspNetCore.Mvc;

namespace Sellerix.Storage.Example.Controllers;

public class HomeController : Controller
{
    public IActionResult Index() => View();
}
