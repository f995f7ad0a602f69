/*
 * Maps short type ids to freshly constructed game objects, returned as PersistEntity. One shared
 * helper is reached through Instance and created on first use. GetObjectEx checks its own switch
 * first. Ids of concrete types return a new default-constructed object, ids that name abstract
 * classes throw MemberAccessException, and every other id is passed to the base helper's
 * GetObjectEx.
 */
using Telmero.DateAndTime;
using Telmero.Favor;
using Telmero.Scheduler;
using Telmero.Statistic;
using Telmero.Vendetta;
using ContentModel;
using Telmero.Wrappers;
using Telmero.Ability;
using Telmero.Roll;
using Telmero.DateAndTime;
using Telmero.Scheduler;
using Telmero.Effects;
using ContentModel;
using Telmero.Statistic;
using Telmero.Reprimand;
using Telmero.Rimbal;
using Telmero.Prevent;
using Telmero.AI;
using Telmero.Resolving;
using Telmero.Astrology;
using System;
using Telmero.CombatAndDuel;
using Telmero.GameSystems;
using Telmero.Inventory;
using ContentModel;

namespace Telmero.Storage
{
    using EffectCondition = Telmero.Effects.EffectCondition;
    /// <summary>
    /// Extends the base helper's id table with game-side types; the base GetObjectEx stays the
    /// fallback for every id this class does not list.
    /// </summary>
    public class PersistEntityTypesGameHelper : PersistEntityTypesHelper
    {
        /// <summary>
        /// Typed as the base PersistEntityTypesHelper, so callers get the game table without naming
        /// this subclass.
        /// </summary>
        public static PersistEntityTypesHelper Instance
        {
            get
            {
                // The helper is built lazily: the first read of Instance stores a new
                // PersistEntityTypesGameHelper in _instance, and later reads return that same
                // object while the field stays non-null.
                if (_instance == null)
                {
                    _instance = new PersistEntityTypesGameHelper();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Each call for a handled concrete id returns a new object, never a cached one, so two
        /// calls with id 133 give two distinct ReferenceImpl instances. Each object comes from its
        /// parameterless constructor, so it carries only what that constructor sets.
        /// </summary>
        protected override PersistEntity GetObjectEx(short id)
        {
            // The ids are not contiguous: for example 123 to 129, 131 and 146 to 148 have no case
            // here and reach the base lookup below. Ids below 120, above 344 and negative values
            // of the short parameter also fall through.
            switch (id)
            {
                // Ids 120, 121, 130, 132, 164, 174 and 231 name abstract classes. They throw
                // MemberAccessException with the class named in the message rather than being
                // passed to the base lookup, so a request for one of them fails at once.
                case 120:
                    throw new MemberAccessException("Cannot create an instance of the abstaract class Telmero.Statistic.ExistenceCondition");
                case 121:
                    throw new MemberAccessException("Cannot create an instance of the abstaract class Telmero.Wrappers.WrapperBase");
                case 122:
                    // Id 122 is the first concrete case: GetObjectEx(122) returns a new EffectEx,
                    // and the base lookup is not reached.
                    return new EffectEx();
                case 130:
                    // Abstract Feedback types hold ids here too (130, and later 164 and 231).
                    // Reusing one of these ids for a concrete type means replacing its throw.
                    throw new MemberAccessException("Cannot create an instance of the abstaract class Telmero.Feedback.EffectExtendedInfo");
                case 132:
                    throw new MemberAccessException("Cannot create an instance of the abstaract class Telmero.Effects.EffectImpl");
                case 133:
                    return new ReferenceImpl();
                case 134:
                    return new PreventImpl();
                case 135:
                    return new EnchantImpl();
                case 136:
                    return new CombatImpl();
                case 137:
                    return new TimerBase();
                case 138:
                    return new GeneralTimer();
                case 139:
                    return new ClazzAbilityCondition();
                case 140:
                    return new AITableEx();
                case 141:
                    return new Curve();
                case 142:
                    return new ItemEx();
                case 143:
                    return new InformEffectEx();
                case 144:
                    // Context types are spread over several ids (144, 145, 182, 192, 270). Each id
                    // maps to one exact class, so the id alone decides which context class is
                    // built.
                    return new ExecutionContext();
                case 145:
                    return new EffectExecutionContext();
                case 149:
                    return new TransferImpl();
                case 150:
                    return new CompeteImpl();
                case 151:
                    return new ChargeCondition();
                case 152:
                    return new RemoveValueCondition();
                case 153:
                    return new CliqueAbilityCondition();
                case 154:
                    return new InformationLevelCondition();
                case 156:
                    return new DispelImpl();
                case 157:
                    return new AddImpl();
                case 158:
                    return new DurationCondition();
                case 159:
                    return new CombatCondition();
                case 160:
                    return new SetValueCondition();
                case 161:
                    // Types such as HallSession and TwoObjectKey share this table with effects and
                    // conditions; the switch treats every id the same way whatever kind of object
                    // it builds.
                    return new HallSession();
                case 162:
                    return new TwoObjectKey();
                case 163:
                    return new VendettaDescription();
                case 164:
                    // Id 164 throws for the abstract EffectSectionInfo, while 165 has no case and
                    // goes to the base lookup.
                    throw new MemberAccessException("Cannot create an instance of the abstaract class Telmero.Feedback.EffectSectionInfo");
                case 166:
                    return new InfinityDurationCondition();
                case 167:
                    return new PermanentDurationCondition();
                case 170:
                    return new FavorImpl();
                case 171:
                    return new ResearchImpl();
                case 172:
                    return new TimeBasePointer();
                case 173:
                    return new DuelTime();
                case 174:
                    // Id 174 is the abstract PrerequisiteWrapperBase, while PrerequisiteEx and
                    // PrerequisiteItemEx are built under 285 and 297.
                    throw new MemberAccessException("Cannot create an instance of the abstaract class Telmero.Wrappers.PrerequisiteWrapperBase");
                case 175:
                    return new ActionEx();
                case 176:
                    return new SpecialActionBaseEx();
                case 177:
                    return new DeusExMachinaSpecialActionEx();
                case 178:
                    return new SpecialActionDuelSaluteEx();
                case 179:
                    return new PhemeEffectEx();
                case 180:
                    return new RimbalPossession();
                case 181:
                    return new Study();
                case 182:
                    return new SpellExecutionContext();
                case 183:
                    return new ReferenceEffectEx();
                case 184:
                    return new CompeteEffectEx();
                case 186:
                    return new ReprimandImpl();
                case 187:
                    return new EndImpl();
                case 188:
                    return new ActionSchedulerItem() ;
                case 189:
                    return new SpellEx();
                case 190:
                    // Written as Inventory.Inventory because inside Telmero.Storage the bare name
                    // Inventory binds to the Telmero.Inventory namespace, not the class. The
                    // qualified form reaches the class inside that namespace.
                    return new Inventory.Inventory();
                case 191:
                    return new RimbalTeamPlay();
                case 192:
                    return new RollExecutionContext();
                // Id 193 has no case, so GetObjectEx(193) ends at the base call.
                case 194:
                    return new ReRollImpl();
                case 195:
                    return new AIOptionState();
                case 196:
                    return new SpecialActionDuelBreakCircleEx();
                case 197:
                    return new Stress();
                case 198:
                    return new RimbalTime();
                // Ids 199 and 200 are skipped, so ControlImpl sits at 201.
                case 201:
                    return new ControlImpl();
                case 202:
                    return new DuelType();
                case 203:
                    return new MasterSlaveKey();
                case 204:
                    return new SpecialActionAttendClassEx();
                case 205:
                    return new SpecialActionHallSessionsEx();
                case 206:
                    return new EffectResolvingInfo();
                case 207:
                    return new ArtificeEffectEx();
                case 208:
                    return new SpellCondition();
                case 209:
                    return new CombatEffectEx();
                case 210:
                    return new RivalsObserver();
                case 211:
                    return new StatisticFinalizer();
                case 212:
                    return new SetSkillStatisticFinalizer();
                case 214:
                    return new EmotionalStateCondition();
                case 215:
                    return new RemoveImpl();
                case 216:
                    return new PurchaseImpl();
                case 217:
                    return new AstrologyImpl();
                case 218:
                    // Each AI table variant keeps its own id (140, 218, 253); the id, not a shared
                    // base type, decides which class is built.
                    return new GoalAITableEx();
                case 219:
                    return new AbilityExistenceCondition();
                case 220:
                    return new ReprimandPart();
                case 221:
                    return new PhemeEx();
                case 222:
                    return new ModifyEffect();
                case 223:
                    return new BaseRollRule();
                case 224:
                    return new ReRollRollRule();
                case 225:
                    return new SymmetricTwoObjectKey();
                case 226:
                    return new SelectionItemResolveInfo();
                case 227:
                    return new SelectionRelationItemResolveInfo();
                case 228:
                    return new DeusExMachina();
                case 230:
                    return new Rival();
                case 231:
                    // Id 231, the abstract FeedbackInfo, is the last id that throws; every case
                    // after it returns an object.
                    throw new MemberAccessException("Cannot create an instance of the abstaract class Telmero.Feedback.FeedbackInfo");
                case 235:
                    return new StudyCondition();
                case 236:
                    return new RimbalImpl();
                case 237:
                    return new GiveImpl();
                case 238:
                    return new EvaluateImpl();
                case 239:
                    return new SubstitutionRollRule();
                case 240:
                    return new GambitEffectEx();
                case 241:
                    return new ResearchEffectEx();
                case 242:
                    return new PurchaseEffectEx();
                case 243:
                    return new AstrologyEffectEx();
                case 248:
                    return new FavorWay();
                case 249:
                    return new DamageImpl();
                case 250:
                    return new ArtificeImpl();
                case 251:
                    return new Duel();
                case 252:
                    return new GeneralTime();
                case 253:
                    return new VendettaAITableEx();
                case 254:
                    return new SpecialActionDuelEscapeEx();
                case 255:
                    return new SpecialActionDuelDefendEx();
                case 256:
                    return new SelectionPresenceItemResolveInfo();
                case 257:
                    return new RelationshipCondition();
                case 263:
                    return new ExpandImpl();
                case 264:
                    return new AIStateBag();
                case 265:
                    return new SpecialActionDuelPaceEx();
                case 266:
                    return new LocationCondition();
                case 267:
                    return new Detention();
                case 268:
                    return new AbsorbImpl();
                case 269:
                    return new FavorEffectEx();
                case 270:
                    return new AbilityExecutionContext();
                case 272:
                    return new MusicImpl();
                case 273:
                    return new ExploreImpl();
                case 274:
                    return new SpecialActionPraetextaCourtEx();
                case 275:
                    return new StoryContinuance();
                case 276:
                    return new EnchantEffectEx();
                case 277:
                    return new CollegeAbilityCondition();
                case 281:
                    return new SubstitutionImpl();
                case 282:
                    // EffectCondition here is the alias declared at the top of the namespace. The
                    // alias pins it to Telmero.Effects.EffectCondition, so the name does not
                    // resolve to a same-named type from another imported namespace.
                    return new EffectCondition();
                case 283:
                    return new ActionScheduleDay();
                case 284:
                    // Qualified for the same reason as Inventory.Inventory: Reprimand alone would
                    // name the Telmero.Reprimand namespace.
                    return new Reprimand.Reprimand();
                case 285:
                    return new PrerequisiteEx();
                case 286:
                    return new Palette();
                case 287:
                    return new RimbalGame();
                case 288:
                    return new GambitImpl();
                case 289:
                    return new DelayImpl();
                case 290:
                    return new RimbalTimer();
                case 291:
                    return new SpecialActionDetentionEx();
                case 292:
                    return new SpecialActionAttendDuelEx();
                case 293:
                    return new SpecialActionRestEx();
                case 294:
                    return new Relationship();
                case 295:
                    return new InventoryCondition();
                case 296:
                    return new PersistentCliqueAbilityCondition();
                case 297:
                    return new PrerequisiteItemEx();
                case 298:
                    return new RollRuleCondition();
                case 299:
                    return new BonusCondition();
                case 300:
                    return new RimbalAITeam();
                case 301:
                    return new RimbalEffectEx();
                case 305:
                    return new DisplayImpl();
                case 306:
                    return new DuelTimer();
                case 307:
                    return new SpecialActionUseAbilitySpellEx();
                case 308:
                    return new SpecialActionExamEx();
                case 309:
                    return new EntityStatistic();
                case 310:
                    return new RollResult();
                case 311:
                    return new RimbalTeam();
                case 313:
                    return new SetImpl();
                case 314:
                    return new InformImpl();
                case 315:
                    return new IncreaseImpl();
                case 316:
                    return new DeflectImpl();
                case 317:
                    return new AIGoalState();
                case 318:
                    return new ActorSkill();
                case 319:
                    return new RollEffectRelationEx();
                case 320:
                    return new AbilityEx();
                case 321:
                    return new RimbalExistenceCondition();
                case 325:
                    return new InitiateImpl();
                case 326:
                    return new EquipImpl();
                case 327:
                    return new DelayEffectCondition();
                case 328:
                    return new AIOptionSource();
                case 329:
                    return new BaseTwoObjectKey();
                case 330:
                    return new EffectTypeTwoObjectKey();
                case 331:
                    return new PreventSubject();
                case 332:
                    return new ClazzPerk();                               
                case 333:
                    return new ExploreEffectEx();
                case 334:
                    return new AddEffectEx();
                case 335:
                    return new ExpandEffectEx();
                case 336:
                    return new IncreaseEffectEx();
                case 337:
                    return new SetEffectEx();
                case 338:
                    return new SpecialActionPerksEffectsEx();
                case 339:
                    return new SpecialActionTrainEx();
                case 340:
                    return new SpecialEmotionActionEx();
                case 341:
                    return new AstrologyEffectCondition();
                case 342:
                    return new PhaseSlotItem();
                case 343:
                    return new PhaseCompoundSlotItem();
                // Id 344 is the highest id handled here. A new game type needs an id not used in
                // this switch, and C# rejects a duplicate case label at compile time.
                case 344:
                    return new Slot();
            }

            // Every id without a case, such as 146 or 345, returns whatever the base helper's
            // GetObjectEx gives for it; this class adds no handling of its own for those ids.
            return base.GetObjectEx(id);
        }
    }
}
