/*
 * Holds a list of Pheme objects owned by a Character, capped by a size limit, and saves and loads
 * the limit, owner and list through PersistEntitySerializer. AddPheme checks IsPossibleToAddPheme,
 * so the cap holds only for additions made through AddPheme.
 */
using System;
using System.Collections.Generic;

namespace ContentModel
{
    public class Palette : PersistEntity
    {
        private int _sizeLimit = 100;
        private List<Pheme> _phemes = new List<Pheme>();
        private Character _owner;

        public int SizeLimit
        {
            get { return _sizeLimit; }
            set { _sizeLimit = value; }
        }

        public Character Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public List<Pheme> Phemes
        {
            get { return _phemes; }
        }

        public void AddPheme(Pheme pheme)
        {
            // A full palette drops the pheme without any signal, so a caller that needs to know
            // should check IsPossibleToAddPheme first.
            if (IsPossibleToAddPheme())
            {
                _phemes.Add(pheme);
            }
        }

        public void RemovePheme(Pheme pheme)
        {
            _phemes.Remove(pheme);
        }

        public bool IsPossibleToAddPheme()
        {
            // Strict less-than: with the default limit of 100, a palette holding 99 phemes accepts
            // one more and one holding 100 accepts none. Lowering SizeLimit below Count keeps the
            // existing entries but refuses further adds.
            return _phemes.Count < SizeLimit;
        }

        public override void Dispose()
        {
            _phemes.Clear();
            _owner = null;
        }

        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            // Fields are written after the base data as limit, owner, list; LoadFromStream reads
            // them in exactly this order, so the two methods must change together.
            PersistEntitySerializer.WriteInt32(this._sizeLimit, stream);
            PersistEntitySerializer.WritePersistEntity(_owner, stream);
            PersistEntitySerializer.WritePersistEntityList(this._phemes, stream);
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
            _sizeLimit = PersistEntitySerializer.ReadInt32(stream);
            _owner = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
            _phemes = PersistEntitySerializer.ReadPersistEntityList<Pheme>(stream);
        }
    }
}
