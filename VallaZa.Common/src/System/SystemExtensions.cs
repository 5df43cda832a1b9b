/*
 * Small general helpers: blocking on a task's result, reading an enum's Description text,
 * inserting before a collection's last item, mapping empty strings to null, and pretty-printing
 * XML into a string.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace System
{
    public static class SystemExtensions
    {
        /// <summary>
        /// Blocks the calling thread until the task ends; if the task faulted, Wait throws an
        /// AggregateException instead of returning.
        /// </summary>
        public static T WaitForResult<T>(this Task<T> task)
        {
            task.Wait();
            return task.Result;
        }

        public static string GetDescription(this Enum value)
        {
            // Looks up the enum field whose name matches the value and returns its
            // DescriptionAttribute text, or the plain name when no attribute is set.
            if (Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                return attribute.Description;
            return value.ToString();
        }

        public static void AddBeforeLast<T>(this ObservableCollection<T> collection, T value)
        {
            // On [a, b, c], adding x gives [a, b, x, c]; on an empty collection, x is simply
            // appended.
            if (collection.Count == 0)
                collection.Add(value);
            else
                collection.Insert(collection.Count - 1, value);
        }

        public static void AddBeforeLast<T>(this List<T> collection, T value)
        {
            if (collection.Count == 0)
                collection.Add(value);
            else
                collection.Insert(collection.Count - 1, value);
        }

        public static string NullIfEmpty(this string value)
        {
            // Only null and "" become null; a whitespace string such as " " is returned unchanged.
            if (string.IsNullOrEmpty(value))
                return null;
            return value;
        }

        public static string ToFormattedString(this XmlDocument doc)
        {
            var stringBuilder = new StringBuilder();

            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "  ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace
            };

            // Disposing the writer flushes it, so the builder holds all of the text only after
            // this block ends.
            using (var writer = XmlWriter.Create(stringBuilder, settings))
            {
                doc.Save(writer);
            }

            return stringBuilder.ToString();
        }
    }
}
