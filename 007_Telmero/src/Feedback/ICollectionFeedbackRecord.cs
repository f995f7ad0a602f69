using Telmero.Resolving.Constraints;
using ContentModel;
using System.Collections.Generic;

namespace Telmero.Feedback
{

    /// <summary>
    /// Представляет интерфейс записей табличных результатов обратной связи<br/>
    /// (где есть элементы с подробной информацией).
    /// </summary>
    public interface ICollectionFeedbackRecord
    {
        /// <summary>
        /// Итоговые строки в табличных результатах.
        /// </summary>
        IList<EffectFeedbackRecordItem> FeedbackItems { get; set; }

        /// <summary>
        /// Получает основного инициатора для создания записи о результатах.
        /// </summary>
        PersistEntity Initiator { get; }

        /// <summary>
        /// Получает информацию о PersistEntity инициировавшим запись результата обратной связи.
        /// </summary>
        /// <param name="wrapType">Тип раскраски</param>
        /// <returns>Контент описания сущности.</returns>
        string GetInitiator(FeedbackWrapTextType wrapType);
    }
}
