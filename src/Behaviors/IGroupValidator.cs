/*
 * Contract for a page-scoped group that holds validator behaviors and is updated by each validator
 * that changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CALDATO.Xamarin.Common.Behaviors
{
    public interface IGroupValidator<T> : INotifyPropertyChanged, IDynamicResourceHandler where T : Page
    {
        IList<IValidator> ValidationBehaviors { get; }
        bool Update(IValidator callingValidator);
    }
}
