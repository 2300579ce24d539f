// Stand-in for the host framework's system extension library (strings, XML, property change
// notice, singletons, commands): the library is not available.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Xml.Serialization;

namespace WELNEVEL.SystemEx
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
        }
    }

    public static class Singleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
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

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}

namespace WELNEVEL.SystemEx.Extension.StringExtensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Expands $(NAME): APPLICATION_DIRECTORY is the application's base directory, other names
        /// are environment variables.
        /// </summary>
        public static string EvaluateEnvironmentVariables(this string value)
        {
            return Regex.Replace(value, @"\$\((\w+)\)", m => m.Groups[1].Value == "APPLICATION_DIRECTORY"
                ? AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)
                : Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? string.Empty);
        }

        public static double ParseDouble(this string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        public static int ParseInt(this string value)
        {
            return int.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace WELNEVEL.SystemEx.Extension.ObjectExtensions
{
    public static class ObjectExtension
    {
        public static string SeralizeObjectToXML(this object value)
        {
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}

namespace WELNEVEL.SystemEx.Utils
{
    public static class ObjectUtils
    {
        public static T DeserializeXML<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
