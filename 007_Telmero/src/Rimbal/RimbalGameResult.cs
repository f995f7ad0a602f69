using System;
using ContentModel;

namespace Telmero.Rimbal
{
	/// <summary>
	/// Результат игры в Римбаль
	/// </summary>
	[Serializable]
	public class RimbalGameResult
	{
        #region private fields

		/// <summary>
		/// The winning team and the outcome are kept together; the parameterless constructor leaves
		/// both at their defaults until they are set.
		/// </summary>
		private RimbalTeam _winner;
        private RimbalResult _result;

        #endregion

        #region constructor

        /// <summary>
		/// Инициализирует новый экземпляр класса <see cref="RimbalGameResult"/>.
		/// </summary>
		public RimbalGameResult()
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RimbalGameResult"/>.
        /// </summary>
        /// <param name="winner">Победитель.</param>
        /// <param name="result">Результат.</param>
        public RimbalGameResult(RimbalTeam winner, RimbalResult result)
        {
			_winner = winner;
            _result = result;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Победитель.
        /// </summary>
        public RimbalTeam Winner
		{
			get
			{
				return _winner;
			}
			set
			{
				_winner = value;
			}
		}

        /// <summary>
        /// Результат
        /// </summary>
        public RimbalResult Result
        {
            get { return _result; }
            set { _result = value; }
        }

        #endregion
	}
}
