/*
 * Tracks one character's reprimands in two parts, academic and conduct, each with three grade
 * counters, along with the detentions and the hall session they cause. Each increase goes through
 * IncreaseLevel, which picks a grade from the requested level and escalates to the next grade when
 * the lower one is full. Every grade step adds at least one detention, and higher steps may add a
 * regent detention and a hall session. CreateDetention also books the detention into the
 * character's evening schedule on matching later days.
 */
using System;
using System.Collections.Generic;
using Telmero.Scheduler;
using Telmero.DateAndTime;
using ContentModel;
using System.IO;
using Telmero.Wrappers;
using Telmero.Storage;

namespace Telmero.Reprimand
{
    [Serializable]
    public class Reprimand : PersistEntity
    {
        #region Поля и свойства

        private Character _character;

        /// <summary>
        /// Grows with every grade step; GetDetentions filters it by day and Dispose disposes each
        /// entry.
        /// </summary>
        private List<Detention> _detentions = new List<Detention>();
        /// <summary>
        /// Created at most once, on the first grade 3 step or academic grade 2 step, and reused
        /// after that.
        /// </summary>
        private HallSession _hallSession;

        private ReprimandPart _academic;
		private ReprimandPart _conduct;

        #endregion

        #region Методы

        // Сохранение/загрузка

        public override void SaveToStream(Stream stream)
        {
            // Order here must match LoadFromStream: character, academic, conduct, hall session,
            // then the detention list.
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(_character, stream);
            PersistEntitySerializer.WritePersistEntity(_academic, stream);
            PersistEntitySerializer.WritePersistEntity(_conduct, stream);
            PersistEntitySerializer.WritePersistEntity(_hallSession, stream);
            PersistEntitySerializer.WritePersistEntityList(_detentions, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
            _academic = PersistEntitySerializer.ReadPersistEntity<ReprimandPart>(stream);
            _conduct = PersistEntitySerializer.ReadPersistEntity<ReprimandPart>(stream);
            _hallSession = PersistEntitySerializer.ReadPersistEntity<HallSession>(stream);
            _detentions = PersistEntitySerializer.ReadPersistEntityList<Detention>(stream);
        }

        // Свойства

        public Character Character
        {
            get { return _character; }
            set { _character = value; }
        }

        public ReprimandPart Academic
        {
            get { return _academic; }
            set { _academic = value; }
        }

		public ReprimandPart Conduct
        {
            get { return _conduct; }
            set { _conduct = value; }
        }

        public HallSession HallSession
        {
            get { return _hallSession; }
            set { _hallSession = value; }
        }

        public List<Detention> Detentions
        {
            get { return _detentions; }
        }

        public List<Detention> GetDetentions(DayOfWeekAM dayOfWeek)
        {
            // A new list is returned, empty when no detention falls on that day, so callers can
            // change it without touching _detentions.
            List<Detention> detentions = new List<Detention>();
            foreach (Detention detention in _detentions)
            {
                if (detention.DetentionDayOfWeek == dayOfWeek)
                    detentions.Add(detention);
            }
            return detentions;
        }

        // Методы управления выговором

        public void IncreaseConductLevel(int levels, Instructor instructor)
        {
            IncreaseLevel(_conduct, instructor, levels, academic: false);
        }

		public void IncreaseAcademicLevel(int levels, Instructor instructor)
        {
            IncreaseLevel(_academic, instructor, levels, academic: true);
        }

        /// <summary>
        /// Only grades 1 and 2 are cleared; conduct grade 3, the detentions and the hall session
        /// stay.
        /// </summary>
        public void ResetConduct()
        {
            _conduct.Grade1 = 0;
            _conduct.Grade2 = 0;
        }

        private void IncreaseLevel(ReprimandPart part, Instructor instructor, int levels, bool academic)
        {
            // A level of zero or below counts as a level 1 increase, and anything above 2 counts
            // as level 3.
            if (levels <= 1)
            {
                IncreaseGrade1(part, instructor, academic);
            }
            else if (levels == 2)
            {
                IncreaseGrade2(part, instructor, academic);
            }
            else
            {
                IncreaseGrade3(part, instructor, academic);
            }
        }

        /// <summary>
        /// Grade 3 has no cap and ends the escalation chain.
        /// </summary>
        private void IncreaseGrade3(ReprimandPart part, Instructor instructor, bool academic)
        {
			++part.Grade3;
			_detentions.Add(CreateDetention(_character, instructor));
            // The college regent gets a second detention unless the regent is the same instructor;
            // a character with no college gets only one.
            if (_character.College != null && _character.College.Regent != instructor)
                _detentions.Add(CreateDetention(_character, _character.College.Regent));
			if (_hallSession == null)
				_hallSession = CreateHallSession(instructor);
        }

        private void IncreaseGrade2(ReprimandPart part, Instructor instructor, bool academic)
        {
            // Grade 2 holds at most 2, so a third level 2 increase goes to grade 3 instead.
            if (part.Grade2 < 2)
            {
                ++part.Grade2;
				_detentions.Add(CreateDetention(_character, instructor));
				// At grade 2 only academic reprimands open a hall session; conduct ones wait for
				// grade 3.
				if (academic && _hallSession == null)
					_hallSession = CreateHallSession(instructor);
            }
            else
				IncreaseGrade3(part, instructor, academic);
        }

        private void IncreaseGrade1(ReprimandPart part, Instructor instructor, bool academic)
        {
            // Grade 1 holds at most 3. Example: with Grade1 at 3 and Grade2 at 2, a level 1
            // increase passes through grade 2 to grade 3. That adds one detention, plus a regent
            // detention and a hall session if they apply.
            if (part.Grade1 < 3)
            {
                ++part.Grade1;
				_detentions.Add(CreateDetention(_character, instructor));
            }
            else
                IncreaseGrade2(part, instructor, academic);
        }

		private static HallSession CreateHallSession(Instructor instructor)
		{
			HallSession hallSession = Repository.Game.RootDB.CreateAndSaveObject<HallSession>();
			hallSession.Instructor = instructor;
			return hallSession;
		}

        private Detention CreateDetention(Character character, Instructor instructor)
        {
            Detention detention = Repository.Game.RootDB.CreateAndSaveObject<Detention>();
            detention.Character = character;
            detention.Instructor = instructor;
            detention.DetentionDate = Repository.Game.NowDateTime;
            // Ill characters still get the detention record, but nothing is placed in their
            // schedule.
            if (!character.IsIll) {
                foreach (GeneralTime gt in DateAndTimeHelper.GetWeekDays(Repository.Game.NowDateTime))
                {
                    // Days up to and including the current time are skipped, so only later
                    // matching days are booked.
                    if (gt <= Repository.Game.NowDateTime) continue;
                    if (gt.Date.DayOfWeek == instructor.DetentionDayOfWeek)
                    {
                        ActionScheduleDay asd = Repository.Game.ActionScheduler.GetDaySchedule(character, gt);
                        ActionSchedulerItem asi = asd.EveningAction;
                        // Evening actions that already hold a detention are left alone. Assigning
                        // Action also notifies the schedule day through ActionSchedulerItem's
                        // setter.
                        if (!(asi.Action is SpecialActionDetentionEx))
                        {
                            asi.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionDetentionEx>(character, Repository.Game.ActionSystem.SpecialDetention, false);
                        }
                    }
                }
            }
            return detention;
        }

        /// <summary>
        /// Disposes every owned detention, the hall session and both parts before dropping the
        /// references; the character is only released, not disposed.
        /// </summary>
        public override void Dispose()
		{
			_character = null;
			foreach (Detention d in _detentions)
			{
				d.Dispose();
			}
			_detentions.Clear();
			_detentions = null;
			if (_hallSession != null)
				_hallSession.Dispose();
            _hallSession = null;
			if (_academic != null)
				_academic.Dispose();
			_academic = null;
			if (_conduct != null)
				_conduct.Dispose();
			_conduct = null;
		}

        #endregion
    }
}
