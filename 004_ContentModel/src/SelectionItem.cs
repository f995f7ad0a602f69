using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentModel
{
	/// <summary>
	/// A stored selection path: node ids of a selection tree, with zero or negative entries that
	/// point into the GUID list (entry -n means Guids[n]) for the entity chosen at the node before.
	/// </summary>
	[SerializableAttribute]
	public class SelectionItem : PersistEntity
	{
		private List<int>	_path;
		private List<Guid>	_guids;

		public virtual List<int> Path
		{
			get
			{
				if (_path == null)
				{
					_path = new List<int>();
				}
				return _path;
			}
			set { _path = value; }
		}

		public virtual List<Guid> Guids
		{
			get
			{
				if (_guids == null)
				{
					_guids = new List<Guid>();
				}
				return _guids;
			}
			set { _guids = value; }
		}

		/// <summary>
		/// The path as text: ids joined by '/', and an entity reference written after its node as
		/// ";guid", so path 3,5,0 with g in Guids[0] reads "3/5;g". An empty path reads as an empty
		/// string. Setting it replaces both lists; null or empty gives empty lists, and a part that
		/// is not a number throws FormatException.
		/// </summary>
		public virtual string SelectionPath
		{
			get
			{
				StringBuilder text = new StringBuilder();
				for (int i = 0; i < Path.Count; i++)
				{
					if (Path[i] <= 0 && i > 0)
					{
						text.Append(';').Append(Guids[-Path[i]]);
						continue;
					}
					if (text.Length > 0)
					{
						text.Append('/');
					}
					text.Append(Path[i]);
				}
				return text.ToString();
			}
			set
			{
				_path = new List<int>();
				_guids = new List<Guid>();

				if (String.IsNullOrEmpty(value))
				{
					return;
				}

				foreach (string part in value.Split('/'))
				{
					string[] pieces = part.Split(';');
					_path.Add(int.Parse(pieces[0]));
					if (pieces.Length > 1)
					{
						_path.Add(-_guids.Count);
						_guids.Add(new Guid(pieces[1]));
					}
				}
			}
		}

		/// <summary>
		/// True when the path begins with the given ids; a prefix longer than the path never
		/// matches.
		/// </summary>
		public virtual bool StartsWith(params int[] value)
		{
			if (Path.Count < value.Length)
			{
				return false;
			}

			for (int i = 0; i < value.Length; i++)
			{
				if (Path[i] != value[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The node chain the path walks, without expanding to default children; null when the
		/// path is empty or does not fit a tree.
		/// </summary>
		public virtual global::Telmero.Resolving.SelectionInfo ParsePath()
		{
			return global::Telmero.Resolving.SelectionItemHelper.ParsePath(this);
		}

		/// <summary>
		/// True when the path leads through a RandomOf node.
		/// </summary>
		public virtual bool IsRandomOfSection()
		{
			return global::Telmero.GameSystems.ResolvingSystem.IsRandomOfSection(this);
		}

		/// <summary>
		/// The path is written as its length and then each id, followed by the GUID list.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteInt32(Path.Count, stream);
			foreach (int id in Path)
			{
				PersistEntitySerializer.WriteInt32(id, stream);
			}
			PersistEntitySerializer.WriteGuidList(Guids, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			int count = PersistEntitySerializer.ReadInt32(stream);
			_path = new List<int>(count);
			for (int i = 0; i < count; i++)
			{
				_path.Add(PersistEntitySerializer.ReadInt32(stream));
			}
			_guids = PersistEntitySerializer.ReadGuidList(stream);
		}
	}
}
