using Avalonia;
using Avalonia.Data;

namespace DeskSuite.Localization.Avalonia;

/// <summary>
/// <c>{l:T …}</c>: the text of a key in the current language, as a binding that follows a
/// language change. Takes a null service provider too (views built in code pass none).
/// </summary>
public sealed class TExtension
{
    public TExtension(string key) => Key = key;

    public string Key { get; }

    public object ProvideValue(IServiceProvider? serviceProvider) => new LiveText(Key).ToBinding();

    /// <summary>The key's text now, then again after every language change.</summary>
    private sealed class LiveText(string key) : IObservable<string>
    {
        public IDisposable Subscribe(IObserver<string> observer)
        {
            void Push() => observer.OnNext(Localizer.Current[key]);
            Push();
            Localizer.Current.LanguageChanged += Push;
            return new Unsubscriber(() => Localizer.Current.LanguageChanged -= Push);
        }
    }

    private sealed class Unsubscriber(Action dispose) : IDisposable
    {
        public void Dispose() => dispose();
    }
}
