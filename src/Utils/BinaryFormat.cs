/*
 * Picks hexadecimal or Base64 as the text form of binary data.
 */
namespace CALDATO.Xamarin.Common.Utils
{
    public enum BinaryFormat
    {
        Hex,
        Base64
    }
}
