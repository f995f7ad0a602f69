/*
 * Defines the overridable base for game systems. Every hook is an empty virtual method, and
 * Execute returns SystemExecutionResult.DefaultFailure unless a subclass overrides it, so
 * subclasses override only the stages they need.
 */
using System;
using System.IO;
using Telmero.Storage;

namespace Telmero.GameSystems
{
    [Serializable]
    public abstract class BaseSystem
    {
        public virtual SystemExecutionResult Execute(ExecutionContext context)
        {
            return SystemExecutionResult.DefaultFailure;
        }

        public virtual void Initialize()
        {
        }

        public virtual void CleanoutObject(object cleanoutObject)
        {
        }

        public virtual void SaveToStream(Stream stream)
        {
        }

        public virtual void LoadFromStream(Stream stream)
        {
        }

        public virtual void LoadFromStreamMore(Stream stream)
        {
        }
    }
}
