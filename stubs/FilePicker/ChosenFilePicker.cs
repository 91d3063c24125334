// Stand-in for the desktop's file pickers (the operating system's open and save dialogs that Avalonia
// reaches through IStorageProvider), which a headless run does not have: a picker "chooses" the path
// set beforehand in Next, and with none set it is cancelled, as on Avalonia's headless platform.
// Avalonia lets no user code implement its storage interfaces nor register a provider, so the
// provider and the chosen file are DispatchProxy objects answering the members a picker's caller
// reads, set into the window in place of the platform's.
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace PostcardDesk.Stubs;

public class ChosenFilePicker : DispatchProxy
{
    /// <summary>The file the next open or save picker returns; null: the user cancels.</summary>
    public static string? Next { get; set; }

    private string? _path;

    /// <summary>The window's pickers become this one (Avalonia 12.1.6 keeps them in TopLevel._storageProvider).</summary>
    public static void Install(TopLevel window) =>
        typeof(TopLevel).GetField("_storageProvider", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(window, Create<IStorageProvider, ChosenFilePicker>());

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        switch (method!.Name)
        {
            case "get_CanOpen" or "get_CanSave": return true;
            case "OpenFilePickerAsync": return Task.FromResult<IReadOnlyList<IStorageFile>>(Take() is { } file ? [file] : []);
            case "SaveFilePickerAsync": return Task.FromResult(Take());
            case "get_Name": return Path.GetFileName(_path);
            case "get_Path": return new Uri(_path!);
            case "OpenReadAsync": return Task.FromResult<Stream>(File.OpenRead(_path!));
            case "OpenWriteAsync": return Task.FromResult<Stream>(File.Create(_path!));
            case "Dispose": return null;
        }
        // Anything else answers as a picker that has nothing: false, null, an empty result.
        var type = method.ReturnType;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GetGenericArguments()[0])
                .Invoke(null, [null]);
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }

    private static IStorageFile? Take()
    {
        var path = Next;
        Next = null;
        if (path is null) return null;
        var file = Create<IStorageFile, ChosenFilePicker>();
        ((ChosenFilePicker)(object)file)._path = path;
        return file;
    }
}
