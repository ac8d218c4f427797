/*
 * Declares an empty Serializer class inside the serialization namespace.
 */
namespace GameCore.SerializationSpace {
    public class Serializer {}
}
