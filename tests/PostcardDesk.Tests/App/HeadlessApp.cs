using Avalonia;
using Avalonia.Headless;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(PostcardDesk.Tests.App.HeadlessApp))]

namespace PostcardDesk.Tests.App;

/// <summary>The program's own App (its resources and view lookup) on Avalonia's headless platform, drawn with Skia so that frames can be captured.</summary>
public static class HeadlessApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<PostcardDesk.App.App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
