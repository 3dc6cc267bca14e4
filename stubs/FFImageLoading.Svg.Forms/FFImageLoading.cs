// Stands in for FFImageLoading (Xamarin.FFImageLoading.Forms and .Svg.Forms): the image views with their bindable
// Source, the image service's preload call and the platform init. It decodes and draws nothing; the screen renderer
// shows the image's source name.
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
    }
}

namespace FFImageLoading.Work
{
    public interface IDataResolver
    {
    }

    public class TaskParameter
    {
        internal TaskParameter(string resourceName)
        {
            ResourceName = resourceName;
        }

        internal string ResourceName { get; }

        internal IDataResolver DataResolver { get; private set; }

        public TaskParameter WithCustomDataResolver(IDataResolver customDataResolver = null)
        {
            DataResolver = customDataResolver;
            return this;
        }

        /// <summary>Would decode the image into the memory cache; no image is decoded here.</summary>
        public void Preload()
        {
        }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public TaskParameter LoadCompiledResource(string resourceName)
        {
            return new TaskParameter(resourceName);
        }
    }
}

namespace FFImageLoading.Svg.Platform
{
    public class SvgDataResolver : IDataResolver
    {
        public SvgDataResolver(int vectorWidth = 0, int vectorHeight = 0, bool useDipUnits = true)
        {
            VectorWidth = vectorWidth;
            VectorHeight = vectorHeight;
            UseDipUnits = useDipUnits;
        }

        internal int VectorWidth { get; }
        internal int VectorHeight { get; }
        internal bool UseDipUnits { get; }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        /// <summary>Registers the image renderer; the screen renderer draws these views itself.</summary>
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
