/*
 * Reads one restriction entry from an XML element: an optional logical-type attribute that
 * defaults to Equals, plus required key and value attributes. The constructor logs any parsing
 * error and swallows it, so an instance can be left partly filled.
 */
using System;
using System.Xml.Linq;
using Common.Logger;

namespace Telmero.Resolving.Constraints
{
    public class RestrictionValue
    {
        private readonly Restriction _restriction;
        private string _propertyName;
        private string _propertyValue;
        private LogicalTypeEnum _logicalType;

        public RestrictionValue(Restriction restriction, XElement xElement)
        {
            _restriction = restriction;
            // Fields are filled in order. A bad logical-type leaves all three at their defaults, a
            // missing key leaves both strings null with LogicalType already set, and a missing
            // value leaves only PropertyValue null.
            try
            {
                Initialize(xElement);
            }
            catch (Exception ex)
            {
                Logger.Append(ex);
            }
        }

        public Restriction Restriction
        {
            get { return _restriction; }
        }

        public string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value; }
        }

        public string PropertyValue
        {
            get { return _propertyValue; }
            set { _propertyValue = value; }
        }

        public LogicalTypeEnum LogicalType
        {
            get { return _logicalType; }
            set { _logicalType = value; }
        }

        private void Initialize(XElement xElement)
        {
            _logicalType = TryParseLogicalType(xElement,"logical-type");
            _propertyName = TryGetValue(xElement, "key");
            _propertyValue = TryGetValue(xElement, "value");
        }

        private LogicalTypeEnum TryParseLogicalType(XElement xElement, string attributeName)
        {
            XAttribute xAttribute = xElement.Attribute(attributeName);

            if (xAttribute == null)
            {
                return LogicalTypeEnum.Equals;
            }

            // Enum.Parse here is case-sensitive and throws on an unknown name; the constructor
            // catches that exception.
            return (LogicalTypeEnum)Enum.Parse(typeof(LogicalTypeEnum), xAttribute.Value);
        }

        /// <summary>
        /// A missing attribute throws ArgumentException instead of returning a default.
        /// </summary>
        private string TryGetValue(XElement xElement, string attributeName)
        {
            XAttribute xAttribute = xElement.Attribute(attributeName);
            if(xAttribute == null)
            {
                throw new ArgumentException(String.Format("value of {0} not found", attributeName));
            }
            return xAttribute.Value;
        }
    }
}
