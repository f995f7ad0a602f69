/*
 * Forwards initialization to every child of _attributesPanel and passes only InvalidateData
 * commands on to them. It keeps no view state of its own: ViewState always reads null,
 * VerticalOffset always reads 0, and both setters ignore the value.
 */
using System.Windows;
using System.Windows.Controls;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.Common.Commands;
using Telmero.UI.Views.Calendar;
using ContentModel;
using Telmero.Wrappers;

namespace Telmero.UI.Views.Common
{
	public partial class Attributes : IContextView
	{
		public Attributes()
		{
			InitializeComponent();
		}

		public ViewIdentity ViewIdentity
		{
			get { return ViewIdentity.Attributes; }
		}

		public IViewState ViewState
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public double VerticalOffset
		{
			get { return 0; }
			set { }
		}

		public void Initialize(ICommandParam param)
		{
			// Each child of the panel must implement IView, because the foreach casts every child
			// and throws InvalidCastException on any other element.
			foreach (IView view in _attributesPanel.Children)
				view.Initialize(param);
		}

		public void Process(IView source, ICommand command)
		{
			switch (command.CommandKey)
			{
				// Commands with any other key are ignored and reach no child.
				case CommandEnum.InvalidateData:
					foreach (IView view in _attributesPanel.Children)
						view.Process(source, command); break;

			}
		}
	}
}
