/*
 * Exception thrown by TrickyDeserializer when a file's signature or version check fails.
 */
using System;

namespace Spacetris
{
    public class SerializerException : Exception
    {
        public SerializerException(string message) : base(message)
        {
            
        }
        
    }
}
