/*
 * Provides an existence condition that stays valid until a number of ticks has passed from a start
 * time, or forever when the tick count is zero. Create stores the ticks before calling Initialize,
 * which derives the end time from the start, so Ticks must be set before Initialize for an end
 * time to exist. Check compares the current time of the end pointer's timer with that end time.
 * The end time is saved with a type id so that the matching time type is rebuilt on load.
 */
namespace Telmero.Statistic
{
  using System;
  using Telmero.Storage;
  using Telmero.DateAndTime;
  using ContentModel;
  using Telmero.Effects;

  [Serializable]
  public class DurationCondition : ExistenceCondition
  {
    #region Static Methods

    #region Public

    public static DurationCondition Create(int ticks, TimeBasePointer startDate)
    {
      // The object is created and saved through the root database before its fields are filled.
      DurationCondition dc = Repository.Game.RootDB.CreateAndSaveObject<DurationCondition>();
      dc._ticks = ticks;
      dc.Initialize(startDate);
      return dc;
    }

    #endregion Public

    #endregion Static Methods

    #region Fields

    private TimeBasePointer _endHour;
    private int _ticks;

    #endregion Fields

    #region Methods

    #region Public

    /// <summary>
    /// This method music stay here beacause of sequence and execution control.
    /// Do not move is to parent class.
    /// </summary>
    public override void Initialize(TimeBasePointer startDate)
    {
      base.Initialize(startDate);
      // With zero ticks no end time is computed, and _endHour keeps whatever it held, which is
      // null on a new object.
      if (_ticks != 0)
      {
        _endHour = startDate.AddTicks(_ticks);
      }
    }

    #endregion Public

    #region Private

    #endregion Private

    #endregion Methods

    #region Properties

    public virtual TimeBasePointer EndHour
    {
      get
      {
        return _endHour;
      }
    }

    /// <summary>
    /// Zero mean that STAY_FOREVER.
    /// </summary>
    public int Ticks
    {
      get
      {
        return _ticks;
      }
      // Changing Ticks after Initialize does not move the end time until Initialize runs again.
      set
      {
        _ticks = value;
      }
    }

    #endregion Properties

    #region Actual Existence Condition Members

    public override bool Check()
    {
      if (_ticks == 0)
      {
        return true;
      }

      TimeBasePointer endHour = EndHour;
      // A missing end time also counts as still valid.
      if (endHour == null)
      {
        return true;
      }

      // The condition is valid while the current time is before the end, and it fails once the
      // current time reaches the end exactly.
      return endHour.Timer.CurrentTime < endHour;
    }

    #endregion

    public override void SaveToStream(System.IO.Stream stream)
    {

      base.SaveToStream(stream);
      // After the base data come the ticks, a null flag, and then the time type id and the end
      // time; LoadFromStream reads them in the same order.
      PersistEntitySerializer.WriteInt32(_ticks, stream);

      bool ifEndHourIsNotNull = _endHour != null;
      PersistEntitySerializer.WriteBoolean(ifEndHourIsNotNull, stream);
      if (ifEndHourIsNotNull)
      {
        PersistEntitySerializer.WriteByte(TimeBasePointer.GetTimeTypeId(_endHour), stream);
        _endHour.SaveToStream(stream);
      }
    }

    public override void LoadFromStream(System.IO.Stream stream)
    {
      base.LoadFromStream(stream);
      _ticks = PersistEntitySerializer.ReadInt32(stream);

      bool ifEndHourIsNotNull = PersistEntitySerializer.ReadBoolean(stream);
      if (ifEndHourIsNotNull)
      {
        // The type id rebuilds the matching time subclass before its own data is read.
        _endHour = TimeBasePointer.CreateTimeByTypeId(PersistEntitySerializer.ReadByte(stream));
        _endHour.LoadFromStream(stream);
      }

    }
  }
}
