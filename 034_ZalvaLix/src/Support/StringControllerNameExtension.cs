/*
 * Removes a trailing "Controller" suffix, so "HomeController" becomes "Home"; other names are
 * unchanged.
 */
namespace ZalvaLix.Support;

public static class StringControllerNameExtension
{
    public static string RoutingControllerName(this string fullControllerName) => fullControllerName.EndsWith("Controller") ? fullControllerName[0..^10] : fullControllerName;
}
