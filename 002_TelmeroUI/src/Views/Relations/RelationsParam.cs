/*
 * Carries an Actor as a command parameter, through one read-write property.
 */
using Telmero.Common.Commands;
using ContentModel;

namespace Telmero.UI.Views.Relations
{
    public class RelationsParam : ICommandParam
    {
        private Actor _actor;

        public Actor Actor
        {
            get { return _actor; }
            set { _actor = value; }
        }
    }
}
