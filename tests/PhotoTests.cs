/*
 * Tests saving a media file upright while keeping its EXIF tags, using ImageSharp to build the
 * input JPEGs and read back the results. Photo draws a 40 by 20 image, red on the left half and
 * blue on the right. It writes the Make and DateTimeOriginal tags and, when asked, an Orientation
 * tag. AssertTagsKept checks that those two tags survive in the saved output. All files live in a
 * temporary folder that is deleted with its contents when xUnit disposes the test class.
 */
using CALDATO.Xamarin.Common.Utils;
using Plugin.Media.Abstractions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace CALDATO.Xamarin.Common.Tests;

public class PhotoTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test gets its own folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>A 40 by 20 photo, red on the left and blue on the right, with Make and DateTimeOriginal tags.</summary>
    private string Photo(ushort? orientation)
    {
        using var image = new Image<Rgb24>(40, 20);
        image.ProcessPixelRows(rows =>
        {
            for (var y = 0; y < rows.Height; y++)
            for (var x = 0; x < rows.Width; x++)
                rows.GetRowSpan(y)[x] = x < 20 ? new Rgb24(255, 0, 0) : new Rgb24(0, 0, 255);
        });
        image.Metadata.ExifProfile = new ExifProfile();
        image.Metadata.ExifProfile.SetValue(ExifTag.Make, "Acme");
        image.Metadata.ExifProfile.SetValue(ExifTag.DateTimeOriginal, "2020:01:01 10:00:00");
        if (orientation.HasValue)
            image.Metadata.ExifProfile.SetValue(ExifTag.Orientation, orientation.Value);
        // The orientation is part of the file name, so two photos in one test do not overwrite
        // each other; a null orientation gives photo.jpg.
        var path = Path.Combine(_folder, $"photo{orientation}.jpg");
        image.SaveAsJpeg(path);
        return path;
    }

    private static void AssertTagsKept(Image<Rgb24> saved)
    {
        Assert.Equal("Acme", saved.Metadata.ExifProfile.GetValue(ExifTag.Make).Value);
        Assert.Equal("2020:01:01 10:00:00", saved.Metadata.ExifProfile.GetValue(ExifTag.DateTimeOriginal).Value);
    }

    [Fact]
    public async Task TurnedPhotoIsSavedUprightKeepingItsTags()
    {
        var saved = Path.Combine(_folder, "saved.jpg");
        // EXIF orientation 6 means the stored image must be turned a quarter clockwise to be
        // upright. The 40 by 20 photo therefore becomes 20 by 40, with the red half on top at
        // pixel (10, 5) and blue below at (10, 35), and Orientation rewritten to 1. The loose
        // colour thresholds allow for JPEG loss.
        await new MediaFile(Photo(6)).SaveInNormalOrientationKeepingExifPropertiesAsync(saved);
        using var image = Image.Load<Rgb24>(saved);
        Assert.Equal((20, 40), (image.Width, image.Height));
        Assert.True(image[10, 5].R > 200 && image[10, 5].B < 60);
        Assert.True(image[10, 35].B > 200 && image[10, 35].R < 60);
        Assert.Equal((ushort)1, image.Metadata.ExifProfile.GetValue(ExifTag.Orientation).Value);
        AssertTagsKept(image);
    }

    [Fact]
    public async Task NormalPhotoIsCopiedAndOneWithoutOrientationIsRotatedAsWritten()
    {
        var normal = Photo(1);
        var copy = Path.Combine(_folder, "copy.jpg");
        await new MediaFile(normal).SaveInNormalOrientationKeepingExifPropertiesAsync(copy);
        // A photo already at orientation 1 is copied byte for byte.
        Assert.Equal(File.ReadAllBytes(normal), File.ReadAllBytes(copy));

        var untagged = Photo(null);
        var saved = Path.Combine(_folder, "untagged.jpg");
        await new MediaFile(untagged).SaveInNormalOrientationKeepingExifPropertiesAsync(saved);
        // A photo with no Orientation tag is re-encoded rather than copied, yet it keeps its 40 by
        // 20 shape and its tags.
        Assert.NotEqual(File.ReadAllBytes(untagged), File.ReadAllBytes(saved));
        using var image = Image.Load<Rgb24>(saved);
        Assert.Equal((40, 20), (image.Width, image.Height));
        AssertTagsKept(image);
    }
}
