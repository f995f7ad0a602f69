/*
 * Command parameter that carries one persisted entity to whichever view handles it.
 */
using Telmero.Common.Commands;
using ContentModel;

namespace Telmero.UI.Views.Information
{
	public class InformationParam : ICommandParam
	{
		public PersistEntity Entity { get; set; }
	}
}
