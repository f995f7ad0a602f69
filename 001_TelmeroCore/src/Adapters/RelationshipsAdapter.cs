/*
 * Builds display rows for every relationship of an actor. Each row names the other party and shows
 * its level and college, with the player row first and the rest sorted by name.
 */
using System;
using System.Collections.Generic;

using Telmero.GameSystems;
using Telmero.Core.Data;

using ContentModel;
using Telmero.Storage;

namespace Telmero.Core.Adapters
{
    public class RelationshipsAdapter : ContentAdapter
    {
        public List<RelationshipDescription> GetRelationshipDescriptionsList(Actor actor)
        {
            List<Relationship> relationships =
               Repository.Game.RelationshipSystem.GetRelationships(actor);

            List<RelationshipDescription> list = new List<RelationshipDescription>();
            foreach (Relationship r in relationships)
            {
                // Picks the other side of the pair: if the given actor is FirstActor this takes
                // SecondActor, otherwise FirstActor.
                Actor person = r.FirstActor == actor ? r.SecondActor :
                    r.FirstActor;
                // The level is asked for with the other person first and the given actor second.
                int relLvl = Repository.Game.RelationshipSystem.GetRelationshipLevel(person,
                    actor);

                RelationshipDescription descr = new RelationshipDescription()
                {
                    Person = person,
                    Name = person.DisplayName,
                    Level = relLvl,
                    IsPlayer = person == Repository.Game.SystemObjects.Player,
                    IsInstructor = person is Instructor
                };

                // Only Character and Instructor supply a college; for any other actor CollegeValue
                // stays null and College shows an empty string.
                if (person is Character)
                    descr.CollegeValue = ((Character)person).College;

                if (person is Instructor)
                    descr.CollegeValue = ((Instructor)person).College;

                list.Add(descr);
            }

            list.Sort(new RelationshipDescriptionsComparer());

            return list;
        }
    }
}
