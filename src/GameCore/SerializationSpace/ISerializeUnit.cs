/*
 * Unit that turns itself into an object and restores itself from one.
 */
namespace GameCore.SerializationSpace
{
    internal interface ISerializeUnit
    {
        object Serialize();

        void Deserialize(object data);
    }
}
