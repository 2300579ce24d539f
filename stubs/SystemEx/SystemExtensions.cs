// Stand-in for the host framework's system extension library (collection and event helpers):
// the library is not available. In namespace System, which every caller imports.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace System
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source) action(item);
        }

        /// <summary>The items of both sequences in order, keeping the first item of each key.</summary>
        public static IEnumerable<T> Union<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, TKey> keySelector)
        {
            var keys = new HashSet<TKey>();
            return first.Concat(second).Where(item => keys.Add(keySelector(item))).ToList();
        }

        public static bool Contains<T, TKey>(this IEnumerable<T> source, T item, Func<T, TKey> keySelector)
        {
            var key = keySelector(item);
            return source.Any(other => EqualityComparer<TKey>.Default.Equals(keySelector(other), key));
        }

        /// <summary>The item with the smallest key, or default for an empty sequence.</summary>
        public static T MinBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector)
        {
            var comparer = Comparer<TKey>.Default;
            T best = default(T);
            bool first = true;
            foreach (var item in source)
            {
                if (first || comparer.Compare(selector(item), selector(best)) < 0) best = item;
                first = false;
            }
            return best;
        }
    }

    public static class PropertyChangedEventHandlerExtensions
    {
        /// <summary>Raises the event for the expression's property, with the property's owner as sender.</summary>
        public static void Raise<T>(this PropertyChangedEventHandler handler, Expression<Func<T>> property)
        {
            if (handler == null) return;
            var member = (MemberExpression)property.Body;
            var owner = Expression.Lambda<Func<object>>(Expression.Convert(member.Expression, typeof(object))).Compile()();
            handler(owner, new PropertyChangedEventArgs(member.Member.Name));
        }
    }
}
