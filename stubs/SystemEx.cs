// Stand-in for the maker's general library (WELNEVEL.SystemEx): translation of resource keys for
// code, XAML and the settings grid, the WPF RelayCommand, and string helpers.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Markup;

namespace WELNEVEL.SystemEx.Localization
{
    public interface ITranslationProvider
    {
        string Translate(string key);
    }

    /// <summary>Translates keys from the strings of a generated resource class (its ResourceManager).</summary>
    public class ResxTranslationProvider : ITranslationProvider
    {
        private readonly ResourceManager _resourceManager;

        public ResxTranslationProvider(Type resourceClass)
        {
            _resourceManager = (ResourceManager)resourceClass.GetProperty("ResourceManager",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }

        public string Translate(string key) => _resourceManager.GetString(key);
    }

    /// <summary>A plug-in's translator: its resources and the provider that reads them.</summary>
    public abstract class ATranslator<T> where T : ATranslator<T>, new()
    {
        public abstract string Resource { get; }
        public abstract ITranslationProvider Provider { get; }

        public static string Localise(string key) => Translator.Localise(typeof(T), key);
    }

    internal static class Translator
    {
        /// <summary>The text of the key through the Provider of a translator type.</summary>
        internal static string Localise(Type translatorType, string key)
        {
            var translator = Activator.CreateInstance(translatorType);
            return ((ITranslationProvider)translatorType.GetProperty("Provider").GetValue(translator)).Translate(key);
        }
    }

    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly string _key;
        private readonly Type _translatorType;

        public LocalizedDisplayNameAttribute(string key, Type translatorType) { _key = key; _translatorType = translatorType; }

        public override string DisplayName => Translator.Localise(_translatorType, _key);
    }

    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _key;
        private readonly Type _translatorType;

        public LocalizedDescriptionAttribute(string key, Type translatorType) { _key = key; _translatorType = translatorType; }

        public override string Description => Translator.Localise(_translatorType, _key);
    }
}

namespace WELNEVEL.SystemEx.Localization.XamlMarkupExtension
{
    /// <summary>The translated text of a key, as a binding source.</summary>
    public class TranslationData : INotifyPropertyChanged
    {
        private readonly string _key;
        private readonly Type _translatorType;

        public TranslationData(string key, Type translatorType) { _key = key; _translatorType = translatorType; }

        public string Value => Translator.Localise(_translatorType, _key);

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>XAML: {Translate KEY, {x:Type TranslatorType}} gives the translated text of the key.</summary>
    public class TranslateExtension : MarkupExtension
    {
        private readonly string _key;
        private readonly Type _translatorType;

        public TranslateExtension(string key, Type translatorType) { _key = key; _translatorType = translatorType; }

        public override object ProvideValue(IServiceProvider serviceProvider) => Translator.Localise(_translatorType, _key);
    }
}

namespace WELNEVEL.SystemEx.WPF
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) => _execute(parameter);

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}

namespace WELNEVEL.SystemEx.Extension.StringExtensions
{
    public static class StringExtensions
    {
        /// <summary>Replaces each $(NAME) with the value of that environment variable.</summary>
        public static string EvaluateEnvironmentVariables(string text) =>
            Regex.Replace(text, @"\$\((\w+)\)", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? "");
    }
}
