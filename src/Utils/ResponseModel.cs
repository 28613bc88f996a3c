/*
 * Single-property wrappers for a reference-type Model or a value-type Value.
 */
namespace CALDATO.Xamarin.Common.Utils
{
    public class ResponseModel<T> where T : class
    {
       public T Model { get; set; }
    }

    public class ResponseStruct<T> where T : struct
    {
       public T Value { get; set; }
    }
}
