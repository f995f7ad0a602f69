using System.Windows.Documents;
using Telmero.Common.Commands;

namespace Telmero.UI.Views.EntityInformation
{
    /// <summary>
    /// Command parameter describing a game entity with a header, plain text and a flow document.
    /// </summary>
    public class EntityInfoParam : ICommandParam
    {
        /// <summary>
        /// Заголовок
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Информация об игровой сущности
        /// </summary>
        public string Info { get; set; }

        /// <summary>
        /// Документ с информацией об игровой сущности
        /// </summary>
        public FlowDocument Document { get; set; }
    }
}
