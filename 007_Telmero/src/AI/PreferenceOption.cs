using System;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;
using Telmero.Wrappers;

namespace Telmero.AI
{
    /// <summary>
    /// Вариант выбора в дереве выбора нода решения и его значение предпочтения.
    /// </summary>		
    [Serializable]
    public class PreferenceOption
    {
        /// <summary>
        /// Pairs a choice option with its preference weight for computer-controlled characters;
        /// both can be changed after creation.
        /// </summary>
        public PreferenceOption(PrerequisiteWrapperBase option, int preferenceValue)
        {
            Option = option;
            PreferenceValue = preferenceValue;
        }
		
        public PrerequisiteWrapperBase Option { get; set; }
        public int PreferenceValue { get; set; }
    }
}
