/*
 * Runs the school exam cycle: it builds a calendar of midterm and final days from every Clazz in
 * the repository, generates raw scores on those days and turns raw scores into grades. Initialize
 * must run before Exam or the stored-score lookups, because it creates the per-class score tables
 * that Exam, GetMidtremExamResult and GetFinalExamResult index directly. Raw scores come from
 * skill level, study level, extra credit and illness, and GetExamResult maps them to an ExamResult
 * according to the class grading style. Midterm and final tables persist with the nested
 * StudySystem, while Quiz and the public Exam overload score into throwaway tables.
 */
using System;
using System.Collections.Generic;
using ContentModel;
using System.Linq;
using Telmero.DateAndTime;
using Telmero.Objects;
using Telmero.Statistic;
using Telmero.Storage;

namespace Telmero.GameSystems
{
    [Serializable]
    public class ExamSystem : BaseSystem
    {
        /// <summary>
        /// Replaced with a fresh instance on load, so anything holding the StudySystem property
        /// should read it again afterwards.
        /// </summary>
        private StudySystem _studySystem = new StudySystem();

        /// <summary>
        /// Maps each exam day to the classes that have a midterm or final on it; a class whose two
        /// exams share a day is listed there once.
        /// </summary>
        private readonly Dictionary<DateAM, List<Clazz>> _examCalendar =
            new Dictionary<DateAM, List<Clazz>>();

        /// <summary>
        /// Raw midterm scores per class and character, filled on the midterm day and kept for later
        /// grading and year totals.
        /// </summary>
        private readonly Dictionary<Clazz, Dictionary<Character, int>> _midtermScore =
            new Dictionary<Clazz, Dictionary<Character, int>>();

        /// <summary>
        /// Raw final scores per class and character, filled on the final day in the same way as the
        /// midterm table.
        /// </summary>
        private readonly Dictionary<Clazz, Dictionary<Character, int>> _finalScore =
            new Dictionary<Clazz, Dictionary<Character, int>>();

        public StudySystem StudySystem
        {
            get { return _studySystem; }
        }

        #region BaseSystem Methods

        /// <summary>
        /// Инициализация экзаменов
        /// </summary>
        public override void Initialize()
        {
            _studySystem.Initialize();

            //Подготовка календаря экзаменов из занятий
            foreach (Clazz clazz in Repository.GetList(typeof (Clazz)))
            {
                // The ContainsKey and Contains guards make Initialize repeatable: a second call
                // keeps existing scores and calendar entries and lists no class twice for a day.
                if (!_midtermScore.ContainsKey(clazz)) _midtermScore[clazz] = new Dictionary<Character, int>();
                if (!_finalScore.ContainsKey(clazz)) _finalScore[clazz] = new Dictionary<Character, int>();

                if (!_examCalendar.ContainsKey(clazz.MidtermDate)) _examCalendar[clazz.MidtermDate] = new List<Clazz>();
                if (!_examCalendar[clazz.MidtermDate].Contains(clazz)) _examCalendar[clazz.MidtermDate].Add(clazz);

                if (!_examCalendar.ContainsKey(clazz.FinalDate)) _examCalendar[clazz.FinalDate] = new List<Clazz>();
                if (!_examCalendar[clazz.FinalDate].Contains(clazz)) _examCalendar[clazz.FinalDate].Add(clazz);
            }
        }

        public override void SaveToStream(System.IO.Stream stream)
        {
            // The write order is the read order in LoadFromStream: base data, study system,
            // calendar, then the midterm and final tables, each as a count followed by class and
            // score-dictionary pairs.
            base.SaveToStream(stream);

            _studySystem.SaveToStream(stream);

            PersistEntitySerializer.WriteDictionaryList(_examCalendar, stream);

            PersistEntitySerializer.WriteInt32(_midtermScore.Count, stream);
            foreach (KeyValuePair<Clazz, Dictionary<Character, int>> keyValuePair in _midtermScore)
            {
                PersistEntitySerializer.WritePersistEntity(keyValuePair.Key, stream);
                PersistEntitySerializer.WriteDictionary(keyValuePair.Value, stream);
            }

            PersistEntitySerializer.WriteInt32(_finalScore.Count, stream);
            foreach (KeyValuePair<Clazz, Dictionary<Character, int>> keyValuePair in _finalScore)
            {
                PersistEntitySerializer.WritePersistEntity(keyValuePair.Key, stream);
                PersistEntitySerializer.WriteDictionary(keyValuePair.Value, stream);
            }
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
            
            _studySystem = new StudySystem();
            _studySystem.LoadFromStream(stream);

            PersistEntitySerializer.ReadDictionaryList(_examCalendar, stream);

            // Cleared first so loaded entries replace, rather than merge with, any scores already
            // in memory.
            _midtermScore.Clear();
            // The count written by SaveToStream says how many class and score pairs follow.
            int count = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < count; i++)
            {
                Clazz key = PersistEntitySerializer.ReadPersistEntity<Clazz>(stream);
                var value = new Dictionary<Character, int>();
                PersistEntitySerializer.ReadDictionary(value, stream);
                _midtermScore[key] = value;
            }

            _finalScore.Clear();
            count = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < count; i++)
            {
                Clazz key = PersistEntitySerializer.ReadPersistEntity<Clazz>(stream);
                var value = new Dictionary<Character, int>();
                PersistEntitySerializer.ReadDictionary(value, stream);
                _finalScore[key] = value;
            }
        }

        #endregion

        /// <summary>
        /// Возвращает список экзаменов на дату
        /// </summary>
        public List<Clazz> GetExaminedClasses(GeneralTime date, Character owner)
        {
            DateAM day = date.Date;
            List<Clazz> list;
            if (_examCalendar.TryGetValue(day, out list))
            {
                // Only classes the owner studies are kept, so a day that is an exam day for other
                // classes still yields an empty list for this owner.
                return list.Intersect(owner.StudyClasses).ToList();
            }
            return new List<Clazz>(); //недопустимо возвращать null
        }

        /// <summary>
        /// Проверяет не является ли указанная дата экзаменом у указанного персонажа
        /// </summary>
        public bool IsExamDate(GeneralTime date, Character owner)
        {
            return GetExaminedClasses(date, owner).Count > 0;
        }

        /// <summary>
        /// Провести экзамен на текущую дату
        /// </summary>
        public void Exam()
        {
            // Days with no calendar entry do nothing.
            DateAM date = Repository.Game.NowDateTime.Date;
            if (!_examCalendar.ContainsKey(date))
            {
                return;
            }

            foreach (Clazz clazz in _examCalendar[date])
            {
                DateAM midtermDate = clazz.MidtermDate;
                DateAM finalDate = clazz.FinalDate;
                // The two checks are independent, so a class whose midterm and final fall on the
                // same day gets both exams; the table indexers rely on Initialize having created
                // entries for this class.
                if (date.Order == midtermDate.Order)
                {
                    ExamMidterm(clazz, _midtermScore[clazz]);
                }

                if (date.Order == finalDate.Order)
                {
                    Exam(clazz, _finalScore[clazz]);
                }
            }
        }

        /// <summary>
        /// Устраивает экзамен из контрольной
        /// </summary>
        public ExamResult Quiz(Character character, Clazz clazz)
        {
            // Scores the whole class into a throwaway table and grades with the fixed Distribution
            // bands whatever the class grading style is; nothing is stored.
            if (clazz == null || character == null) return ExamResult.Failure;

            var examScores = new Dictionary<Character, int>();
            Exam(clazz, examScores);
            return Distribution(character, examScores);
        }

        /// <summary>
        /// Устраивает проверку знаний в навыке, сопоставимую с экзаменом из контрольной работы
        /// </summary>
        public bool QuizDetentionSkill(Character character, Skill skill)
        {
            if (skill == null || character == null) return false;

            // With no illness the score is skill level times 10, so level 2 or higher passes the
            // 20-point bar; e.g. level 2 while ill with Fitness 7 gives 20 - 3 = 17 and fails.
            var examScores = ExamSkill(character, skill);
            return examScores[character] >= 20;
        }

        /// <summary>
        /// Сдать экзамен за последний провеленный экземен
        /// </summary>
        public ExamResult Exam(Character character, Clazz clazz)
        {
            if (clazz == null || character == null) return ExamResult.Failure;

            // Every classmate is scored so Curve-based styles can rank the character against the
            // class; these scores are not written to _finalScore.
            var examScores = new Dictionary<Character, int>();
            Exam(clazz, examScores);
            return GetExamResult(clazz, character, clazz.GradingStyle, examScores);
        }

        /// <summary>
        /// Возвращает результат экзамена за пройденный SRW
        /// </summary>
        public ExamResult GetMidtremExamResult(Character character, Clazz clazz)
        {
            if (clazz == null || character == null) return ExamResult.Failure;
            // Grades from the stored midterm table, so the class must already have an entry there
            // from Initialize.
            return GetExamResult(clazz, character, clazz.GradingStyle, _midtermScore[clazz]);
        }

        /// <summary>
        /// Возвращает оценку персонажа за последний проведенный экзамен
        /// </summary>
        public ExamResult GetFinalExamResult(Character character, Clazz clazz)
        {
            if (clazz == null || character == null) return ExamResult.Failure;
            return GetExamResult(clazz, character, clazz.GradingStyle, _finalScore[clazz]);
        }

        /// <summary>
        /// Высчитывает оценку за год на текущий момент
        /// </summary>
        public ExamResult GetAcademicYearResult(Character character, Clazz clazz)
        {
            if (clazz == null || character == null) return ExamResult.Failure;
            var academicYearScores = new Dictionary<Character, int>();
            // Year scores are computed for every classmate so Curve and hybrid styles rank the
            // character within the class.
            foreach (Character student in clazz.Characters)
            {
                academicYearScores[student] = AcademicYearScore(student, clazz);
            }
            return GetExamResult(clazz, character, clazz.GradingStyle, academicYearScores);
        }

        public int MidtermScore(Character character, Clazz clazz)
        {
            // A missing class or character reads as 0 through Score.
            return Score(clazz, character, _midtermScore);
        }

        public int FinalScore(Character character, Clazz clazz)
        {
            return Score(clazz, character, _finalScore);
        }

        public int AcademicYearScore(Character character, Clazz clazz)
        {
            // Weighted mix with FinalWeight as a percentage, truncated by the int cast; e.g.
            // FinalWeight 60, final 80 and midterm 50 give 48 + 20 = 68.
            return (int) (FinalScore(character, clazz)*clazz.FinalWeight/100.0 +
                          MidtermScore(character, clazz)*(1 - clazz.FinalWeight/100.0));
        }

        /// <summary>
        /// Возвращает оценку экзамена согласно системе грейдинга
        /// </summary>
        private ExamResult GetExamResult(Clazz clazz, Character character, GradingStyle gradingStyle,
                                         Dictionary<Character, int> examScores)
        {
            // PassNotPass ignores examScores and checks the class skill level instead; any other
            // unlisted style gives Failure.
            switch (gradingStyle)
            {
                case GradingStyle.Distribution:
                    return Distribution(character, examScores);
                case GradingStyle.HybridDistribution:
                    return HybridDistribution(character, examScores);
                case GradingStyle.Curve:
                    return Curve(character, examScores);
                case GradingStyle.HybridCurve:
                    return HybridCurve(character, examScores);
                case GradingStyle.PassNotPass:
                    return PassNotPass(clazz, character);
                default:
                    return ExamResult.Failure;
            }
        }

        /// <summary>
        /// Распределяет оценки согласно заданным границам
        /// </summary>
        /// <param name="character">персонаж, для которого производится подсчет результата</param>
        /// <returns>результат экзамена</returns>
        private ExamResult Distribution(Character character, IDictionary<Character, int> examScores)
        {
            //нет оценки - так как не записали!
            if (!examScores.ContainsKey(character)) return ExamResult.Failure;

            // Fixed bands on the raw score: 75 and up First, 60-74 UpperSecond, 50-59 LowerSecond,
            // 40-49 Third, below 40 Failure. Raw scores have no upper cap, so anything above 100
            // is still First.
            if (examScores[character] >= 75) return ExamResult.First;
            if (examScores[character] >= 60) return ExamResult.UpperSecond;
            if (examScores[character] >= 50) return ExamResult.LowerSecond;
            if (examScores[character] >= 40) return ExamResult.Third;
            return ExamResult.Failure;
        }

        /// <summary>
        /// Возвращает наибольшее из значения результата экзамена при Distribution и Curve grade_sys
        /// </summary>
        private ExamResult HybridDistribution(Character character, Dictionary<Character, int> examScores)
        {
            //нет оценки - так как не записали!
            if (!examScores.ContainsKey(character)) return ExamResult.Failure;


            // Compares the two grades by their underlying byte values and keeps the larger, so the
            // outcome depends on how ExamResult numbers its members.
            return (ExamResult) Math.Max((byte) Curve(character, examScores), (byte) Distribution(character, examScores));
        }

        /// <summary>
        /// Распределяет оценки в соответствии с выбранными интервалами
        /// </summary>
        private ExamResult Curve(Character character, Dictionary<Character, int> examScores)
        {
            //нет оценки - так как не записали!
            if (!examScores.ContainsKey(character)) return ExamResult.Failure;


            // Ranks by score descending through CharacterScoreComparer, so position 0 is the top
            // scorer; List.Sort is unstable, so tied characters have no fixed order.
            List<Character> characters = new List<Character>(examScores.Keys);
            characters.Sort(new CharacterScoreComparer(examScores)); //сортируем количество учеников 
            int characterPosition = characters.IndexOf(character); //получаем позицию ученика (начиная с 0)

            //начинаем распределение
            if (characterPosition < MathHelper.Round(characters.Count*0.1)) return ExamResult.First;
            // Cut-offs are fractions of the number of scored characters: with 10 they are 1, 9, 4
            // and 8, so position 0 is First, 9 Failure, 1-3 UpperSecond, 8 Third and 4-7
            // LowerSecond.
            if (characterPosition >= MathHelper.Round(characters.Count*0.9)) return ExamResult.Failure;
            if (characterPosition < MathHelper.Round(characters.Count*0.4))
                return ExamResult.UpperSecond;
            if (characterPosition >= MathHelper.Round(characters.Count*0.8)) return ExamResult.Third;
            return ExamResult.LowerSecond;
        }

        /// <summary>
        /// Возвращает наименьшее из значения результата экзамена при Distribution и Curve grade_sys
        /// </summary>
        private ExamResult HybridCurve(Character character, Dictionary<Character, int> examScores)
        {
            //нет оценки - так как не записали!
            if (!examScores.ContainsKey(character)) return ExamResult.Failure;

            // Same byte comparison as HybridDistribution, but keeps the smaller of the two grades.
            return (ExamResult) Math.Min((byte) Curve(character, examScores), (byte) Distribution(character, examScores));
        }


        /// <summary>
        /// Проверяет навык
        /// </summary>
        private ExamResult PassNotPass(Clazz clazz, AttributedActor character)
        {
            // Only the class skill level matters: level 5 or more is Pass, anything lower NotPass.
            int level = Repository.Game.SkillSystem.GetActorSkillLevel(character, clazz.ClassSkill);

            if (level >= 5) return ExamResult.Pass;
            else return ExamResult.NotPass;
        }

        /// <summary>
        /// Scores only characters not yet in the table, so passing the same table again leaves
        /// earlier results unrolled.
        /// </summary>
        private void Exam(Clazz clazz, IDictionary<Character, int> scores)
        {
            foreach (Character character in clazz.Characters)
            {
                if (!scores.ContainsKey(character))
                {
                    scores[character] = GetExamScore(clazz, character);
                }
            }
        }

        /// <summary>
        /// Builds a single-entry table: skill level times 10 minus an illness penalty of 10 minus
        /// Fitness (never below 0), with the total floored at 0.
        /// </summary>
        private Dictionary<Character, int> ExamSkill(Character character, Skill skill)
        {
            var examScores = new Dictionary<Character, int>();
            int ill = 0;
            if (character.IsIll)
            {
                // E.g. Fitness 4 gives a penalty of 6, while Fitness 10 or more gives none.
                ill = 10 - Repository.Game.CharacterSystem.GetValue(character, StatisticKey.Fitness);
                if (ill < 0) ill = 0;
            }
            int characterLevel = Repository.Game.SkillSystem.GetActorSkillLevel(character, skill);
            int result = characterLevel * 10;
            result -= ill;
            if (result < 0) result = 0;
            examScores[character] = result;
            return examScores;
        }

        /// <summary>
        /// Same fill-if-missing rule as the Exam helper, so rerunning a midterm day keeps the first
        /// scores.
        /// </summary>
        private void ExamMidterm(Clazz clazz, IDictionary<Character, int> scores)
        {
            foreach (Character character in clazz.Characters)
            {
                if (!scores.ContainsKey(character))
                {
                    scores[character] = GetMidtermExamScore(clazz, character);
                }
            }
        }

        /// <summary>
        /// Final exams use the same formula as midterms.
        /// </summary>
        private int GetExamScore(Clazz clazz, Character character)
        {
            return GetMidtermExamScore(clazz, character);
        }

        private int GetMidtermExamScore(Clazz clazz, Character character)
        {
            // One roll per skill level, each between studyLevel and 10 inclusive; e.g. level 3
            // with studyLevel 6 gives 18 to 30 before illness and extra credit, and level 0 leaves
            // only the extra credit.
            int characterLevel = Repository.Game.SkillSystem.GetActorSkillLevel(character, clazz.ClassSkill);
            int studyLevel = Repository.Game.ExamSystem.StudySystem.GetStudyLevel(character, clazz);
            int extraCredit = Repository.Game.ExamSystem.StudySystem.GetExtraCredit(character, clazz);
            int ill = 0;
            if (character.IsIll)
            {
                // The illness penalty scales with skill level and applies only when Fitness is
                // below 5; e.g. Fitness 2 at level 3 gives -9, while Fitness 5 or more gives 0.
                ill = (Repository.Game.CharacterSystem.GetValue(character, StatisticKey.Fitness) - 5)*characterLevel;
                if (ill > 0) ill = 0;
            }
            int result = 0;
            for (int i = 0; i < characterLevel; i++)
            {
                result += RandomGenerator.Next(studyLevel, 11);
            }
            result = result + ill + extraCredit;

            // Floors the total at 0; there is no upper cap.
            if (result < 0) result = 0;
            return result;
        }

        /// <summary>
        /// Returns 0 when the class has no table or the character has no entry, so unscored
        /// characters read as zero instead of throwing.
        /// </summary>
        private int Score(Clazz clazz, Character character, IDictionary<Clazz, Dictionary<Character, int>> scores)
        {
            if (!scores.ContainsKey(clazz))
            {
                return 0;
            }
            if (!scores[clazz].ContainsKey(character))
            {
                return 0;
            }
            return scores[clazz][character];
        }

        /// <summary>
        /// Orders characters by score descending by comparing y against x; it holds the given table
        /// by reference, and every compared character must be a key in it.
        /// </summary>
        [Serializable]
        private class CharacterScoreComparer : IComparer<Character>
        {
            private readonly Dictionary<Character, int> _dictionary;

            public CharacterScoreComparer(Dictionary<Character, int> dictionary)
            {
                _dictionary = dictionary;
            }

            public int Compare(Character x, Character y)
            {
                return _dictionary[y].CompareTo(_dictionary[x]);
            }
        }
    }
}
