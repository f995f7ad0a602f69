/*
 * A node in a doubly linked history of right-panel views. Each node records the view, its
 * identity, the command and the scroll offset needed to return to it.
 */
using Telmero.Common.Commands;
using Telmero.Common.View;

namespace Telmero.UI.Views.RightPanel
{
	public class RightHistoryItem
	{
		public RightHistoryItem Previous { get; set; }

		public RightHistoryItem Next { get; set; }

		public bool IsPreviousExists
		{
			get
			{
				return Previous != null;
			}
		}

		public bool IsNextExists
		{
			get
			{
				return Next != null;
			}
		}

		public double VerticalOffset { get; set; }

		public ViewIdentity ViewIdentity { get; set; }

		public ICommand Command { get; set; }

		public IView View { get; set; }

		/// <summary>
		/// Recursively clears this node and every node after it. The node before it still keeps its
		/// Next reference to this one.
		/// </summary>
		public void Dispose()
		{
			if (Next != null)
			{
				Next.Dispose();
			}

			Next = null;
			Previous = null;
			View = null;
			Command = null;
		}
	}
}
