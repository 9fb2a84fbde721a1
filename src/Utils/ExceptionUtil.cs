/*
 * Builds a display string from an exception. Null gives an empty string, an AggregateException
 * gives each inner exception's ToString on its own line, and any other exception gives its own
 * ToString followed by a newline.
 */
using System.Text;
using System;

namespace LorneTro.Utils
{
    static class ExceptionUtil
    {
        public static string GetMessage(Exception exception)
        {
            if (exception == null)
            {
                return string.Empty;
            }

            var result = new StringBuilder();
            var aggregateException = exception as AggregateException;
            if (aggregateException != null)
            {
                foreach (var item in aggregateException.InnerExceptions)
                {
                    result.AppendLine(item.ToString());
                }
            }
            else
            {
                result.AppendLine(exception.ToString());
            }
            return result.ToString();
        }
    }
}
