/*
 * Requires each model type to expose a readable and writable integer Id.
 */
using Wintellect.Sterling;

namespace StrerlingSerializerStore
{
    public interface IBaseModel
    {
        int Id { get; set; }
    }
}
