// Stand-ins for ExifLibNet (namespace ExifLibrary) and Xam.Plugin.Media (Plugin.Media.Abstractions),
// which the registry does not serve. MediaFile is a photo the camera took, a file on disk; the
// EXIF reading, writing and turning upright are handed on to SixLabors.ImageSharp.
using System.Reflection;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using ImageSharpExifTag = SixLabors.ImageSharp.Metadata.Profiles.Exif.ExifTag;
using ImageSharpExifProfile = SixLabors.ImageSharp.Metadata.Profiles.Exif.ExifProfile;

namespace ExifLibrary
{
    /// <summary>EXIF tags by their EXIF ids; only the ones the library names are named here.</summary>
    public enum ExifTag : ushort
    {
        Orientation = 0x0112
    }

    public enum Orientation : ushort
    {
        Normal = 1
    }

    public class ExifProperty
    {
        internal ExifProperty(ImageSharpExifTag imageSharpTag, object value)
        {
            ImageSharpTag = imageSharpTag;
            Tag = (ExifTag)(ushort)imageSharpTag;
            Value = Tag == ExifTag.Orientation ? (Orientation)Convert.ToUInt16(value) : value;
        }

        internal ImageSharpExifTag ImageSharpTag { get; }
        public ExifTag Tag { get; }
        public object Value { get; }
    }

    public class ImageFile
    {
        private readonly byte[] _image;

        private ImageFile(byte[] image, List<ExifProperty> properties)
        {
            _image = image;
            Properties = properties;
        }

        public List<ExifProperty> Properties { get; }

        public static ImageFile FromStream(Stream stream)
        {
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            var image = memory.ToArray();
            var profile = Image.Identify(image)?.Metadata.ExifProfile;
            var properties = profile?.Values.Select(v => new ExifProperty(v.Tag, v.GetValue())).ToList() ?? new List<ExifProperty>();
            return new ImageFile(image, properties);
        }

        public void Save(string filename)
        {
            using var image = Image.Load(_image);
            var profile = new ImageSharpExifProfile();
            foreach (var property in Properties)
                SetValue(profile, property);
            image.Metadata.ExifProfile = profile;
            image.SaveAsJpeg(filename);
        }

        /// <summary>ImageSharp sets values through its typed tags, so the typed tag with this id is looked up.</summary>
        private static void SetValue(ImageSharpExifProfile profile, ExifProperty property)
        {
            var typedTag = typeof(ImageSharpExifTag).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => p.GetValue(null) as ImageSharpExifTag)
                .FirstOrDefault(t => t == property.ImageSharpTag);
            if (typedTag == null)
                return;
            var valueType = typedTag.GetType().GetGenericArguments()[0];
            var value = property.Value is Enum ? Convert.ChangeType(property.Value, valueType) : property.Value;
            typeof(ImageSharpExifProfile).GetMethod(nameof(ImageSharpExifProfile.SetValue))
                .MakeGenericMethod(valueType).Invoke(profile, new[] { typedTag, value });
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        /// <summary>The same photo turned upright per its EXIF orientation, as a JPEG whose orientation is normal.</summary>
        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            using var image = Image.Load(Path);
            image.Mutate(x => x.AutoOrient());
            var stream = new MemoryStream();
            image.SaveAsJpeg(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
