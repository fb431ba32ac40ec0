using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using LiteDB;

namespace WelneVel.CommonUtils
{
    public static class ObjectExtensions
    {
        internal static string GetMemberName(Expression body)
        {
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            return ((MemberExpression)body).Member.Name;
        }

        /// <summary>
        /// Raises PropertyChanged on a model that declares the event itself, by reading the
        /// event's backing field.
        /// </summary>
        public static void RaisePropertyChanged<T, TProperty>(this T obj, Expression<Func<T, TProperty>> property) where T : INotifyPropertyChanged
        {
            var name = GetMemberName(property.Body);
            for (var type = obj.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(nameof(INotifyPropertyChanged.PropertyChanged), BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    (field.GetValue(obj) as PropertyChangedEventHandler)?.Invoke(obj, new PropertyChangedEventArgs(name));
                    return;
                }
            }
        }

        /// <summary>
        /// A deep copy through the LiteDB document mapper, so [BsonIgnore] members are not copied.
        /// </summary>
        public static T BsonDeepClone<T>(this T obj)
        {
            var type = obj.GetType();
            return (T)BsonMapper.Global.ToObject(type, BsonMapper.Global.ToDocument(type, obj));
        }

        /// <summary>
        /// Copies every public readable and writable instance property of source onto target.
        /// </summary>
        public static void CopyPropertiesTo<T>(this T source, T target)
        {
            foreach (var property in source.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(target, property.GetValue(source));
                }
            }
        }
    }
}
