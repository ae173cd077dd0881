/*
 * Abstract ScriptableObject base that keeps a serialized address string and exposes it read-write
 * through IAddressable.
 */
using UnityEngine;

namespace Galnefen.AssetManagement
{
    public abstract class AddressableScriptableObject : ScriptableObject, IAddressable
    {
        [DisableInInspector]
        [SerializeField] private string _address;
        public string address { get => _address; set => _address = value; }
    }
}
