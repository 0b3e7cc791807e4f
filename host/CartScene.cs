// The cart's part of the Bakery scene: the push cart (no art: a box, and the "Vizual" child the
// holder's screen moves).
using Brasatro.Game.Items;
using Brasatro.Game.Stations;
using Unity.Netcode;
using UnityEngine;
using static Brasatro.Host.NetScenes;

namespace Brasatro.Host
{
    public static class CartScene
    {
        public static readonly Vector3 CartPosition = new Vector3(2f, 0f, 7f);

        /// <summary>Adds the cart, spawned at <see cref="CartPosition"/>.</summary>
        public static void Build()
        {
            var cart = Prefab("Carucior", typeof(NetworkObject), typeof(Rigidbody));
            var box = cart.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 0.45f, 0f);
            box.size = new Vector3(0.6f, 0.9f, 0.62f);
            Set(cart.AddComponent<ProductSlots>(), "kind", ContainerKind.Cart);
            cart.AddComponent<Cart>();
            var view = Child(cart.transform, "Vizual", Vector3.zero).gameObject;
            view.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Carucior" };
            view.AddComponent<MeshRenderer>();
            Spawn(cart, CartPosition);
        }
    }
}
