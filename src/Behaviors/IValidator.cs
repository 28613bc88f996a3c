/*
 * Each validator exposes its validity, whether it is required, and its group.
 */
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Behaviors
{
    public interface IValidator
    {
        bool IsValid { get; }
        bool IsRequired { get; }
        IGroupValidator<Page> GroupBehavior { get; set; }
    }
}
