using System.Windows.Input;
using Telmero.Common.Commands;

namespace Telmero.UI.Views.Storyline
{
    /// <summary>
    /// Parameter of FontFormatterResizing: the key that asks for a larger or smaller font.
    /// </summary>
    public class FontFormaterParam : ICommandParam
    {
        public Key InputKey { get; set; }
    }
}
