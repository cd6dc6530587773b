/*
 * Reads and writes a single object as JSON text in a file, using Unity's JsonUtility. Each
 * instance owns its file stream and its text reader or writer until it is disposed, so it belongs
 * in a using block. Dispose closes the reader or writer before the stream underneath it.
 */
using System;
using System.IO;
using UnityEngine;

namespace Spacetris
{
    public class SimpleDeserializer : IDisposable
    {
        readonly Stream _stream;
        readonly StreamReader _streamReader;
        public SimpleDeserializer(string path)
        {
            // FileMode.Open throws if the file does not exist.
            _stream = new FileStream(path, FileMode.Open);
            _streamReader = new StreamReader(_stream);
        }
        public void Dispose()
        {
            _streamReader.Dispose();
            _stream.Dispose();
        }
        public T Load<T>() 
        {
            var deserialized = JsonUtility.FromJson<T>(_streamReader.ReadToEnd());
            if (deserialized is null)
            {
                return default(T);
            }
            else
            {
                return deserialized;
            }
        }
    }
    
    public class SimpleSerializer : IDisposable
    {
        readonly Stream _stream;
        readonly StreamWriter _streamWriter;
        public SimpleSerializer(string path)
        {
            _stream = new FileStream(path, FileMode.OpenOrCreate);
            // OpenOrCreate keeps the old contents, so truncating the file stops leftover bytes
            // from a longer earlier file from trailing the new JSON.
            _stream.SetLength(0);
            _streamWriter = new StreamWriter(_stream);
        }
        public void Dispose()
        {
            _streamWriter.Dispose();
            _stream.Dispose();
        }
        public void Save(System.Object instance) 
        {
            // Passing true produces indented, human-readable JSON.
            var serialized = JsonUtility.ToJson(instance, true);
            _streamWriter.Write(serialized);
        }
    }
}
