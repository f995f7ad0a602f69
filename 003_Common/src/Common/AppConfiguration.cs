/*
 * Keeps the user's settings in memory and mirrors them to an XML file in the application folder.
 * The constructor reads the file once through Initialize, and LoadConfigFile writes a template
 * first if no file exists. After that, each settings setter rewrites the file, and so does the
 * nested StoryLineConfiguration through the public Update. Each rewrite reloads the file, sets the
 * three flag elements and replaces the story element. The fields hold the current values, and the
 * file is rebuilt from them but never read again after construction.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Common
{
    public class AppConfiguration
    {
        /// <summary>
        /// Relative name only; the constructor joins it once with SystemVariables.AppPath.
        /// </summary>
        private const string _fileName = "config.xml";

        private string _configFile;

        private StoryLineConfiguration _fontFormat;

        /// <summary>
        /// The flags start as true, so a file that lacks an element leaves that flag at true.
        /// </summary>
        private bool _musicEnable = true;
        private bool _confirmOverwrite = true;
        private bool _confirmOverwriteCurrent = true;

        /// <summary>
        /// Internal, so instances come only from inside this assembly; reading happens here, so a
        /// malformed file makes construction throw through XDocument.Load.
        /// </summary>
        internal AppConfiguration()
        {
            _configFile = Path.Combine(SystemVariables.AppPath, _fileName);

            Initialize(_configFile);
        }

        public bool MusicEnable
        {
            get
            {
                return _musicEnable;
            }
            set
            {
                _musicEnable = value;

                // Each assignment rewrites the whole file, even when the value is unchanged.
                Update(_configFile);
            }
        }

        public bool ConfirmOverwrite
        {
            get
            {
                return _confirmOverwrite;
            }
            set
            {
                _confirmOverwrite = value;

                Update(_configFile);
            }
        }

        public bool ConfirmOverwriteCurrent
        {
            get
            {
                return _confirmOverwriteCurrent;
            }
            set
            {
                _confirmOverwriteCurrent = value;

                Update(_configFile);
            }
        }

        /// <summary>
        /// Read-only reference; setting its FontSize calls Update, which writes the file.
        /// </summary>
        public StoryLineConfiguration FontFormat
        {
            get
            {
                return _fontFormat;
            }
        }

        private XDocument LoadConfigFile(string configFile)
        {
            // A missing file is replaced by the template before loading, so Load has a file to
            // read.
            if(!File.Exists(_configFile))
            {
                CreateTemplateFile(_configFile);
            }

            return XDocument.Load(configFile);
        }

        private void CreateTemplateFile(string configFile)
        {
            // The template values match the field defaults, true for each flag and font size 12,
            // so a first run reads back the same settings.
            XDocument xml = XDocument.Parse(
@"
<telmero>
    <settings>
        <bgMusic>true</bgMusic>
        <confirmOverwrite>true</confirmOverwrite>
        <confirmOverwriteCurrent>true</confirmOverwriteCurrent>
        <story>
            <font-size>12</font-size>
        </story>
    </settings>
</telmero>");

            xml.Save(configFile);
        }

        private void Initialize(string configFile)
        {
            XDocument xml = LoadConfigFile(configFile);

            // A file without bgMusic keeps the default of true, like the other settings.
            XElement bgMusic = xml.Descendants("bgMusic").FirstOrDefault();
            string value = bgMusic != null ? bgMusic.Value.ToLower(CultureInfo.InvariantCulture) : "true";
            // Checking before bool.Parse keeps it from throwing: after ToLower, 'TRUE' passes as
            // 'true', while 'yes' or an empty element falls back to 'true'.
            if(value != "true" && value != "false")
            {
                value = "true";
            }
            _musicEnable = bool.Parse(value);

            // A missing element leaves the field at its default of true.
            XElement confirmOverwriteElement = xml.Descendants("confirmOverwrite").FirstOrDefault();
            if(confirmOverwriteElement != null)
            {
                value = confirmOverwriteElement.Value.ToLower(CultureInfo.InvariantCulture);
                if(value != "true" && value != "false")
                {
                    value = "true";
                }
                _confirmOverwrite = bool.Parse(value);
            }

            XElement confirmOverwriteCurrentElement = xml.Descendants("confirmOverwriteCurrent").FirstOrDefault();
            if(confirmOverwriteCurrentElement != null)
            {
                value = confirmOverwriteCurrentElement.Value.ToLower(CultureInfo.InvariantCulture);
                if(value != "true" && value != "false")
                {
                    value = "true";
                }
                _confirmOverwriteCurrent = bool.Parse(value);
            }

            // Without a story element, a default one with font size 12 is built and then parsed,
            // so _fontFormat is set either way.
            XElement storyLineXElement = xml.Descendants("story").FirstOrDefault();
            if(storyLineXElement == null)
            {
                storyLineXElement = new StoryLineConfiguration(this).GetXElement();
            }

            // Initialize returns the same instance, so the object is built and filled in one
            // expression.
            _fontFormat = new StoryLineConfiguration(this).Initialize(storyLineXElement);
        }

        /// <summary>
        /// Reloads the file instead of keeping the XDocument, so elements not handled here survive
        /// the rewrite, and a file deleted since startup is recreated from the template.
        /// </summary>
        private void Update(string configFile)
        {
            XDocument xml = LoadConfigFile(configFile);

            XElement element = xml.Descendants("bgMusic").FirstOrDefault();
            if(element == null)
            {
                element = new XElement("bgMusic");
                // Missing elements are appended under the first settings element; First throws if
                // the file has none.
                xml.Descendants("settings").First().Add(element);
            }
            // bool.ToString gives 'True', so it is lowered to the form that Initialize reads back.
            element.Value = _musicEnable.ToString(CultureInfo.InvariantCulture).ToLower();

            XElement confirmOverwriteElement = xml.Descendants("confirmOverwrite").FirstOrDefault();
            if(confirmOverwriteElement == null)
            {
                confirmOverwriteElement = new XElement("confirmOverwrite");
                xml.Descendants("settings").First().Add(confirmOverwriteElement);
            }
            confirmOverwriteElement.Value = _confirmOverwrite.ToString(CultureInfo.InvariantCulture).ToLower();

            XElement confirmOverwriteCurrentElement = xml.Descendants("confirmOverwriteCurrent").FirstOrDefault();
            if(confirmOverwriteCurrentElement == null)
            {
                confirmOverwriteCurrentElement = new XElement("confirmOverwriteCurrent");
                xml.Descendants("settings").First().Add(confirmOverwriteCurrentElement);
            }
            confirmOverwriteCurrentElement.Value = _confirmOverwriteCurrent.ToString(CultureInfo.InvariantCulture).ToLower();

            XElement storyLineXElement = xml.Descendants("story").FirstOrDefault();
            if(storyLineXElement != null)
            {
                // The first story element is removed and a fresh one appended, so its content
                // comes from _fontFormat.
                storyLineXElement.Remove();
            }

            xml.Descendants("settings").First().Add(_fontFormat.GetXElement());

            xml.Save(configFile);
        }

        /// <summary>
        /// Lets StoryLineConfiguration save the file after its own value changes.
        /// </summary>
        public void Update()
        {
            Update(_configFile);
        }
    }
}
