/*
 * Stores execution contexts in one list per ContextState and creates each list the first time it
 * is accessed. ChangeContextState removes a context from every list before adding it to the new
 * one, so a context normally sits in one state. The public list getter returns a fresh copy, so
 * state must be changed through Add, Remove and ChangeContextState. The whole map is written to
 * and read from a stream.
 */
using System.Collections.Generic;
using System.IO;
using Telmero.Storage;
using ContentModel;
using Telmero.Wrappers;

namespace Telmero.GameSystems
{
	[System.Serializable]
	public class ContextStoreSystem : BaseSystem
	{
		private readonly Dictionary<ContextState, List<ExecutionContext>> _stateContexts =
			new Dictionary<ContextState, List<ExecutionContext>>();

		/// <summary>
		/// Linear search across states; returns Unknown when no list holds the context.
		/// </summary>
		public ContextState GetContextState(ExecutionContext context)
		{
			foreach (var item in _stateContexts)
			{
				if (item.Value.Contains(context))
				{
					return item.Key;
				}
			}

			return ContextState.Unknown;
		}

		public void AddContext(ExecutionContext context, ContextState state)
		{
			GetContextList(state).Add(context);
		}

		public void ChangeContextState(ExecutionContext context, ContextState newState)
		{
			RemoveContext(context);
			AddContext(context, newState);
		}

		public void RemoveContext(ExecutionContext context)
		{
			foreach (List<ExecutionContext> list in _stateContexts.Values)
			{
				if (list.Contains(context))
				{
					list.Remove(context);
				}
				else if (context.CompiledContext != null
                         && context.CompiledContext is AbilityEx
                         && context.CompiledContext.Entity != null)
				{
                    List<ExecutionContext> contexts;
                    if (!_stateContexts.TryGetValue(ContextState.ReadyToStart, out contexts))
                    {
                        continue;
                    }
                    for (int i = 0; i < contexts.Count; i++)
                    {
                        ExecutionContext temp = contexts[i];
                        if (temp.CompiledContext != null
                            && temp.CompiledContext is AbilityEx
                            && temp.CompiledContext.Entity != null
                            && temp.CompiledContext.Entity == context.CompiledContext.Entity)
                        {
                            contexts.Remove(temp);
                            break;
                        }
                    }
				}
			}
		}

		public void RemoveContext(ExecutionContext context, ContextState state)
		{
			GetContextList(state).Remove(context);;
		}

		/// <summary>
		/// Returns a new list. A derived class can reach only this overload, so it gets a snapshot;
		/// for example GetContextList(Waiting) with no Waiting list yet creates one and returns an
		/// empty copy.
		/// </summary>
		public List<ExecutionContext> GetContextList(params ContextState[] states)
		{
			var result = new List<ExecutionContext>();
			foreach (ContextState state in states)
			{
				result.AddRange(GetContextList(state));
			}
			return result;
		}
		
		private List<ExecutionContext> GetContextList(ContextState state)
		{
			if (_stateContexts.ContainsKey(state))
			{
				return _stateContexts[state];
			}

			var result = new List<ExecutionContext>();

			_stateContexts[state] = result;
			return result;
		}

		#region implementation IPersistable

		public override void SaveToStream(Stream stream)
		{
			PersistEntitySerializer.WriteInt32(_stateContexts.Count, stream);
			foreach (var item in _stateContexts)
			{
				// Each state is stored as one byte followed by its list, so state values must fit
				// in a byte; LoadFromStream reads them back in the same order.
				PersistEntitySerializer.WriteByte((byte)item.Key, stream);
				PersistEntitySerializer.WritePersistEntityList(item.Value, stream);
			}
		}

		public override void LoadFromStream(Stream stream)
		{
			_stateContexts.Clear();
			var stateCnt = PersistEntitySerializer.ReadInt32(stream);
			
			for (int i = 0; i < stateCnt; i++)
			{
				var state = (ContextState)PersistEntitySerializer.ReadByte(stream);
				var contexts = PersistEntitySerializer.ReadPersistEntityList<ExecutionContext>(stream);

				_stateContexts[state] = contexts;
			}
		}
		
		#endregion
	}
}
