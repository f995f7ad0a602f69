using Telmero.Common.Commands;

namespace Telmero.UI.Views.Familar
{
   /// <summary>
   /// Carries the familiar the Familar view shows (ShowFamilar); it may be null.
   /// </summary>
   public class FamilarParam : ICommandParam
   {
      private ContentModel.Familiar _familiar;
      public ContentModel.Familiar Familiar {
         get {
            return _familiar;
         }
         set {
            _familiar = value;
         }
      }
   }
}
