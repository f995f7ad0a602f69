using System;

namespace ContentModel
{
	/// <summary>
	/// Marks a property the editor shows, with its place in the editor (Order) and its caption.
	/// Story actors read marked properties: SlaveActor ones to find a slave, the others as text.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class EditorUsageAttribute : System.Attribute
	{
		private float		_order;
		private string		_humanName;
		private bool		_slaveActor;

		public virtual float Order
		{
			get { return _order; }
			set { _order = value; }
		}

		public virtual string HumanName
		{
			get { return _humanName; }
			set { _humanName = value; }
		}

		public virtual bool SlaveActor
		{
			get { return _slaveActor; }
			set { _slaveActor = value; }
		}
	}
}
