/*
 * Writes an object to a file as raw signature bytes, a 16-bit version, then a GZip-compressed
 * payload holding the object as minified JSON in one length-prefixed string. This is the layout
 * TrickyDeserializer reads back. Each instance owns its file stream and writer until it is
 * disposed, and each Save call rewrites the file from the start.
 */
using System;
using System.IO;
using System.IO.Compression;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Serialization.Binary;
using Unity.Serialization.Json;

namespace Spacetris
{
    public class TrickySerializer : IDisposable
    {
        readonly byte[] _signature;
        readonly Stream _stream;
        readonly ushort _version;
        readonly BinaryWriter _writer;
        
        public TrickySerializer(string path, byte[] signature, ushort version)
        {
            _signature = signature;
            _version = version;
            // OpenOrCreate creates the file on the first save; an existing file's contents stay in
            // place until Save truncates them.
            _stream = new FileStream(path, FileMode.OpenOrCreate);
            _writer = new BinaryWriter(_stream);
        }
        
        public void Dispose()
        {
            _writer.Dispose();
            _stream.Dispose();
        }

        public void Save<T>(T obj)
        {
            // Truncating resets the position to 0 and stops a shorter save from leaving trailing
            // bytes from an earlier, longer file.
            _stream.SetLength(0);
            // A byte array is written raw, with no length prefix, which is why the reader reads
            // exactly the signature's length.
            _writer.Write(_signature);
            _writer.Write(_version);

            // leaveOpen is true so the outer stream survives this block. Disposing the GZip stream
            // here flushes the end of the compressed data before Save returns.
            using (var gzipStream = new GZipStream(_stream, CompressionLevel.Optimal, true))
            {
                using (var streamWriter = new BinaryWriter(gzipStream))
                {
                    SerializeJson(obj, streamWriter);
                }
            }
        }
        
        unsafe static void SerializeBinary(object obj, BinaryWriter writer)
        {
            var buffer = new UnsafeAppendBuffer(
                initialCapacity: 0,
                alignment: 1, 
                Unity.Collections.Allocator.Persistent);
            try
            {
                BinarySerialization.ToBinary(&buffer, obj);
                var serializedObj = new Span<byte>(buffer.Ptr, buffer.Length);
                writer.Write(buffer.Length);
                writer.Write(serializedObj);
            }
            finally
            {
                buffer.Dispose();
            }
        }
        
        void SerializeJson(object obj, BinaryWriter writer)
        {
            var serialized = JsonSerialization.ToJson(
                                                    obj, 
                                                    new JsonSerializationParameters
                                                    {
                                                        Minified = true,
                                                        Simplified = false,
                                                        SerializedType = obj.GetType() //pass Type info to Json serializer manually
                                                    });
            // Write(string) adds a 7-bit-encoded UTF-8 byte length before the text, and ReadString
            // expects that prefix.
            writer.Write(serialized);
        }
    }
}
