/*
 * Carries a Catalog as the Merchant argument of a command, and can be built empty or with the
 * catalog already set.
 */
using Telmero.Common.Commands;
using ContentModel;

namespace Telmero.UI.Views.Shop
{
    public class ShopCommandParam : ICommandParam
    {
        private Catalog _merchant;

        public Catalog Merchant
        {
            get { return _merchant; }
            set { _merchant = value; }
        }

        public ShopCommandParam()
        {

        }

        public ShopCommandParam(Catalog merchant)
        {
            _merchant = merchant;
        }
    }
}
