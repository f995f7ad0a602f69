/*
 * Holds the story font size, read from and written as a story XML element. Initialize fills it
 * from XML and returns itself, and GetXElement serializes it. Setting FontSize calls back into the
 * owning AppConfiguration to rewrite the file.
 */
using System.Linq;
using System.Xml.Linq;

namespace Common
{
    public class StoryLineConfiguration
    {
        private AppConfiguration _appConfiguration;

        /// <summary>
        /// Kept when the XML has no font-size element or one that does not parse.
        /// </summary>
        private int _fontSize = 12;

        public StoryLineConfiguration(AppConfiguration appConfiguration)
        {
            _appConfiguration = appConfiguration;
        }

        public int FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                _fontSize = value;
                // Update serializes the owner's FontFormat, which is this instance when it is
                // reached through that property.
                _appConfiguration.Update();
            }
        }

        public XElement GetXElement()
        {
            return new XElement("story",
                new XElement("font-size",
                    new XText(_fontSize.ToString())));
        }

        public StoryLineConfiguration Initialize(XElement xElement)
        {
            XElement fontSize = xElement.Descendants("font-size").FirstOrDefault();
            if(fontSize != null)
            {
                string value = fontSize.Value;

                int intValue;
                // TryParse uses the current culture; a value such as 'abc' leaves the current size
                // in place.
                if(int.TryParse(value, out intValue))
                {
                    _fontSize = intValue;
                }
            }

            return this;
        }
    }
}
