using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A choice that ends an adventure passage. Its rolls decide success or failure; each outcome
	/// applies its effects and leads to its continuances.
	/// </summary>
	[SerializableAttribute]
	public class Exit : StoryExitBase
	{
		private IList<Continuance>			_successContinuance;
		private IList<Continuance>			_failureContinuance;
		/// <summary>
		/// Stories that follow a success, at once or on a later date.
		/// </summary>
		public virtual IList<Continuance> SuccessContinuance
		{
			get
			{
				if (_successContinuance == null)
				{
					_successContinuance = new List<Continuance>();
				}
				return _successContinuance;
			}
			set { _successContinuance = value; }
		}

		/// <summary>
		/// Stories that follow a failure, at once or on a later date.
		/// </summary>
		public virtual IList<Continuance> FailureContinuance
		{
			get
			{
				if (_failureContinuance == null)
				{
					_failureContinuance = new List<Continuance>();
				}
				return _failureContinuance;
			}
			set { _failureContinuance = value; }
		}

		/// <summary>
		/// The continuances follow the shared fields; the load order must match.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntityList<Continuance>(_successContinuance, stream);
			PersistEntitySerializer.WritePersistEntityList<Continuance>(_failureContinuance, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_successContinuance		= PersistEntitySerializer.ReadPersistEntityList<Continuance>(stream);
			_failureContinuance		= PersistEntitySerializer.ReadPersistEntityList<Continuance>(stream);
		}
	}
}
