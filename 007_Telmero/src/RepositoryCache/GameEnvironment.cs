using System;
using System.IO;
using System.Reflection;

namespace RepositoryCache
{
	/// <summary>
    /// Расположение директорий игры.
	/// </summary>
	public class GameEnvironment
	{
		/// <summary>
		/// Название директории для данных игры.
		/// </summary>
		public const string ApplicationDataFolderName = "Telmero";

		/// <summary>
		/// Название директории для официального контента.
		/// </summary>
		public const string OfficialContentFolderName = "OfficialContent";

		/// <summary>
		/// Название директории для модов.
		/// </summary>
		public const string ModsFolderName = "Mods";

        public const string MediaFoldeName = "Media";

		/// <summary>
		/// Название файла с официальным контентом.
		/// </summary>
		public const string OfficialContentFileName = "Telmero.odm";

		#region private fields

        private string _applicationDataLocation = "";
		private string _officialContentLocation = "";
		private string _officialContentFileLocation = "";
		private string _modLocation = "";
		private string _userGamesFolder = "";
        private string _mediaDataLocation = "";

		#endregion

		#region constructors

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="GameEnvironment" />.
		/// </summary>
		public GameEnvironment()
		{
			// Shared data goes under the machine-wide common application data folder, while user
			// games go under the per-user roaming folder.
			_applicationDataLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationDataFolderName);
			Common.FileUtils.CreateDirectory(_applicationDataLocation);

			// Content and mods are found next to the running assembly, so moving the executable
			// moves where they are looked for.
			var applicationFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			_officialContentLocation = Path.Combine(applicationFolder, OfficialContentFolderName);
		    _officialContentFileLocation = Path.Combine(_officialContentLocation, OfficialContentFileName);
			_modLocation = Path.Combine(applicationFolder, ModsFolderName);
			// Media lives inside the official content folder, not beside it.
			_mediaDataLocation = Path.Combine(_officialContentLocation, MediaFoldeName);

			_userGamesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationDataFolderName);
			// Both data folders are created at construction, so creating this class writes to
			// disk.
			Common.FileUtils.CreateDirectory(_userGamesFolder);
		}

		#endregion

		#region public properties

		/// <summary>
		/// Расположение директории с данными пользователя
		/// </summary>
		public string UserDataLocation
		{
			get
			{
				return _userGamesFolder;
			}
		}

		/// <summary>
		/// Получить расположение директории с данными игры
		/// </summary>
		public string ApplicationDataLocation
		{
			get
			{
				return _applicationDataLocation;
			}
		}

        /// <summary>
        /// Получить расположение директории для контента
        /// </summary>
        public string OfficialContentLocation
        {
            get
            {
                return _officialContentLocation;
            }
        }

		/// <summary>
		/// Расположение файла с офиц. контентом.
		/// </summary>
		public string OfficialContentFileLocation
		{
			get
			{
				return _officialContentFileLocation;
			}
		}

		/// <summary>
		/// Расположение директории с модами.
		/// </summary>
		public string ModsLocation
		{
			get
			{
				return _modLocation;
			}
		}

        /// <summary>
        /// Расположение директории с медиа данными
        /// </summary>
        public string MediaDataLocation
        {
            get
            {
                return _mediaDataLocation;
            }
        }
		#endregion
	}
}
