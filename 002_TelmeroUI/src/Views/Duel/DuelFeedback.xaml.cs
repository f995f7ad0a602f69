/*
 * Shows the result of a duel or combat in a flow document, either as turn feedback or as an end
 * message. Initialize must run first, because the Loaded handler reads the end flag, duel and
 * winner that it stores. On load the location name and opponent portrait are set, and then the
 * document is built. Turn feedback comes from the feedback system's XML through the nested
 * formatter. End screens use fixed messages and add a finish-mode choice when the player won a
 * duel. The validate button leaves the feedback view and then either reopens the combat buttons or
 * applies the chosen finish mode to the duel.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.CombatAndDuel;
using Telmero.Feedback;
using Telmero.Storage;
using Telmero.UI.Controls;
using TextBlock = System.Windows.Controls.TextBlock;
using Telmero.UI.Utilities;
using ContentModel;

namespace Telmero.UI.Views.Duel
{
  public partial class DuelFeedback : UserControl, IView
  {
    /// <summary>
    /// Turns feedback XML into a flow document. Text and Subtext elements under the player and
    /// rival sections become styled paragraphs, their text nodes become runs, and Link elements
    /// become entity links. Styles are fetched through the converter given to the constructor,
    /// which the view supplies as its FindResource.
    /// </summary>
    private class FlowDocumentFormater
    {

      private const string TextTagName = "Text";
      private const string SubtextTagName = "Subtext";
      private const string LinkTagName = "Link";

      private Converter<object, object> getResourceMethod;

      public FlowDocumentFormater(Converter<object, object> getResourceMethod)
      {
        this.getResourceMethod = getResourceMethod;
      }

      /// <summary>
      /// Player paragraphs come before rival ones, and only the first Player element and the first
      /// Rival element anywhere in the document are used.
      /// </summary>
      public FlowDocument CreateFromMetaXml(System.Xml.XmlDocument metaXml)
      {
        FlowDocument flowDocument = new FlowDocument();

        System.Xml.XmlElement player = metaXml.SelectSingleNode("//Player") as System.Xml.XmlElement;
        AddChildTextTags(flowDocument, flowDocument.Blocks, player);

        System.Xml.XmlElement challenged = metaXml.SelectSingleNode("//Rival") as System.Xml.XmlElement;
        AddChildTextTags(flowDocument, flowDocument.Blocks, challenged);

        return flowDocument;
      }

      private void AddChildTextTags(FlowDocument flowDocument, BlockCollection blocksContainer, System.Xml.XmlElement tag)
      {
        // The union query returns Text and Subtext elements at any depth in document order, so the
        // paragraphs keep the order they have in the XML.
        foreach (System.Xml.XmlElement textTag in tag.SelectNodes(String.Format(".//{0} | .//{1}", TextTagName, SubtextTagName)))
        {
          Paragraph paragraph = new Paragraph();

          paragraph.Style = getResourceMethod("BodyFeedback") as System.Windows.Style;

          // Text elements get the BodyFeedback style and Subtext elements get SubBodyFeedback.
          switch (textTag.Name)
          {
            case TextTagName:
              paragraph.Style = getResourceMethod("BodyFeedback") as System.Windows.Style;
              break;
            case SubtextTagName:
              paragraph.Style = getResourceMethod("SubBodyFeedback") as System.Windows.Style;
              break;
          }

          // The paragraph is added to the document before its inlines are filled, so it is already
          // in place when links are created for it.
          blocksContainer.Add(paragraph);

          FormatTextTag(flowDocument, paragraph, textTag);
        }
      }

      /// <summary>
      /// Only direct children are read. Text nodes are appended as plain runs and Link elements as
      /// links, while any other element is skipped together with its text.
      /// </summary>
      private void FormatTextTag(FlowDocument flowDocument, Paragraph paragraph, System.Xml.XmlElement textTag)
      {
        foreach (System.Xml.XmlNode child in textTag.ChildNodes)
        {
          if (child.NodeType == System.Xml.XmlNodeType.Text)
          {
            paragraph.Inlines.Add(child.Value);
          }
          else if (child as System.Xml.XmlElement != null)
          {
            System.Xml.XmlElement childElement = child as System.Xml.XmlElement;
            switch (childElement.Name)
            {
              case LinkTagName:
                AddLink(flowDocument, paragraph, childElement);
                break;
            }
          }
        }
      }

      /// <summary>
      /// The Link's inner text is a GUID string that is resolved through the repository. The link
      /// shows the entity's display name and carries the entity itself.
      /// </summary>
      private static void AddLink(FlowDocument flowDocument, Paragraph paragraph, System.Xml.XmlElement linkTag)
      {
        PersistEntity linkedEntity = Repository.GetObjectByStringGuid(linkTag.InnerText);
        FlowDocumentHelper documentHelper = new FlowDocumentHelper(flowDocument, null);
        documentHelper.AddLink(linkedEntity.GameDisplayName, linkedEntity, paragraph);
      }
    }
    #region fields
    /// <summary>
    /// True when the command asked to end the duel or combat, which switches the load handler from
    /// turn feedback to an end screen.
    /// </summary>
    private bool _isEnded;
    /// <summary>
    /// Null means a plain combat rather than a duel.
    /// </summary>
    private Telmero.CombatAndDuel.Duel _duel;
    private AttributedActor _winner;
    /// <summary>
    /// Defaults to KeepSilent, the enum's first member, and is updated by the radio buttons of the
    /// finish choice.
    /// </summary>
    private FinishMode _finishMode;
    #endregion

    public DuelFeedback()
    {
      InitializeComponent();
    }

    public ViewIdentity ViewIdentity
    {
      get { return ViewIdentity.DuelFeedback; }
    }

    /// <summary>
    /// No state is kept: the getter returns null and assignments are ignored.
    /// </summary>
    public IViewState ViewState
    {
      get { return null; }
      set
      {}
    }

    /// <summary>
    /// Always 0, and assignments are ignored.
    /// </summary>
    public double VerticalOffset
    {
      get { return 0d; }
      set {}
    }

    /// <summary>
    /// Only a CommandParam is read, from its EndDuel, Duel and WinnerDuel values. Any other
    /// parameter leaves the fields at false and null, which the load handler treats as turn
    /// feedback for a plain combat.
    /// </summary>
    public void Initialize(Telmero.Common.Commands.ICommandParam param)
    {
      if (param is CommandParam)
      {
        this._isEnded = ((CommandParam)param).GetBoolValue("EndDuel");
        this._duel = ((CommandParam)param).GetValue("Duel") as Telmero.CombatAndDuel.Duel;
        this._winner = ((CommandParam)param).GetValue("WinnerDuel") as AttributedActor;
      }
    }

    public void Process(IView source, ICommand command)
    {
    }

    /// <summary>
    /// Builds the whole view once it is loaded, so it relies on Initialize having run. The portrait
    /// shows the duel's challenged character, or the combat system's challenged actor when no duel
    /// was given.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      Location currentLocation = Repository.Game.VisitSystem.GetCurrentLocation(Repository.Game.SystemObjects.Player);

      if (currentLocation != null)
      {
        this.locationName.Text = currentLocation.GameDisplayName;
      }

      FlowDocument document = null;

      if (this._duel != null)
      {
        SetChallenged(this._duel.Challenged);
      }
      else
      {// Simple combat
        SetChallenged(Repository.Game.CombatSystem.Challenged.Actor);
      }

      // An ended duel gives the duel end screen, an ended combat without a duel gives the combat
      // end screen, and anything not ended gives the turn feedback built from XML.
      if (this._isEnded)
      {
        if (this._duel != null)
        {
          document = CreateDocumentForDuelEnd();
        }
        else
        {
          document = CreateDocumentForCombatEnd();
        }
      }
      else
      {
        System.Xml.XmlDocument metaXml = this.GetMetaXml();
        FlowDocumentFormater flowFormater = new FlowDocumentFormater(this.FindResource);
        document = flowFormater.CreateFromMetaXml(metaXml);
      }

      this._result.Document = document;
    }

    /// <summary>
    /// Holds two paragraphs: the final message, then the finish choice. The choice is added only
    /// when the winner is the very same object as the player.
    /// </summary>
    private FlowDocument CreateDocumentForDuelEnd()
    {
      FlowDocument document = new FlowDocument();
      Paragraph textP = new Paragraph();
      Paragraph choiseP = new Paragraph();

      document.Blocks.Add(textP);
      document.Blocks.Add(choiseP);

      TextBlock text = new TextBlock();
      // While the combat system still reports a combat, the combat message is shown instead of the
      // duel one.
      text.Text = Repository.Game.CombatSystem.IsCombat ? this.GetCombatFinalMessage() : this.GetDuelFinalMessage();
      text.TextWrapping = TextWrapping.Wrap;
      text.Style = this.FindResource("FinalTextStyle") as Style;

      textP.Inlines.Add(text);

      Player player = Repository.Game.SystemObjects.Player;

      if (this._duel != null && Object.ReferenceEquals(this._winner, player))
      {
        this.CreateFinishChoiseSelector(choiseP);
      }

      return document;
    }

    private FlowDocument CreateDocumentForCombatEnd()
    {
      FlowDocument document = new FlowDocument();
      Paragraph textP = new Paragraph();
      Paragraph choiseP = new Paragraph();

      document.Blocks.Add(textP);
      document.Blocks.Add(choiseP);

      TextBlock text = new TextBlock();
      text.Text = this.GetCombatFinalMessage();
      text.TextWrapping = TextWrapping.Wrap;
      text.Style = this.FindResource("FinalTextStyle") as Style;

      textP.Inlines.Add(text);

      return document;
    }

    /// <summary>
    /// The three radio buttons share one StackPanel, so WPF treats them as a single group and only
    /// one can be checked at a time.
    /// </summary>
    private void CreateFinishChoiseSelector(Paragraph choiseParagraph)
    {
      RadioButton keepSilent = new RadioButton();
      RadioButton ridicule = new RadioButton();
      RadioButton triumph = new RadioButton();
      StackPanel panel = new StackPanel();

      keepSilent.Style = this.FindResource("RadioButtonStyle") as Style;
      keepSilent.Content = "Remain Silent";
      keepSilent.Checked += (a, b) => { _finishMode = FinishMode.KeepSilent; };

      ridicule.Style = this.FindResource("RadioButtonStyle") as Style;
      ridicule.Content = "Ridicule";
      ridicule.Checked += (a, b) => { _finishMode = FinishMode.Ridicule; };

      triumph.Style = this.FindResource("RadioButtonStyle") as Style;
      triumph.Content = "Triumph";
      triumph.Checked += (a, b) => { _finishMode = FinishMode.Triumph; };

      // Checking after the handlers are attached fires KeepSilent's handler, so the stored mode
      // matches the preselected button.
      keepSilent.IsChecked = true;

      panel.Children.Add(keepSilent);
      panel.Children.Add(ridicule);
      panel.Children.Add(triumph);

      choiseParagraph.Inlines.Add(panel);
    }

    /// <summary>
    /// The loser is the winner's rival in the duel. For a rival named X the text reads "X failed to
    /// show up for your Duel - what a coward!".
    /// </summary>
    private string GetDuelFinalMessage()
    {
      Character looser = this._duel.GetRival(this._winner as Character);
      StringBuilder message = new StringBuilder();
      message.Append(looser.GameDisplayName);
      message.Append(" failed to show up for your Duel - what a coward!");

      return message.ToString();
    }

    private string GetCombatFinalMessage()
    {
      Player player = Repository.Game.SystemObjects.Player;
      Telmero.CombatAndDuel.Combatant winner = Repository.Game.CombatSystem.CurrentCombat.Winner;
      Telmero.CombatAndDuel.Combatant challenger = Repository.Game.CombatSystem.CurrentCombat.Challenger;
      Telmero.CombatAndDuel.Combatant challanged = Repository.Game.CombatSystem.CurrentCombat.Challenged;
      // The enemy is whichever combatant is not the player: if the player issued the challenge it
      // is the challenged side, and otherwise it is the challenger.
      Telmero.CombatAndDuel.Combatant enemy = challenger.Actor == player ? challanged : challenger;

      StringBuilder message = new StringBuilder();
      message.Append("You met ");
      message.Append(enemy.Actor.GameDisplayName);
      message.Append(" in battle ");

      // Example: with enemy X, a player win and X not a Monster, the text is "You met X in battle
      // and have triumphed! Your Rival can no longer act against you.". Against a Monster the
      // second sentence is left out, and a null winner gives the inconclusive ending.
      if (winner == null)
      {
        message.Append("but it was inconclusive.");
      }
      else if (winner.Actor == player)
      {
        message.Append("and have triumphed!" + (enemy.Actor is Monster ? String.Empty : " Your Rival can no longer act against you."));
      }
      else
      { // Loser
        message.Append("but were defeated." + (enemy.Actor is Monster ? String.Empty : " You can no longer act against your Rival!"));
      }

      return message.ToString();
    }

    private void SetChallenged(AttributedActor сhallenged)
    {
      this.anyPortrait.Actor = сhallenged;
    }

    /// <summary>
    /// The leave-duel command is sent and synchro mode is switched off before anything else. After
    /// that, turn feedback reopens the combat buttons, a finished duel applies the chosen finish
    /// mode for the winner, and a finished plain combat does nothing more.
    /// </summary>
    private void validateButton_Click(object sender, RoutedEventArgs e)
    {
      CommandDispatcher.Instance.SendCommand(this, new Command { CommandKey = CommandEnum.DuelFeedbackLeaveDuel });
      CommandDispatcher.Instance.IsSynchro = false;

      if (!this._isEnded)
      {// Normal feedback (turn results)
        CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ReopenCombatButtons), true);
      }
      else if (this._duel != null)
      {// End Duel
        switch (this._finishMode)
        {
          case FinishMode.KeepSilent:
            Repository.Game.DuelSystem.KeepSilent(this._duel, this._winner as Character);
            break;
          case FinishMode.Ridicule:
            Repository.Game.DuelSystem.DoRadicule(this._duel, this._winner as Character);
            break;
          case FinishMode.Triumph:
            Repository.Game.DuelSystem.DoTriumph(this._duel, this._winner as Character);
            break;
        }
      }
    }

    /// <summary>
    /// Feedback info is requested for one tick before the current game time and is converted to the
    /// duel feedback XML that the formatter reads.
    /// </summary>
    private System.Xml.XmlDocument GetMetaXml()
    {
      GeneralFeedbackInfo gfi = Repository.Game.FeedbackSystem.GetGeneralFeedbackInfo(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime.AddTicks(-1));

      return FeedbackXmlHelper.GetDuelFeedbackXmlDocument(gfi);
    }

    /// <summary>
    /// The scroll viewer is the PART_ContentHost part of the result viewer's template. If the
    /// template has no such part, the click does nothing.
    /// </summary>
    private void ScrollUpButton_Click(object sender, RoutedEventArgs e)
    {
      ScrollViewer scrollViewer = this._result.Template.FindName("PART_ContentHost", this._result) as ScrollViewer;

      if (scrollViewer != null)
      {
        scrollViewer.LineUp();
      }
    }

    /// <summary>
    /// Uses the same lookup as scrolling up, but moves one line down.
    /// </summary>
    private void ScrollDownButton_Click(object sender, RoutedEventArgs e)
    {
      ScrollViewer scrollViewer = this._result.Template.FindName("PART_ContentHost", this._result) as ScrollViewer;

      if (scrollViewer != null)
      {
        scrollViewer.LineDown();
      }
    }

    #region private enum FinishMode
    /// <summary>
    /// KeepSilent is the first member, so it is the value _finishMode holds before any radio button
    /// is checked.
    /// </summary>
    private enum FinishMode
    {
      KeepSilent,
      Ridicule,
      Triumph,
    }
    #endregion
  }
}
