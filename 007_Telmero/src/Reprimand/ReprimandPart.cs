/*
 * Holds one half of a character's reprimand record, either academic or conduct, as three grade
 * counters. Raising a level is delegated to the owning Reprimand, which changes these grades. The
 * part persists its link, its kind and its grades in a fixed stream order.
 */
namespace Telmero.Reprimand
{
  using System;
  using System.IO;
  using ContentModel;

  [Serializable]
  public class ReprimandPart : PersistEntity
  {
    private Reprimand _reprimand;
    private bool _isAcedemic;
    private int _grade1;
    private int _grade2;
    private int _grade3;

    public Reprimand Reprimand
    {
      get { return _reprimand; }
      set { _reprimand = value; }
    }

    public bool IsAcademic
    {
      get { return _isAcedemic; }
      set { _isAcedemic = value; }
    }

    public int Grade1
    {
      get { return _grade1; }
      set { _grade1 = value; }
    }

    public int Grade2
    {
      get { return _grade2; }
      set { _grade2 = value; }
    }

    public int Grade3
    {
      get { return _grade3; }
      set { _grade3 = value; }
    }

    /// <summary>
    /// Full means exactly 3 Grade1 and exactly 2 Grade2 with at least one Grade3; a Grade1 of 4 is
    /// not full.
    /// </summary>
    public bool IsFullLevel
    {
      get { return _grade1 == 3 && _grade2 == 2 && _grade3 >= 1; }
    }

    /// <summary>
    /// Requires _reprimand to be set; the kind flag chooses which of the owner's level methods
    /// runs.
    /// </summary>
    public void IncreaseLevel(int magnitude, Instructor instructor)
    {
      if (IsAcademic)
      {
        _reprimand.IncreaseAcademicLevel(magnitude, instructor);
      }
      else
      {
        _reprimand.IncreaseConductLevel(magnitude, instructor);
      }
    }

    /// <summary>
    /// Only breaks the link to the owning record.
    /// </summary>
    public override void Dispose()
    {
      _reprimand = null;
    }

    public override void SaveToStream(Stream stream)
    {
      base.SaveToStream(stream);

      PersistEntitySerializer.WritePersistEntity(_reprimand, stream);
      PersistEntitySerializer.WriteBoolean(_isAcedemic, stream);
      PersistEntitySerializer.WriteInt32(_grade1, stream);
      PersistEntitySerializer.WriteInt32(_grade2, stream);
      PersistEntitySerializer.WriteInt32(_grade3, stream);
    }

    /// <summary>
    /// Reads fields in exactly the order SaveToStream writes them.
    /// </summary>
    public override void LoadFromStream(Stream stream)
    {
      base.LoadFromStream(stream);

      _reprimand = PersistEntitySerializer.ReadPersistEntity<Reprimand>(stream);
      _isAcedemic = PersistEntitySerializer.ReadBoolean(stream);
      _grade1 = PersistEntitySerializer.ReadInt32(stream);
      _grade2 = PersistEntitySerializer.ReadInt32(stream);
      _grade3 = PersistEntitySerializer.ReadInt32(stream);
    }
  }
}
