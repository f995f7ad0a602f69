/*
 * Text box for entering a clique name. The value is read trimmed, closing is allowed only once the
 * box holds non-blank text, and each edit raises Input so a host can check again.
 */
using System;
using System.Windows.Controls;
using Telmero.UI.Controls;

namespace Telmero.UI.Views.Display
{
  public partial class CliqueNameConfirmation : UserControl, IDisplayContent
  {
    public string CliqueName
    {
      get { return this._name.Text.Trim(); }
      set { this._name.Text = value; }
    }

    public event EventHandler Input;

    public bool AllowClose
    {
      get { return this._name.Text.Trim().Length > 0; }
    }

    public CliqueNameConfirmation()
    {
      InitializeComponent();
    }

    private void Name_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (Input != null)
      {
        this.Input(sender, EventArgs.Empty);
      }
    }
  }
}
