/*
 * Renders a clique as a flow document. The header is the clique's capitalized name. It is followed
 * by its members sorted by name with each one's relationship level toward the player, the patrol
 * bonus and members' clique abilities when it is the player's own clique, and a list of the other
 * cliques with their patrol values. The document is rebuilt from scratch on Initialize, on
 * ChangeFontSize and on the UpdateClique command, and each rebuild reads the game repository
 * afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Telmero.Core.Data;
using Telmero.Core.Interfaces;
using Telmero.Rimbal;
using Telmero.Common.View;
using Telmero.UI.Controls;
using Telmero.DateAndTime;
using Telmero.Scheduler;
using Telmero.Storage;
using Telmero.Common.Commands;
using ContentModel;
using Telmero.UI.Utilities;
using Common;

namespace Telmero.UI.Views.Clique
{
    /// <summary>
    /// Interaction logic for Clique.xaml
    /// </summary>
    public partial class Clique : UserControl, IContentView, IFontFormatter
    {
        /// <summary>
        /// Null means the view has no clique, which produces a headerless document that only
        /// invites making friends.
        /// </summary>
        private ContentModel.Clique _clique;
        public Clique()
        {
            InitializeComponent();
        }

        #region IContentView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.Clique; }
        }

        /// <summary>
        /// No view state is kept, and assignments are ignored.
        /// </summary>
        public IViewState ViewState
        {
            get { return null; }
            set { }
        }

        public double VerticalOffset
        {
            get
            {
                return _viewer.VerticalOffset;
            }
            set
            {
                _viewer.VerticalOffset = value;
            }
        }

        #endregion

        #region IView Members

        public void Process(IView source, Telmero.Common.Commands.ICommand command)
        {
            switch (command.CommandKey)
            {
                // Only UpdateClique is handled. Every other command is ignored.
                case CommandEnum.UpdateClique:
                    this.Update();
                    break;
            }
        }

        #endregion

        private void Update()
        {
            // Uses the configured font size, so a size passed to ChangeFontSize lasts only until
            // the next plain Update.
            Update(SystemVariables.AppConfiguration.FontFormat.FontSize);
        }
        
        private void Update(Int32 size)
        {
            FlowDocumentHelper documentHelper = new FlowDocumentHelper(this,size);
            if (_clique == null)
            {
                headerRun.Text = null;
                header.Visibility = Visibility.Hidden;
                AddMakeFriendsInfo(documentHelper);
                _viewer.Document = documentHelper.Document;
            }
            else
            {
                header.Visibility = Visibility.Visible;
                // Upper-cases the first letter only, so "jocks" becomes "Jocks". An empty
                // GameDisplayName makes Substring(0, 1) throw ArgumentOutOfRangeException.
                headerRun.Text = _clique.GameDisplayName.Substring(0, 1).ToUpper() + _clique.GameDisplayName.Substring(1);
                // An empty member list returns false and falls back to the make-friends text.
                if (!AddCharactersInfo(documentHelper))
                {
                    AddMakeFriendsInfo(documentHelper);
                }
                // Reference comparison with the player's clique object.
                if (_clique == Repository.Game.SystemObjects.Player.Clique)
                {
                    AddPatrolBonusInfo(documentHelper);
                }
            }
            // The other-cliques section is added whether or not a clique is set.
            AddOtherCliquesInfo(documentHelper);
            documentHelper.AddBodyText("");
            _viewer.Document = documentHelper.Document;
        }

        private void AddMakeFriendsInfo(FlowDocumentHelper documentHelper)
        {
            documentHelper.AddBodyText("Make Some Friends!");
        }

        private void AddPatrolBonusInfo(FlowDocumentHelper documentHelper)
        {
            // Shows the value of GetPatrolSkillMalus under the label "Patrol bonus:".
            documentHelper.AddParameter("Patrol bonus:", Repository.Game.CliqueSystem.GetPatrolSkillMalus(_clique).ToString(),null,null);
        }

        private Boolean AddCharactersInfo(FlowDocumentHelper documentHelper)
        {
            // ToList makes a separate list, so the sort below does not reorder the clique's own
            // collection.
            List<Character> characters = _clique.Characters.ToList();
            if (characters.Count == 0)
                return false;
            characters.Sort(CompareEntities);
            foreach (Character character in characters)
            {
                // Reads the level of the character toward the player, in that argument order.
                Int32 relationship = Repository.Game.RelationshipSystem.GetRelationshipLevel(character, Repository.Game.SystemObjects.Player);
                documentHelper.AddParameter(character.GameDisplayName, relationship.ToString(), character, null);
                // Ability links appear only for the player's own clique, and only for Student
                // members that have a BaseCliqueAbility.
                if (_clique == Repository.Game.SystemObjects.Player.Clique && character is Student && (character as Student).BaseCliqueAbility != null)
                {
                    Student student = character as Student;
                    documentHelper.AddLink(student.BaseCliqueAbility.GameDisplayName, student.BaseCliqueAbility);
                }
            }
            return true;
        }

         

        /// <summary>
        /// Culture-sensitive, case-sensitive comparison of display names, used for both members and
        /// cliques.
        /// </summary>
        private Int32 CompareEntities(PersistEntity x, PersistEntity y)
        {
            return String.Compare(x.GameDisplayName , y.GameDisplayName);
        }

        private void AddOtherCliquesInfo(FlowDocumentHelper documentHelper)
        {
            documentHelper.AddHeader("Other Cliques");
            List<ContentModel.Clique> cliques = CreateCliqueList();
            foreach (ContentModel.Clique clique in cliques)
            {
                Int32 result = Repository.Game.CliqueSystem.GetPatrolSkillMalus(clique);
                documentHelper.AddParameter(clique.GameDisplayName.Substring(0, 1).ToUpper() + clique.GameDisplayName.Substring(1), result.ToString(),clique,null);

            }
        }

        /// <summary>
        /// Leaves out the clique on display, sorts the rest by name and moves the player's clique
        /// to the front. For example, with cliques A, B, C and the player's P while B is shown,
        /// sorting gives A, C, P and the result is P, A, C. When the player's own clique is shown,
        /// the list stays purely alphabetical.
        /// </summary>
        private List<ContentModel.Clique> CreateCliqueList()
        {
            List<ContentModel.Clique> result = new List<ContentModel.Clique>();
            ContentModel.Clique playerClique = null;
            foreach (ContentModel.Clique clique in Repository.Game.CliqueSystem.Cliques)
            {
                if (clique != _clique)
                {
                    if (clique == Repository.Game.SystemObjects.Player.Clique)
                    {
                        playerClique = clique;
                    }
                    result.Add(clique);
                }
            }
            result.Sort(CompareEntities);
            if (playerClique != null)
            {
                result.Remove(playerClique);
                result.Insert(0, playerClique);

            }
            return result;
        }

        #region IFontFormatter Members

        public void Initialize(ICommandParam param)
        {
            // A null parameter leaves the view untouched. A parameter that is not a CliqueParam
            // makes the cast throw InvalidCastException.
            if (param != null)
            {
                _clique = ((CliqueParam)param).Clique;
                Update();
            }
        }

        public void ChangeFontSize(int size)
        {
            // Rebuilds at the given size without saving it.
            Update(size);
        }

        #endregion
    }
}
