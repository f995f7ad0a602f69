/*
 * Command parameter carrying nullable Back and Next flags and a caption, all null when
 * constructed.
 */
using Telmero.Common.Commands;

namespace Telmero.UI.Views.Wizard
{
    public class WizardParams : ICommandParam
    {
        public WizardParams()
        {
            this.Caption = null;
        }

        public bool? CanBack { get; set; }
        public bool? CanNext { get; set; }
        public string Caption { get; set; }
    }
}
