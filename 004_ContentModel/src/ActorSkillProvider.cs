using System;
using System.Collections;
using System.Collections.Generic;

namespace ContentModel
{
	/// <summary>
	/// Read-only view over the skills of an actor, made from the list the skill system returns.
	/// </summary>
	[SerializableAttribute]
	public class ActorSkillProvider : IEnumerable<ActorSkill>
	{
		private readonly List<ActorSkill>		_actorSkills;

		public ActorSkillProvider(IEnumerable<ActorSkill> actorSkills)
		{
			_actorSkills = actorSkills == null ? new List<ActorSkill>() : new List<ActorSkill>(actorSkills);
		}

		public static implicit operator ActorSkillProvider(List<ActorSkill> actorSkills)
		{
			return new ActorSkillProvider(actorSkills);
		}

		public IEnumerator<ActorSkill> GetEnumerator()
		{
			return _actorSkills.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
