/*
 * Implemented by types that carry a settable Newtonsoft.Json JObject.
 */
using Newtonsoft.Json.Linq;

namespace CALDATO.Xamarin.Common.Utils
{
    public interface IJObj
    {
        JObject JObj { get; set; }
    }
}
