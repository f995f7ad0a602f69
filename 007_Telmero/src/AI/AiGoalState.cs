/*
 * Stores an AI goal with an integer step counter as a persistable entity. Create asks the game's
 * root database for a new saved instance and then sets the goal, with the step at 0. SaveToStream
 * and LoadFromStream write and read the base fields first, then the goal, then the step, so both
 * methods must keep that same order.
 */
using System;
using Telmero.AI;
using Telmero.GameSystems;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.AI
{
	[Serializable]
	public class AIGoalState : PersistEntity
	{
	    private AIGoal _goal;

        private int _step;

        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
       
            PersistEntitySerializer.WritePersistEntity(_goal, stream);
				
            PersistEntitySerializer.WriteInt32(_step, stream);
        }


        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
        
            _goal = PersistEntitySerializer.ReadPersistEntity<AIGoal>(stream);
				
            _step = PersistEntitySerializer.ReadInt32(stream);
        }

        public static AIGoalState Create(AIGoal goal)
        {
            AIGoalState aiGoalState = Repository.Game.RootDB.CreateAndSaveObject<AIGoalState>();

            // Setup runs after CreateAndSaveObject, so the stored object is created with default
            // fields first and only then receives its goal.
            aiGoalState.Setup(goal);

            return aiGoalState;
        }

        private void Setup(AIGoal goal)
        {
            _goal = goal;
            _step = 0;
        }
		#region Public Properties



        public AIGoal Goal
        {
            get { return _goal; }
            set { _goal = value; }
        }

        public int Step
        {
            get { return _step; }
            set { _step = value; }
        }



		#endregion

	}
}
