/*
 * Describes one list node of a selection tree, configured from an XML element. ParseElement reads
 * entity, property, nested, condition, display-property and sub-type attributes on top of what the
 * base node parses. Attributes other than entity are applied only when present, so their defaults
 * survive otherwise. CopyFields carries these settings onto a cloned node. It gives the clone its
 * own copy of the condition array.
 */
using System;
using System.Xml;

namespace Storage
{
    /// <summary>
    /// Контейнерный объект для множественных атрибутов.
    /// </summary>
    public class SelectionListNode : SelectionNode
    {
        #region Fields

        private bool _isNestedList;
        private string _entity;
        private string _property;
        private ListCondition[] _condition;
        /// <summary>
        /// Used when the element has no display-property attribute.
        /// </summary>
        private string _displayProperty = "DisplayName";
        private SelectionListNodeType _listType;

        #endregion Fields

        #region Propeties

        public bool IsNestedList
        {
            get { return _isNestedList; }
            set { _isNestedList = value; }
        }

        public string Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }

        /// <summary>
        /// Not cached: every read calls SelectionTree.GetEntityType with the current Entity string.
        /// </summary>
        public Type EntityType
        {
            get { return SelectionTree.GetEntityType( Entity ); }
        }

        public string Property
        {
            get { return _property; }
            set { _property = value; }
        }

        public ListCondition[] Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        public string DisplayProperty
        {
            get { return _displayProperty; }
            set { _displayProperty = value; }
        }

        public SelectionListNodeType ListType
        {
            get { return _listType; }
            set { _listType = value; }
        }

        #endregion Propeties

        #region Constructors

        public SelectionListNode(
            SelectionNodeType nodeType, SelectionNode parentNode, SelectionTree selectionTree,
            XmlElement element )
            : base( nodeType, parentNode, selectionTree )
        {
            // The element is handed to the base Initialize, so this constructor depends on the
            // base class for how parsing is triggered.
            Initialize( element );
        }

        public SelectionListNode() : base()
        {}

        #endregion Constructors

        #region Protected methods

        protected override void ParseElement(XmlElement element)
        {
            base.ParseElement( element );

            // Read unconditionally; when the attribute is absent, XmlElement.GetAttribute returns
            // an empty string, so Entity is never null after parsing.
            _entity = element.GetAttribute( "entity" );

            if ( element.HasAttribute( "property" ) )
            {
                _property = element.GetAttribute( "property" );
            }

            if ( element.HasAttribute( "nested" ) )
            {
                // XmlConvert.ToBoolean accepts "true", "false", "1" and "0". Any other text throws
                // a FormatException.
                _isNestedList = XmlConvert.ToBoolean( element.GetAttribute( "nested" ) );
            }

            if ( element.HasAttribute( "condition" ) )
            {
                _condition = ListCondition.Parse( element.GetAttribute( "condition" ) );
            }

            if ( element.HasAttribute( "display-property" ) )
            {
                _displayProperty = element.GetAttribute( "display-property" );
            }

            if ( element.HasAttribute( "sub-type" ) )
            {
                // Lowercased before comparing, so "Enum" and "ENUM" also match. Any other value
                // leaves ListType at its previous value.
                string subType = element.GetAttribute( "sub-type" ).ToLower();

                if ( subType == "enum" )
                {
                    _listType = SelectionListNodeType.Enum;
                }
            }
        }

        /// <summary>
        /// newNode must be a SelectionListNode, since each assignment below casts it and would
        /// throw an InvalidCastException otherwise.
        /// </summary>
        protected override void CopyFields( SelectionNode newNode )
        {
            base.CopyFields( newNode );

            ( (SelectionListNode )newNode ).IsNestedList = this.IsNestedList;
            ( (SelectionListNode )newNode ).Property = this.Property;
            ( (SelectionListNode )newNode ).Entity = this.Entity;
            ( (SelectionListNode )newNode ).ListType = this.ListType;
            ( (SelectionListNode )newNode ).DisplayProperty = this.DisplayProperty;

            // The clone gets a copied condition array so the two nodes do not share it. When this
            // node has none, the clone's Condition is left as it was.
            if ( _condition != null )
            {
                ( ( SelectionListNode ) newNode ).Condition = ListCondition.Clone( _condition );
            }
        }
        #endregion Protected methods
    }
}
