/*
 * Compile-time constants for product name, version and update endpoint, baked into referencing
 * assemblies.
 */
namespace PostcardDesk.Core;

public static class AppInfo
{
    public const string ProductName = "PostcardDesk";
    public const string Version = "0.2.4";
    public const string UpdateEndpoint = "https://updates.postcarddesk.example/installers/manifests/PostcardDesk-latest.json";
}
