/*
 * Command parameter that carries one UI element to embed; the storyline view sends it with either
 * null or its sacrifice panel.
 */
using Telmero.Common.Commands;
using System.Windows;

namespace Telmero.UI.Views.Common
{
    public class EmbedParam : ICommandParam
    {
        public EmbedParam(UIElement embedElement)
        {
            this.EmbedElement = embedElement;
        }

        public UIElement EmbedElement
        {
            get;
            set;
        }
    }
}
