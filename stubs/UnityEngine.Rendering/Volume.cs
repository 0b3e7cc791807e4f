// Stand-in for the render pipeline's volumes (UnityEngine.Rendering): a volume's profile holds effect
// overrides whose parameters the renderer would read; here they only keep their values.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public T value;
        public void Override(T x) => value = x;
    }

    public abstract class VolumeComponent
    {
        public bool active = true;
    }

    public sealed class VolumeProfile : Object
    {
        public readonly List<VolumeComponent> components = new();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : Behaviour
    {
        public bool isGlobal = true;
        public VolumeProfile profile;
    }
}
