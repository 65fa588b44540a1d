using System;
using System.IO;

namespace ZALRAZO.Unity
{
    //Interface for all serializers.
    public interface ISerializer
    {
        //Defines the given fields/properties on the given type to be ignored while serialization.
        //Stops serialization for any property.
        public void Ignore(Type type, params string[] propertyName);

        //Checks whether the given field/property on the given type is set to be ignored while serialization.
        //Returns true if the property is set as ignored and false otherwise.
        public bool IsIgnored(Type type, string propertyName);

        //Serializes the given object to a string with the specified format.
        //Returns the object as a string.
        public string SerializeAsString(object value);
        
        //Deserializes the given object from a string with the specified format.
        //Returns the data as given type.
        public object DeserializeFromString(string content, Type objectType);

        //Deserializes the given object from a string with the specified format.
        //Returns the data as given type.
        public T DeserializeFromString<T>(string content);

        //Serializes the given object to a stream with the specified format.
        //If no stream is given as argument a new one is created and returned.
        //Returns the object as a stream.
        public Stream SerializeAsStream(object value, Stream stream = null);

        //Deserializes from a string with the specified format from the given stream.
        //Returns the data in the given type.
        public object DeserializeFromStream(Stream stream, Type objectType);

        //Deserializes from a string with the specified format from the given stream.
        //Returns the data in the given type.
        public T DeserializeFromStream<T>(Stream stream);
    }
}
