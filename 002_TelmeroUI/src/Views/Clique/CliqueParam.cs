/*
 * Carries one ContentModel.Clique as an ICommandParam through a plain read-write property.
 */
using System.Xml.Serialization;

using Telmero.Common.Commands;
using ContentModel;


namespace Telmero.UI.Views.Clique
{
   public class CliqueParam : ICommandParam
   {
      private ContentModel.Clique _clique;
      public ContentModel.Clique Clique {
         get {
            return _clique;
         }
         set {
            // Any value is stored unchecked, including null.
            _clique = value;
         }
      }
   }
}
