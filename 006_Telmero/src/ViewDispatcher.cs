/*
 * Maps each ViewIdentity to a view object through a process-wide singleton. GetView creates a view
 * through CreateView on first request and caches it by identity, so later requests return the same
 * instance. Inventory is the exception: it is built anew on every request. Several identities map
 * to the same view type, but each identity gets and caches its own instance. An identity with no
 * case in CreateView makes GetView throw.
 */
using System;
using System.Collections.Generic;
using Telmero.Common.View;
using Telmero.Core;
using Telmero.UI.Views;
using Telmero.UI.Views.Wizard;
using Telmero.Common.Commands;
using Telmero.Common;
using Telmero.UI.Views.Duel;
using Telmero.UI.Views.Storyline;

namespace Telmero
{
    public class ViewDispatcher:IViewDispatcher
    {

        static ViewDispatcher _instance;
        public static ViewDispatcher Instance
        {
            get
            {
                // Locking on the type means that when threads first access Instance at the same
                // time, only one dispatcher is created.
                lock (typeof(ViewDispatcher))
                {
                    if (_instance == null)
                    {
                        _instance = new ViewDispatcher();
                    }
                 }
                return _instance;
            }
        }

        /// <summary>
        /// Holds one cached view per identity; entries are added by GetView and never removed.
        /// </summary>
        private readonly Dictionary<ViewIdentity,IView> _views = new Dictionary<ViewIdentity,IView>();

        public IView GetView(ViewIdentity viewIdentity)
        {
            // Lookup is by identity rather than view type, so identities that share a type still
            // each create their own instance on first request.
            if (!_views.ContainsKey(viewIdentity))
            {
                IView view = CreateView(viewIdentity);
                // CreateView returns null only for identities it has no case for, and GetView
                // turns that into an exception that names the identity.
                if (view == null)
                {
                    throw new Exception(string.Format("Could not to instance the view[{0}]",viewIdentity));
                }
                // Inventory skips the cache, so every request gets a new Inventory and no state
                // carries over between uses.
                if (viewIdentity == ViewIdentity.Inventory)
                {
                    return view;
                }
                // From here on, every later GetView call for this identity returns this same
                // object, with whatever state it already has.
                _views[viewIdentity] = view;
            }
            return _views[viewIdentity];
        }

        public IView CentralView
        {
            get;
            set;
        }

        /// <summary>
        /// Maps an identity to a new view object and caches nothing; GetView alone decides what is
        /// kept.
        /// </summary>
        private static IView CreateView(ViewIdentity viewIdentity)
        {
            switch (viewIdentity)
            {
                case ViewIdentity.Welcome:
                    return new WelcomeContainer();
                case ViewIdentity.CreateGame:
                    return new CreateGameContainer();
                case ViewIdentity.Creation:
                    return new PlayerWizardContainer();
                // Each wizard step shares its view type with a second identity, for example
                // Wizard1 and NameGreeting both give PlayerStep1, though GetView keeps them as
                // separate instances.
                case ViewIdentity.Wizard1:
                case ViewIdentity.NameGreeting:
                    return new PlayerStep1();
                case ViewIdentity.Wizard2:
                case ViewIdentity.Home:
                    return new PlayerStep2();
                case ViewIdentity.Wizard3:
                case ViewIdentity.Allegation:
                    return new PlayerStep3();
                case ViewIdentity.Wizard4:
                case ViewIdentity.Summary:
                    return new PlayerStep4();
                case ViewIdentity.Wizard5:
                case ViewIdentity.Conclusion:
                    return new PlayerStep5();
                // Root gives the MainContainer that MainWindow initialises for each game start.
                case ViewIdentity.Root:
                    return new MainContainer();
                case ViewIdentity.Scheduler:
                case ViewIdentity.Project:
                    return new UI.Views.Scheduler.Scheduler();
                case ViewIdentity.CharacterControlScheduler:
                case ViewIdentity.Map:
                    return new Telmero.UI.Views.CharacterControlScheduler.CharacterControlScheduler();
                case ViewIdentity.Story:
                    return new UI.Views.Storyline.Storyline();
                case ViewIdentity.Menu:
                    return new UI.Views.Menu.Menu();
                case ViewIdentity.EntityInformation:
                case ViewIdentity.RightPanel_EntityInformation:
                    return new UI.Views.EntityInformation.EntityInformation();
                case ViewIdentity.Relations:
                    return new UI.Views.Relations.Relations();
                case ViewIdentity.Familar:
                    return new UI.Views.Familar.Familar();
                case ViewIdentity.Lore:
                    return new UI.Views.Lore.Lore();
                case ViewIdentity.Clique:
                    return new UI.Views.Clique.Clique();

                // Three identities, plus EntityBaseInformation below, all create
                // ActionEntityBaseInformation, each cached apart under its own key.
                case ViewIdentity.EntityActionBaseInformation:
                case ViewIdentity.RightPanel_Action:
                case ViewIdentity.RightPanel_Spell:
                    return new UI.Views.Information.ActionEntityBaseInformation.ActionEntityBaseInformation();
                case ViewIdentity.LocationInformation:
                case ViewIdentity.RightPanel_Location:
                    return new UI.Views.Information.LocationInformation.LocationInformation();
                case ViewIdentity.EntityBaseInformation:
                    return new UI.Views.Information.ActionEntityBaseInformation.ActionEntityBaseInformation();
                case ViewIdentity.CharacterInformation:
                case ViewIdentity.RightPanel_Characters:
                    return new UI.Views.Information.CharacterInformation.CharacterInformation();
                case ViewIdentity.InstructInformation:
                case ViewIdentity.RightPanel_Instructors:
                    return new UI.Views.Information.InstructorInformation.InstructorInformation();
                case ViewIdentity.ItemInformation:
                case ViewIdentity.RightPanel_Inventories:
                    return new UI.Views.Information.ItemInformation.ItemInformation();
                case ViewIdentity.MonsterInformation:
                case ViewIdentity.RightPanel_Monsters:
                    return new UI.Views.Information.MonsterInformation.MonsterInformation();
                case ViewIdentity.PhemeInformation:
                case ViewIdentity.RightPanel_Information:
                    return new UI.Views.Information.PhemeInformation.PhemeInformation();
                // The only identity GetView does not cache, so this constructor runs on each
                // request.
                case ViewIdentity.Inventory:
                    return new UI.Views.Inventory.Inventory();
                case ViewIdentity.Shop:
                    return new UI.Views.Shop.Shop();
                case ViewIdentity.Duel:
                    return new UI.Views.Duel.Duel();
                case ViewIdentity.DuelFeedback:
                    return new UI.Views.Duel.DuelFeedback();
                case ViewIdentity.Feedback:
                    return new UI.Views.Feedback.FeedbackControl();
                case ViewIdentity.Confirmation:
                    return new UI.Views.Confirmation.ConfirmationControl();

                case ViewIdentity.EmotionInformation:
                case ViewIdentity.RightPanel_Emotion:
                    return new UI.Views.Information.EmotionInformation.EmotionInformation();
                case ViewIdentity.SkillInformation:
                    return new UI.Views.Information.SkillInformation.SkillInformation();
            }
            // Reached for any identity not listed above, which makes GetView throw.
            return null;
        }
    }
}
