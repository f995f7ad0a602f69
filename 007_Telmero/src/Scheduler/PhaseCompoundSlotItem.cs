using System;
using System.IO;
using ContentModel;
using Telmero;
using Telmero.Wrappers;

namespace Telmero.Scheduler
{
	/// <summary>
	/// Representa un item compuesto, para las acciones de tipo Bucket
	/// </summary>
	public class PhaseCompoundSlotItem : PhaseSlotItem
	{
		/// <summary>
		/// Guid.Empty stands for no linked secondary action.
		/// </summary>
		Guid _slaveAction = Guid.Empty;

		/// <summary>
		/// The base fields are not written here; LoadFromStream matches this by reading only the
		/// Guid.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			// guardar los attr
			PersistEntitySerializer.WriteGuid(_slaveAction, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			_slaveAction = PersistEntitySerializer.ReadGuid(stream);
		}
	}
}
