using System.Resources;

namespace SymeFen.Core.Resources
{
    /// <summary>
    /// The app's texts (StringResources.resx) in the core assembly
    /// </summary>
    public class StringResources
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager => _resourceManager ?? (_resourceManager = new ResourceManager(typeof(StringResources)));
    }
}
