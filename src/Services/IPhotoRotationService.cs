/*
 * For a camera image file, returns its rotation correction or a stream of the image turned to
 * proper orientation.
 */
using System.IO;

namespace CALDATO.Xamarin.Common.Services
{
    public interface IPhotoRotationService
    {
        Stream RotateCameraImageToProperOrientation(string filePath);
        double GetCameraImageRotationCorrection(string filePath);
    }
}
