/*
 * Exception type with no members of its own, marked serializable so it can be carried as data.
 */
using System;
using System.Runtime.Serialization;

namespace c
{
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        /// <summary>
        /// Used when deserializing: hands the stored data to the base Exception.
        /// </summary>
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }
}
