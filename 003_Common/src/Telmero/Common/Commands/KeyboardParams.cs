/*
 * Abstract command parameter base that carries a WPF keyboard key.
 */
using System.Windows.Input;

namespace Telmero.Common.Commands
{
    public abstract class KeyboardParams : ICommandParam
    {
        public Key Key { get; set; }
    }
}
