/*
 * Wraps one PersonalizedActor in an ICommandParam so it can travel with a command; callers create
 * it empty and set Actor afterwards.
 */
using Telmero.Common.Commands;
using Telmero.Common.View;
using ContentModel;

namespace Telmero.UI.Views.Common
{
    public class AttributesCommandParam : ICommandParam
    {
        /// <summary>
        /// Stays null until Actor is set, since the constructor assigns nothing.
        /// </summary>
        private PersonalizedActor _actor;

        #region Constructors

        public AttributesCommandParam()
        {

        }

        #endregion // Constructors

        #region Properties

        public PersonalizedActor Actor
        {
            get
            {
                return this._actor;
            }
            set
            {
                this._actor = value;
            }
        }
        
        #endregion // Properties
    }
}
