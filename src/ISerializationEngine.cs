/*
 * Declares a storage backend that saves, loads, deletes and checks string-keyed dictionaries by
 * path, and reports its SerializationTypes value.
 */
using System.Collections.Generic;

public interface ISerializationEngine
{
    void Save( string path, Dictionary<string, object> dict );
    Dictionary<string, object> Load( string path );
    void Delete( string path );
    bool FileExists( string path );
    SerializationTypes GetSerializationType();
}
