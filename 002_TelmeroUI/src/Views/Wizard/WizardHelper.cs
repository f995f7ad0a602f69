using System;
using System.Windows;
using Telmero.Core.Interfaces;
using Telmero.UI.Controls;
using ContentModel;

namespace Telmero.UI.Views.Wizard
{
    static class WizardHelper
    {
        /// <summary>
        /// {0} is the player name and {1} the college name; the text keeps a space before the
        /// question mark.
        /// </summary>
        public const string WizardImpatientStartQuestionFormat = "{0}, Magician of {1}, are you impatient to start ?";

        /// <summary>
        ///  Получить вопрос состоящий из имени игрока и названия его кафедры нетерпения.
        /// </summary>
        /// Например: Torben, Magician of Vernos, are you impatient to start ?
        public static string GetImpatientStartQuestion(string playerName)
        {
            // This overload always uses "Vernos" as the college, whoever the player is.
            return string.Format(WizardHelper.WizardImpatientStartQuestionFormat,
                        playerName,
                        "Vernos");
        }
        /// <summary>
        ///  Получить вопрос состоящий из имени игрока и названия его кафедры нетерпения.
        /// </summary>
        /// Например: Torben, Magician of Vernos, are you impatient to start ?
        public static string GetImpatientStartQuestion(string playerName, string collegeName)
        {
            return String.Format(WizardHelper.WizardImpatientStartQuestionFormat,
                 playerName,
                 collegeName);
        }
    }
}
