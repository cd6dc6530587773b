/*
 * Reads a file laid out as raw signature bytes, a 16-bit version, then a GZip-compressed payload,
 * and rebuilds an object of the requested type from it. Load compares the signature and version
 * with the values given to the constructor and throws SerializerException on a mismatch. It then
 * decompresses the rest of the same stream and parses one length-prefixed string as JSON. This is
 * the layout that TrickySerializer writes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Serialization;
using Unity.Serialization.Binary;
using Unity.Serialization.Json;

namespace Spacetris
{
    public class TrickyDeserializer : IDisposable
    {
        readonly byte[] _expectedSignature;
        readonly ushort _expectedVersion;
        readonly BinaryReader _reader;
        readonly FileStream _stream;
        public TrickyDeserializer(string path, byte[] expectedSignature, ushort expectedVersion)
        {
            _expectedSignature = expectedSignature;
            _expectedVersion = expectedVersion;
            
            // FileMode.Open throws when the file is missing; LoadHighscores catches this.
            _stream = new FileStream(path, FileMode.Open);
            _reader = new BinaryReader(_stream);
        }
        public void Dispose()
        {
            _reader.Dispose();
            _stream.Dispose();
        }

        unsafe T DeserializeBinary<T>(BinaryReader reader)
        {
            var serializedObjectLength = reader.ReadInt32();
            using var buffer = new UnsafeAppendBuffer(
                serializedObjectLength, 
                1, 
                Unity.Collections.Allocator.Persistent);
            buffer.ResizeUninitialized(serializedObjectLength);
            var span = new Span<byte>(buffer.Ptr, serializedObjectLength);
            var readBytes = reader.Read(span);
            if (readBytes != serializedObjectLength)
                throw new SerializerException($"Cannot deserialize stream (expected length: {serializedObjectLength}, read: {readBytes})");
            var bufferReader = buffer.AsReader();
            return BinarySerialization.FromBinary<T>(&bufferReader);
        }
        
        T DeserializeJson<T>(BinaryReader streamReader)
        {
            // ReadString reads a 7-bit-encoded byte length and then that many UTF-8 bytes, which
            // matches BinaryWriter.Write(string) on the saving side.
            var deserialized = JsonSerialization.FromJson<T>(
                                                            streamReader.ReadString(),
                                                            new JsonSerializationParameters
                                                            {

                                                                SerializedType = typeof(T) //pass Type info to Json serializer manually
                                                            });
            if (deserialized is null)
            {
                return default(T);
            }
            else
            {
                return deserialized;
            }
        }

        public T Load<T>()
        {
            // ReadBytes returns fewer bytes at the end of the stream, so a too-short file fails
            // this comparison instead of throwing.
            var signatureValid = _reader.ReadBytes(_expectedSignature.Length).SequenceEqual(_expectedSignature);
            if (!signatureValid)
                throw new SerializerException("Invalid signature");
            // The version is read as two little-endian bytes, matching BinaryWriter.Write(ushort).
            var version = _reader.ReadUInt16();
            if (version != _expectedVersion)
                throw new SerializerException($"Invalid version (read: {version}, expected: {_expectedVersion})");
            // leaveOpen is true so that disposing the GZip stream leaves _stream open; Dispose is
            // what closes _stream.
            using (var gzipStream = new GZipStream(_stream, CompressionMode.Decompress, true))
            {
                using (var streamReader = new BinaryReader(gzipStream))
                {
                    return DeserializeJson<T>(streamReader);
                }
            }            
        }
    }

}
