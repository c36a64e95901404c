// Stand-in for LitJson (JsonException): thrown when text is not JSON or a value does not fit the asked type.
using System;

namespace LitJson
{
    public class JsonException : Exception
    {
        public JsonException()
        {
        }

        public JsonException(string message) : base(message)
        {
        }

        public JsonException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
