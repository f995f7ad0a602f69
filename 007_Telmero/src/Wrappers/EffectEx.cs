/*
 * Wraps a content-model Effect with its resolution result, magnitude, timing and owning
 * prerequisite wrapper. Resolve asks the game's resolving system for an EffectResolvingInfo, and
 * the resolve status, subjects, targets and objects are all read from that info. ChangeTarget
 * swaps in a new target and checks it against target tree names. Those names come from the
 * effect's target selection item and the info's meta data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentModel;
using Telmero.Storage;
using Telmero.Resolving;
using System.IO;
using Telmero.Wrappers;

namespace Telmero.Wrappers
{
    using static Telmero.Storage.Repository;
	[Serializable]
	public class EffectEx : WrapperBase
	{
		private EffectResolvingInfo _resolvingInfo;
		private EffectTime _effectTime;
		private Int32 _magnitude;
		private ExecutionStatus _executionStatus;
		private PrerequisiteWrapperBase _owner;
		
		public PrerequisiteWrapperBase Owner
		{
			get { return _owner; }
			set { _owner = value; }
		}

		public ContentModel.Effect Effect
		{
			get { return Entity as ContentModel.Effect; }
		}
		public Int32 Magnitude
		{
			get { return _magnitude; }
			set { _magnitude = value; }
		}

		public EffectResolvingInfo ResolvingInfo
		{
			get { return _resolvingInfo; }
			set { _resolvingInfo = value; }
		}

		public EffectTime EffectTime
		{
			get { return _effectTime; }
			set { _effectTime = value; }
		}

		public ExecutionStatus ExecutionStatus
		{
			get { return _executionStatus; }
			set { _executionStatus = value; }
		}

		/// <summary>
		/// The status lives on the resolving info: without one, the getter reports Failure and the
		/// setter does nothing.
		/// </summary>
		public override ResolveStatus ResolveStatus
		{
			get
			{
				if (ResolvingInfo == null)
				{
					return Resolving.ResolveStatus.Failure;
				}
				return _resolvingInfo.Status;
			}
			set
			{
				if (_resolvingInfo != null)
				{
					_resolvingInfo.Status = value;
				}
			}
		}

		/// <summary>
		/// Subjects, Targets and Objects expect ResolvingInfo to be set; an absent part gives an
		/// empty list.
		/// </summary>
		public List<PersistEntity> Subjects
		{
			get
			{
				if (ResolvingInfo.Subject != null)
				{
					return ResolvingInfo.Subject.GetEntities();
				}
				return new List<PersistEntity>();
			}
		}

		public List<PersistEntity> Targets
		{
			get
			{
				if (ResolvingInfo.Target != null)
				{
					if (ResolvingInfo.Target is SelectionRelationItemResolveInfo)
					{
						return ResolvingInfo.Target.GetEntities();
					}

					// Null entries are dropped here, but a SelectionRelationItemResolveInfo target
					// returns its list as is.
					return new List<PersistEntity>(ResolvingInfo.Target.GetEntities().Where(p => p != null));
				}
				return new List<PersistEntity>();
			}
		}
		public List<PersistEntity> Objects
		{
			get
			{
				if (ResolvingInfo.Object != null)
				{
					return ResolvingInfo.Object.GetEntities();
				}
				return new List<PersistEntity>();
			}
		}

		public override void Resolve()
		{
			// Setting Success first affects any previous info. If the new result is null, the
			// getter reports Failure because no info is left.
			ResolveStatus = ResolveStatus.Success;
			_resolvingInfo = Game.ResolvingSystem.Resolve(this.Initiator as PersonalizedActor,
				Effect, this, _owner);
			if (_resolvingInfo == null)
			{
				ResolveStatus = ResolveStatus.Failure;
			}
		}

		/// <summary>
		/// Order must mirror LoadFromStream. EffectTime is stored in one byte, and ExecutionStatus
		/// is not saved.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteInt32(_magnitude, stream);
			PersistEntitySerializer.WriteByte((Byte)_effectTime, stream);
			PersistEntitySerializer.WritePersistEntity(_resolvingInfo, stream);

			PersistEntitySerializer.WritePersistEntity(_owner, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_magnitude = PersistEntitySerializer.ReadInt32(stream);
			_effectTime = (EffectTime)PersistEntitySerializer.ReadByte(stream);
			_resolvingInfo = PersistEntitySerializer.ReadPersistEntity<EffectResolvingInfo>(stream);
		
			_owner = PersistEntitySerializer.ReadPersistEntity<PrerequisiteWrapperBase>(stream);
		}

		/// <summary>
		/// The new target is stored before it is checked, so it stays in place even when the status
		/// is set to Failure.
		/// </summary>
		public void ChangeTarget(SelectionItemResolveInfo target)
		{
			if (ResolvingInfo == null)
			{
				return;
			}

			ResolvingInfo.Target = target;
			List<String> treeNames = SelectionItemHelper.GetTargetTreeNames(Effect.Target, ResolvingInfo.MetaInfo);

			PersistEntity targetEntity = null;
			// A presence target is judged by the first entity in its presence list; an empty list
			// falls through to the terminal-node check below.
			if (target is SelectionPresenceItemResolveInfo)
			{
				List<PersistEntity> presenceEntities = ((SelectionPresenceItemResolveInfo)target).PresenceSelectionList;
				if (presenceEntities.Count > 0)
				{
					targetEntity = presenceEntities[0];
				}
			}
			else
			{		
				targetEntity = target.Entity;
			}
			

			// An entity target needs a non-empty tree-name list and must pass ValidTargetHelper.
			// When it passes, the status is left as it was.
			if (targetEntity != null)
			{
				if (treeNames == null || treeNames.Count == 0)
				{
					ResolveStatus = ResolveStatus.Failure;
					return;
				}

				if (!ValidTargetHelper.IsValidTarget(treeNames, targetEntity))
				{
					ResolveStatus = ResolveStatus.Failure;
					return;
				}
			}
			else
			{
				// Without an entity, the target's terminal node must belong to a tree whose key is
				// among the tree names.
				global::Storage.ISelectionTerminalNode terminalNode = target.TerminalNode;
				if (terminalNode == null || treeNames == null)
				{
					ResolveStatus = ResolveStatus.Failure;
					return;
				}
				String terminalNodeTreeKey = terminalNode.SelectionTree.Key;

				ResolveStatus = ResolveStatus.Failure;
				foreach (String treeName in treeNames)
				{
					if (treeName == terminalNodeTreeKey)
					{
						ResolveStatus = ResolveStatus.Success;
						break;
					}
				}
			}
		}

		public void RemoveFromTarget(List<Character> vendettaWinners)
		{
			if (ResolvingInfo.Target == null)
			{
				return;
			}
			ResolvingInfo.Target.Remove(vendettaWinners, ResolvingInfo.Status);
		}
	}
}
