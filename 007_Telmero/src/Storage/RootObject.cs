/*
 * Holds the game's whole state as one serializable root: a RootDB reference, a GameInfo, a logic
 * version and one field per game system. Each system is exposed through a plain get/set property
 * with no checks, so every system must be assigned before other code reads it. NowDateTime
 * forwards to the date-and-time system and keeps no copy of its own. GetAllSystems gathers the
 * systems into one array for callers that work on them as a group. Two query methods read skill
 * values from the statistic system for a student found in the RootDB or the Repository.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Linq;
using System.Text;
using RepositoryCache;
using ContentModel;
using Telmero.GameSystems;
using Telmero.DateAndTime;
using Telmero.AI;
using Telmero.Scheduler;
using Telmero.Allowance;

namespace Telmero.Storage
{
	/// <summary>
	/// [Serializable] makes the runtime serializers write every field, including each system and
	/// the backing field of Info, so each type held here must itself be serializable for the root
	/// to be saved.
	/// </summary>
	[Serializable]
	public class RootObject
	{
		/// <summary>
		/// Object database that GetSkillsCount uses to fetch an object by Guid; it is not part of
		/// the array that GetAllSystems returns.
		/// </summary>
		private RootDB _rootDB;
		private ActionScheduler _scheduler;
		private ActionSystem _action;
		private AbilitySystem _ability;
		private AllowanceSystem _allowance;
		private ArtificingSystem _artificing;
		private AstrologySystem _astrology;
		private CharacterCreationSystem _characterCreation;
		private CharacterSystem _character;
		private ChargeSystem _charge;
		private ClazzSystem _clazz;
		private CliqueSystem _clique;
		private CombatSystem _combat;
		private CompeteSystem _compete;
		private DateAndTimeSystem _dateAndTime;
		private DeusExMachinaSystem _deusExMachina;
		private DuelSystem _duel;
		private EffectSystem _effect;
		private EnchantSystem _enchant;
		private EmotionSystem _emotion;
		private ExamSystem _exam;
		private FamiliarSystem _familiar;
		private FavorSystem _favor;
		private FeedbackSystem _feedback;
		private GiftSystem _gift;
		private GraduationSystem _graduation;
		private InformationSystem _information;
		private InventorySystem _inventory;
		private LockSystem _lock;
		private MonsterSystem _monster;
		private PrerequisiteSystem _prerequisite;
		private PreventSystem _prevent;
		private PurchaseSystem _purchase;
		private SpellSystem _spell;
		private StatisticSystem _statistic;
		private StressSystem _stress;
		private StorySystem _story;
		private SystemObjects _systemObjects;
		private SkillSystem _skill;
		private RimbalSystem _rimbal;
		private RelationshipSystem _relationship;
		private ReprimandSystem _reprimand;
		private ResearchSystem _research;
		private RollSystem _roll;
		private VendettaSystem _vendetta;
		private VisitSystem _visit;
		private WeatherSystem _weather;
        private ResolvingSystem _resolving;
        private AISystem _ai;
		private System.Version _gameLogicVersion = new System.Version(1, 0, 8, 1);
        /// <summary>
        /// Auto-property, so it starts null and nothing in this class assigns it.
        /// </summary>
        public GameInfo Info { get; set; }

		public System.Version GameLogicVersion
		{
			get { return _gameLogicVersion; }
			set
			{
				_gameLogicVersion = value;
			}
		}

		/// <summary>
		/// Both accessors go straight to the date-and-time system's CurrentDateTime, so
		/// DateAndTimeSystem must be set first or any access throws NullReferenceException.
		/// </summary>
		public GeneralTime NowDateTime
		{
			get
			{
				return _dateAndTime.CurrentDateTime;
			}
			set
			{
				_dateAndTime.CurrentDateTime = value;
			}
		}

		/// <summary>
		/// This setter and the system setters below assign without checks, so null can be stored,
		/// and replacing a system here leaves any other object holding the old instance unchanged.
		/// </summary>
		public RootDB RootDB
		{
			get { return _rootDB; }
			set { _rootDB = value; }
		}

        public ResolvingSystem ResolvingSystem
        {
            get { return _resolving; }
            set { _resolving = value; }
        }

        public WeatherSystem WeatherSystem
        {
            get { return _weather; }
            set { _weather = value; }
        }

        public ActionScheduler ActionScheduler
		{
			get { return _scheduler; }
			set { _scheduler = value; }
		}


		public ActionSystem ActionSystem
		{
			get { return _action; }
			set { _action = value; }
		}

		public AbilitySystem AbilitySystem
		{
			get { return _ability; }
			set { _ability = value; }
		}

        public AllowanceSystem AllowanceSystem
        {
            get { return _allowance; }
            set { _allowance = value; }
        }

		public AstrologySystem AstrologySystem
		{
			get { return _astrology; }
			set { _astrology = value; }
		}

		public CharacterCreationSystem CharacterCreationSystem
		{
			get { return _characterCreation; }
			set { _characterCreation = value; }
		}

		public CharacterSystem CharacterSystem
		{
			get { return _character; }
			set { _character = value; }
		}

		public CliqueSystem CliqueSystem
		{
			get { return _clique; }
			set { _clique = value; }
		}

		public CombatSystem CombatSystem
		{
			get { return _combat; }
			set { _combat = value; }
		}

		public DateAndTimeSystem DateAndTimeSystem
		{
			get { return _dateAndTime; }
			set { _dateAndTime = value; }
		}

		public DeusExMachinaSystem DeusExMachinaSystem
		{
			get { return _deusExMachina; }
			set { _deusExMachina = value; }
		}

		public DuelSystem DuelSystem
		{
			get { return _duel; }
			set { _duel = value; }
		}

		public EffectSystem EffectSystem
		{
			get { return _effect; }
			set { _effect = value; }
		}

		public FamiliarSystem FamiliarSystem
		{
			get { return _familiar; }
			set { _familiar = value; }
		}

		public FeedbackSystem FeedbackSystem
		{
			get { return _feedback; }
			set { _feedback = value; }
		}

		public SpellSystem SpellSystem
		{
			get { return _spell; }
			set { _spell = value; }
		}

		public PrerequisiteSystem PrerequisiteSystem
		{
			get { return _prerequisite; }
			set { _prerequisite = value; }
		}

		public InventorySystem InventorySystem
		{
			get { return _inventory; }
			set { _inventory = value; }
		}

		public SkillSystem SkillSystem
		{
			get { return _skill; }
			set { _skill = value; }
		}

		public PurchaseSystem PurchaseSystem
		{
			get { return _purchase; }
			set { _purchase = value; }
		}

		public PreventSystem PreventSystem
		{
			get { return _prevent; }
			set { _prevent = value; }
		}

		public StorySystem StorySystem
		{
			get { return _story; }
			set { _story = value; }
		}

		public InformationSystem InformationSystem
		{
			get { return _information; }
			set { _information = value; }
		}

		public StatisticSystem StatisticSystem
		{
			get { return _statistic; }
			set { _statistic = value; }
		}

		public SystemObjects SystemObjects
		{
			get { return _systemObjects; }
			set { _systemObjects = value; }
		}

		public LockSystem LockSystem
		{
			get { return _lock; }
			set { _lock = value; }
		}

		public MonsterSystem MonsterSystem
		{
			get { return _monster; }
			set { _monster = value; }
		}

		public VendettaSystem VendettaSystem
		{
			get { return _vendetta; }
			set { _vendetta = value; }
		}

		public VisitSystem VisitSystem
		{
			get { return _visit; }
			set { _visit = value; }
		}

		public RimbalSystem RimbalSystem
		{
			get { return _rimbal; }
			set { _rimbal = value; }
		}

		public RelationshipSystem RelationshipSystem
		{
			get { return _relationship; }
			set { _relationship = value; }
		}

		public ReprimandSystem ReprimandSystem
		{
			get { return _reprimand; }
			set { _reprimand = value; }
		}

		public ResearchSystem ResearchSystem
		{
			get { return _research; }
			set { _research = value; }
		}

		public ExamSystem ExamSystem
		{
			get { return _exam; }
			set { _exam = value; }
		}

		public GiftSystem GiftSystem
		{
			get { return _gift; }
			set { _gift = value; }
		}

		public RollSystem RollSystem
		{
			get { return _roll; }
			set { _roll = value; }
		}

		public StressSystem StressSystem
		{
			get { return _stress; }
			set { _stress = value; }
		}

		public FavorSystem FavorSystem
		{
			get { return _favor; }
			set { _favor = value; }
		}

		public CompeteSystem CompeteSystem
		{
			get { return _compete; }
			set { _compete = value; }
		}
		/// <summary>
		/// The artificing system.
		/// </summary>
		public ArtificingSystem ArtificingSystem
		{
			get { return _artificing; }
			set { _artificing = value; }
		}

		/// <summary>
		/// The enchant system.
		/// </summary>
		public EnchantSystem EnchantSystem
		{
			get { return _enchant; }
			set { _enchant = value; }
		}

		public ChargeSystem ChargeSystem
		{
			get { return _charge; }
			set { _charge = value; }
		}

		public EmotionSystem EmotionSystem
		{
			get { return _emotion; }
			set { _emotion = value; }
		}

		public GraduationSystem GraduationSystem
		{
			get { return _graduation; }
			set { _graduation = value; }
		}

		public ClazzSystem ClazzSystem
		{
			get { return _clazz; }
			set { _clazz = value; }
		}

        public AISystem AISystem
        {
            get { return _ai; }
            set { _ai = value; }
        }

		/// <summary>
		/// Returns all systems.
		/// </summary>
		/// <returns>All systems.</returns>
		public BaseSystem[] GetAllSystems()
		{
			// A fresh list is built on each call, so callers get a new array, and replacing an
			// element in it does not change the fields.
			List<BaseSystem> systems = new List<BaseSystem>();
			// Adds 48 entries in the same order as the field declarations, leaving out RootDB; the
			// scheduler and SystemObjects are included as BaseSystem too, and an unset field is
			// added as a null entry, so the length stays 48.
			systems.Add(_scheduler);
			systems.Add(_action);
			systems.Add(_ability);
			systems.Add(_allowance);
			systems.Add(_artificing);
			systems.Add(_astrology);
			systems.Add(_characterCreation);
			systems.Add(_character);
			systems.Add(_charge);
			systems.Add(_clazz);
			systems.Add(_clique);
			systems.Add(_combat);
			systems.Add(_compete);
			systems.Add(_dateAndTime);
			systems.Add(_deusExMachina);
			systems.Add(_duel);
			systems.Add(_effect);
			systems.Add(_enchant);
			systems.Add(_emotion);
			systems.Add(_exam);
			systems.Add(_familiar);
			systems.Add(_favor);
			systems.Add(_feedback);
			systems.Add(_gift);
			systems.Add(_graduation);
			systems.Add(_information);
			systems.Add(_inventory);
			systems.Add(_lock);
			systems.Add(_monster);
			systems.Add(_prerequisite);
			systems.Add(_prevent);
			systems.Add(_purchase);
			systems.Add(_spell);
			systems.Add(_statistic);
			systems.Add(_stress);
			systems.Add(_story);
			systems.Add(_systemObjects);
			systems.Add(_skill);
			systems.Add(_rimbal);
			systems.Add(_relationship);
			systems.Add(_reprimand);
			systems.Add(_research);
			systems.Add(_roll);
			systems.Add(_vendetta);
			systems.Add(_visit);
			systems.Add(_weather);
			systems.Add(_resolving);
            systems.Add(_ai);

			return systems.ToArray();
		}

        public int GetSkillsCount()
        {
            // Reads one fixed object from the RootDB by Guid; the 'as' cast gives null, rather
            // than throwing, when that object is not a Student.
            Student c = _rootDB.GetObject(new Guid("631a51b7-6b47-48c6-bbc6-495080411468")) as Student;
            // Counts every value stored under the Skills key, whatever its type, whereas
            // GetStudentSkills keeps only ActorSkill values.
            return _statistic.GetEntityStatistic(c).GetValues(Statistic.StatisticKey.Skills).Count;
        }
        
        /// <summary>
        /// Builds a text listing of a student's skills grouped by parent skill, searching the
        /// Repository's Student list instead of the RootDB; matching is exact and case-sensitive on
        /// both names, and when several students share them the first in the list wins.
        /// </summary>
        public string GetStudentSkills(string firstName, string surname)
        {
            // The student is looked up by the given first name and surname.
            Student pe = Repository.GetList(typeof(Student)).OfType<Student>().FirstOrDefault(p => p.FirstName == firstName && p.Surname == surname);

            // Null here means no student has these names.
            if (pe == null)
            {
                // For firstName "X" and surname "Y" this returns "Student 'X Y' not found", a
                // plain string like the success result, so callers can tell the two apart only by
                // its text.
                return string.Format("Student '{0}' not found", firstName + " " + surname);
            }

            // The Skills values may hold objects of other types, which the query below drops
            // through OfType.
            Statistic.EntityStatistic st = _statistic.GetEntityStatistic(pe);
            // Groups each ActorSkill by the Parent of its skill, in the order parents first
            // appear; the query is deferred and runs only when the foreach below enumerates it.
            var activeStudentSkills = from skill in st.GetValues(Statistic.StatisticKey.Skills).OfType<ActorSkill>()
                                      group skill by skill.Skill.Parent;

            StringBuilder s = new StringBuilder();

            foreach (var group in activeStudentSkills)
            {
                // Skills whose parent is null form their own group and are skipped here, so skills
                // with no parent never appear in the output.
                if (group.Key != null)
                {
                    s.AppendFormat("Skill: {0}\n", group.Key.Name);
                    foreach (var innerSkill in group)
                    {
                        // Each line is tab-indented under its parent; for example, a sub-skill
                        // named Fire at level 3 gives a tab, then "Sub-Skill: Fire - [3]", then a
                        // newline.
                        s.AppendFormat("\tSub-Skill: {0} - [{1}]\n", innerSkill.Skill.Name, innerSkill.Level);
                    }
                }
            }

            // Returns an empty string when the student has no ActorSkill with a parent, which
            // differs from the not-found message.
            return s.ToString();
        }

	}
}
