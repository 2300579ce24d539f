// Stand-in for the host framework's localization library: the library is not available.
// Texts are read for real from the resource type's .resx through its ResourceManager.
using System;
using System.Reflection;
using System.Resources;

namespace WELNEVEL.SystemEx.Localization
{
    public interface ITranslationProvider
    {
        string Translate(string key);
    }

    /// <summary>Reads the texts through the resource type's ResourceManager.</summary>
    public class ResxTranslationProvider : ITranslationProvider
    {
        private readonly ResourceManager _resourceManager;

        public ResxTranslationProvider(Type resourceType)
        {
            _resourceManager = (ResourceManager)resourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null, null);
        }

        public string Translate(string key)
        {
            return _resourceManager.GetString(key);
        }
    }

    public abstract class ATranslator
    {
        public abstract string Resource { get; }

        public abstract ITranslationProvider Provider { get; }
    }

    public abstract class ATranslator<T> : ATranslator where T : ATranslator<T>, new()
    {
        public static string Localise(string key)
        {
            return new T().Provider.Translate(key);
        }
    }
}

namespace WELNEVEL.SystemEx.Localization.XamlMarkupExtension
{
    /// <summary>A binding source whose Value is the translator's text for the key.</summary>
    public class TranslationData
    {
        private readonly string _key;
        private readonly Type _translatorType;

        public TranslationData(string key, Type translatorType)
        {
            _key = key;
            _translatorType = translatorType;
        }

        public string Value
        {
            get { return ((ATranslator)Activator.CreateInstance(_translatorType)).Provider.Translate(_key); }
        }
    }
}
