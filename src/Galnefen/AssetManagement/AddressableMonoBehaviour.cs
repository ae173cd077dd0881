/*
 * Keeps a serialized address string on a component and exposes it read-write through IAddressable.
 */
using UnityEngine;

namespace Galnefen.AssetManagement
{
    public class AddressableMonoBehaviour : MonoBehaviour, IAddressable
    {
        [DisableInInspector]
        [SerializeField] string _address;
        public string address { get => _address; set => _address = value; }
    }
}
