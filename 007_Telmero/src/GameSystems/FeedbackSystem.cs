/*
 * Collects feedback records for the game, keeping separate tables for general calendar time, duel
 * time and Rimbal match time. Callers add records through SetFeedback or the SetSystemFeedback
 * methods, which resolve the current or given time to a table entry through GetFeedbackInfo. That
 * lookup creates an empty entry on first use, so the getters do not return null for the three
 * known time kinds. Save and load handle the general-time table as a count followed by key and
 * value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmero.DateAndTime;
using Telmero.Feedback;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using System.IO;

namespace Telmero.GameSystems
{
  public class FeedbackSystem : BaseSystem
  {
    #region Fields
    /// <summary>
    /// Returns the live dictionary rather than a copy, so a caller that changes it changes this
    /// system's state.
    /// </summary>
    public Dictionary<GeneralTime, GeneralFeedbackInfo> GeneralFeedbacks
    {
      get { return _feedbacks; }
    }

    public Dictionary<DuelTime, GeneralFeedbackInfo> DuelFeedbacks
    {
      get { return _duelFeedbacks; }
    }

    public Dictionary<RimbalTime, RimbalFeedbackInfo> RimbalFeedbacks
    {
      get { return _rimbalFeedbacks; }
    }

    /// <summary>
    /// Keyed by the GeneralTime that GetFeedbackInfo derives from a time's Date, not by the exact
    /// time object callers pass in.
    /// </summary>
    readonly Dictionary<GeneralTime, GeneralFeedbackInfo> _feedbacks = new Dictionary<GeneralTime, GeneralFeedbackInfo>();
    readonly Dictionary<DuelTime, GeneralFeedbackInfo> _duelFeedbacks = new Dictionary<DuelTime, GeneralFeedbackInfo>();
    readonly Dictionary<RimbalTime, RimbalFeedbackInfo> _rimbalFeedbacks = new Dictionary<RimbalTime, RimbalFeedbackInfo>();
    #endregion Fields

    /// <summary>
    /// The order is base state, then the count, then each key immediately followed by its value;
    /// LoadFromStream reads in exactly this order.
    /// </summary>
    public override void SaveToStream(Stream stream)
    {
      base.SaveToStream(stream);
      PersistEntitySerializer.WriteInt32(_feedbacks.Count, stream);
      foreach (KeyValuePair<GeneralTime, GeneralFeedbackInfo> kvp in _feedbacks)
      {
        kvp.Key.SaveToStream(stream);
        kvp.Value.SaveToStream(stream);
      }
    }

    public override void LoadFromStream(Stream stream)
    {
      base.LoadFromStream(stream);
      // Clearing first makes the loaded table replace the entries built during the current session
      // instead of merging with them.
      _feedbacks.Clear();
      int count = PersistEntitySerializer.ReadInt32(stream);
      for (int i = 0 ; i < count ; i++)
      {
        GeneralTime time = new GeneralTime();
        time.LoadFromStream(stream);
        GeneralFeedbackInfo gfi = new GeneralFeedbackInfo();
        gfi.LoadFromStream(stream);
        // Assigning through the indexer means a key repeated in the stream keeps the last value
        // instead of throwing.
        _feedbacks[time] = gfi;
      }
    }


    #region Instance Methods

    #region Feedbacks

    public RimbalFeedbackInfo GetRimbalFeedbackInfo()
    {
      // Wraps the current Rimbal game time; if no entry exists yet, GetFeedbackInfo creates one
      // tagged with the current ball possession.
      return GetFeedbackInfo(new RimbalTime(Repository.Game.RimbalSystem.CurrentGame.Time)) as RimbalFeedbackInfo;
    }

    public RimbalFeedbackInfo GetRimbalFeedbackInfo(RimbalTime rimbalTime)
    {
      return GetFeedbackInfo(rimbalTime) as RimbalFeedbackInfo;
    }

    public GeneralFeedbackInfo GetGeneralFeedbackInfo()
    {
      return GetFeedbackInfo() as GeneralFeedbackInfo;
    }

    public GeneralFeedbackInfo GetGeneralFeedbackInfo(TimeBasePointer dateTime)
    {
      return GetFeedbackInfo(dateTime) as GeneralFeedbackInfo;
    }

    public void SetFeedback(PersistEntity initiator, PrerequisiteWrapperBase wrapperAction)
    {
      SetFeedback(initiator, wrapperAction, Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);
    }

    public void SetFeedback(PersistEntity initiator, PrerequisiteWrapperBase wrapperAction, TimeBasePointer dateTime)
    {
      // Rimbal times and perk-effect wrappers are ignored; Rimbal feedback is not filled by this
      // method.
      if (initiator == null || wrapperAction == null || dateTime == null ||
          dateTime is RimbalTime || wrapperAction is SpecialActionPerksEffectsEx) return;

      GeneralFeedbackInfo feedbackInfo = GetGeneralFeedbackInfo(dateTime);
      PrerequisiteWrapperBase prereqWrapperBase = wrapperAction;
      // For a use-ability-or-spell action the record stores the wrapped entity being used rather
      // than the outer action wrapper.
      if (wrapperAction is SpecialActionUseAbilitySpellEx)
        prereqWrapperBase = ((SpecialActionUseAbilitySpellEx)wrapperAction).UseEntityWrapper;

      // Only GeneralTime carries its own Phase; for a duel time the phase comes from the game's
      // current date and time.
      if (dateTime is GeneralTime)
        feedbackInfo.SetFeedback(initiator, prereqWrapperBase, ((GeneralTime)dateTime).Phase);
      else
        feedbackInfo.SetFeedback(initiator, prereqWrapperBase, Repository.Game.NowDateTime.Phase);
    }

    public void SetSystemFeedbackToFirstSection(FeedbackRecord record)
    {
      TimeBasePointer dateTime = Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime;
      if (record == null || dateTime == null || dateTime is RimbalTime) return;

      GeneralFeedbackInfo feedbackInfo = GetGeneralFeedbackInfo(dateTime);
      // Appends to TargetedActionsSection of the current time's entry; a Rimbal or null current
      // time drops the record without error.
      feedbackInfo.TargetedActionsSection.Add(record);
    }

    public void SetSystemFeedbackToSecondSection(FeedbackRecord record)
    {
      TimeBasePointer dateTime = Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime;
      if (record == null || dateTime == null || dateTime is RimbalTime) return;

      GeneralFeedbackInfo feedbackInfo = GetGeneralFeedbackInfo(dateTime);
      // Appends to TargetedActionsSection, the same list that SetSystemFeedbackToFirstSection
      // writes to.
      feedbackInfo.TargetedActionsSection.Add(record);
    }

    public void SetSystemFeedbackToPlayerSection(FeedbackRecord record)
    {
      TimeBasePointer dateTime = Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime;
      if (record == null || dateTime == null || dateTime is RimbalTime) return;

      GeneralFeedbackInfo feedbackInfo = GetGeneralFeedbackInfo(dateTime);
      // Player-section records go to PlayerActionsSection of the current time's entry.
      feedbackInfo.PlayerActionsSection.Add(record);
    }

    #endregion Feedbacks

    FeedbackInfo GetFeedbackInfo()
    {
      return GetFeedbackInfo(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);
    }

    /// <summary>
    /// Dispatches on the runtime time type and creates entries lazily, so every lookup can also
    /// insert; a TimeBasePointer of any other type yields null, which the typed getters pass on.
    /// </summary>
    FeedbackInfo GetFeedbackInfo(TimeBasePointer dateTime)
    {
      if (dateTime is GeneralTime)
      {
        // The key is the GeneralTime produced from the time's Date, so any times that produce the
        // same value share one entry.
        GeneralTime gtime = ((GeneralTime)dateTime).Date.GetGeneralTime();
        if (!_feedbacks.ContainsKey(gtime))
          _feedbacks[gtime] = new GeneralFeedbackInfo();
        return _feedbacks[gtime];
      }
      if (dateTime is DuelTime)
      {
        DuelTime duelTime = (DuelTime)dateTime;
        if (!_duelFeedbacks.ContainsKey(duelTime))
          _duelFeedbacks[duelTime] = new GeneralFeedbackInfo();
        return _duelFeedbacks[duelTime];
      }
      if (dateTime is RimbalTime)
      {
        RimbalTime rimbalTime = (RimbalTime)dateTime;
        if (!_rimbalFeedbacks.ContainsKey(rimbalTime))
        {
          _rimbalFeedbacks[rimbalTime] = new RimbalFeedbackInfo();
          // BallPossessionType is captured once, when the entry is first created, from the current
          // game's possession; later lookups for the same time keep that value.
          _rimbalFeedbacks[rimbalTime].BallPossessionType = Repository.Game.RimbalSystem.CurrentGame.BallPossession.PossessionType;
        }
        return _rimbalFeedbacks[rimbalTime];
      }
      return null;
    }

    #endregion  
  }
}
