/*
 * Declares a serializable exception for a missing asset that adds no fields; each constructor
 * passes its arguments straight to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Dravetor.AssetManagement
{
    [Serializable]
    public class AssetMissingException : Exception
    {
        public AssetMissingException()
        {
        }

        public AssetMissingException(string message) : base(message)
        {
        }

        public AssetMissingException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data when it is deserialized.
        /// </summary>
        protected AssetMissingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
