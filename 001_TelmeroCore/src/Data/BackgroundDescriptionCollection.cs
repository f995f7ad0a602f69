/*
 * Observable list of background descriptions, so bound views see adds, removes and clears.
 */
using System.Collections.ObjectModel;

namespace Telmero.Core.Data
{
    public class BackgroundDescriptionCollection : ObservableCollection<BackgroundDescription>
    {
    }
}
