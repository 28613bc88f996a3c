using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ExifLibrary;
using Plugin.Media.Abstractions;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class ImageUtils
    {
        /// <summary>
        /// Saves the image at a path and ensures that the exif properties remain intact, but the orientation is normalized to 1
        /// </summary>
        public static async Task SaveInNormalOrientationKeepingExifPropertiesAsync(this MediaFile original, string saveImagePath)
        {
            // Metadata is read from the untouched stream so tags survive even if the rotated copy
            // drops them.
            using var origStream = original.GetStream();
            var exifOrig = ImageFile.FromStream(origStream);
            var origProps = exifOrig.Properties;
            var orientationProperty = origProps.ToList().Find(p => p.Tag == ExifTag.Orientation);

            // A missing Orientation tag is also treated as needing rotation, so such images go
            // through the rotate path.
            var needsRotation = orientationProperty == null || ((Orientation) orientationProperty.Value != Orientation.Normal);
            if (needsRotation)
            {
                // Tags already present on the rotated image are kept, including its normalized
                // orientation; only tags it lacks are copied from the original, except the
                // original's orientation, which no longer fits the rotated pixels.
                using var rotatedStream = original.GetStreamWithImageRotatedForExternalStorage();
                var rotatedImage = ImageFile.FromStream(rotatedStream);
                var propSet = new System.Collections.Generic.HashSet<ExifTag>(exifOrig.Properties.Count);
                propSet.Add(ExifTag.Orientation);
                foreach (var prop in rotatedImage.Properties)
                    propSet.Add(prop.Tag);
                foreach (var prop in origProps)
                    if (!propSet.Contains(prop.Tag))
                        rotatedImage.Properties.Add(prop);
                rotatedImage.Save(saveImagePath);
            }
            else
            {
                // FileMode.Create truncates any existing file at the path.
                await using var fileStream = File.Open(saveImagePath, FileMode.Create, FileAccess.Write);
                await using var sourceStream = original.GetStream();
                await sourceStream.CopyToAsync(fileStream);
            }
        }
    }
}
