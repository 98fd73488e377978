using System.Linq;
using System.Windows.Controls;
using Sage.PL.Common.Controls;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;

namespace Sage.PL.Subjects.ViewLayer.Contractors.Views
{
    /// <summary>The contractors card index: the rows of its source in the card index grid.</summary>
    public class ContractorsCardIndexView : UserControl
    {
        public ContractorsCardIndexView(ICardIndexQueryableSource<ContractorsCardIndexDTO> source)
        {
            Content = new CardIndexControl { ItemsSource = source.GetQueryable().ToList() };
        }
    }
}
