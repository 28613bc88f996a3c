using System.Text.RegularExpressions;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// A member name in GraphQL's enum constant case: "PendingReview" gives "PENDING_REVIEW".
        /// </summary>
        public static string ToConstantCase(string name)
            => Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", "_").ToUpperInvariant();
    }
}
