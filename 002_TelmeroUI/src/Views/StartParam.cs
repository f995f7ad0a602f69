/*
 * Command parameter holding a single flag, IsNewGame.
 */
using Telmero.Common.Commands;

namespace Telmero.UI.Views
{
	public class StartParam : ICommandParam
	{
        public bool IsNewGame { get; set; }
	}
}
