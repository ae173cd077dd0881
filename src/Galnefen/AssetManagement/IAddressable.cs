/*
 * An asset that knows the address it is loaded by.
 */
namespace Galnefen.AssetManagement
{
    public interface IAddressable
    {
        string address { get; set; }
    }
}
