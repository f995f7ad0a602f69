using System;
using System.Collections.Generic;

namespace Telmero.Storage
{
    /// <summary>
    /// Represents filter that consists from list of multiple conditions.
    /// </summary>
    [System.Serializable]
    public class Filter
    {
        /// <summary>
        /// Never null; AddCondition rejects null entries, but the Conditions list returned is
        /// mutable and unguarded.
        /// </summary>
        private List<Condition> _conditions = new List<Condition>();
        private FilterOperation operation;

        /// <summary>
        /// Initializes a new instance of Filter class with one given condition
        /// and FilterOperation.And by default.
        /// </summary>
        /// <param name="condition">Condition to be placed in Conditions list.</param>
        public Filter(Condition condition)
            : this()
        {
            AddCondition(condition);
        }

        /// <summary>
        /// Initializes a new instance of Filter class with FilterOperation.And
        /// by default.
        /// </summary>
        public Filter()
            : this(FilterOperation.And)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Filter class with the given filter operation.
        /// </summary>
        /// <param name="operation">Filter operation</param>
        public Filter(FilterOperation operation)
        {
            this.operation = operation;
        }

        /// <summary>
        /// Gets List of Condition objects that the Filter uses to evaluate.
        /// </summary>
        public List<Condition> Conditions
        {
            get
            {
                return _conditions;
            }
        }

        /// <summary>
        /// Gets/Sets boolean operator between child conditions in Conditions list.
        /// </summary>
        public FilterOperation Operation
        {
            get { return this.operation; }
            set { this.operation = value; }
        }

        /// <summary>
        /// Discards all instances from the Conditions list
        /// ("Clears" the Conditions list).
        /// </summary>
        public void Clear()
        {
            _conditions.Clear();
        }

        /// <summary>
        /// Adds single instance of Condition to the Conditions list.
        /// </summary>
        /// <param name="childCondition">The Condition object to add.</param>
        public void AddCondition(Condition childCondition)
        {
            if (childCondition == null)
            {
                throw new ArgumentNullException("childCondition");
            }

            _conditions.Add(childCondition);
        }
    }
}
