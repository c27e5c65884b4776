// Stand-in for the ItSoftware.Core package (not served by any registry here): only the extension
// methods this project calls, written from their callers.
using System;
using System.Collections.Generic;
using System.Text;

namespace ItSoftware.Core.Extensions
{
    public static class ItsExtensions
    {
        /// <summary>
        /// The exception and each inner exception: type, message and stack trace.
        /// </summary>
        public static string ItsRenderException(this Exception exception)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                sb.AppendLine($"{e.GetType().FullName}: {e.Message}");
                if (e.StackTrace != null)
                    sb.AppendLine(e.StackTrace);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The exception and each inner exception: type and message only.
        /// </summary>
        public static string ItsRenderExceptionShort(this Exception exception)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception e = exception; e != null; e = e.InnerException)
                sb.AppendLine($"{e.GetType().FullName}: {e.Message}");
            return sb.ToString();
        }

        public static void ItsForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }
    }
}
