/*
 * Records one continuation of an adventure: a counter, optional start and end times, and the
 * adventure itself, saved to and loaded from a stream. Each time is written as a presence flag
 * followed by its data, and loading reads the same sequence. It also orders continuations by start
 * time and then by count, so it can serve as a comparer or as a comparable item in sorts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telmero.DateAndTime;
using Telmero.GameSystems;
using ContentModel;
using Storage;
using Type = System.Type;
using Telmero.Resolving;

namespace Telmero.GameSystems
{
    [Serializable]
    public class StoryContinuance : PersistEntity, IComparer, IComparer<StoryContinuance>, IComparable
    {
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteInt32(Count, stream);
            // A false flag marks a missing date, so LoadFromStream knows not to read a
            // GeneralTime; the field order here must match LoadFromStream.
            if (StartDate == null)
            {
                PersistEntitySerializer.WriteBoolean(false, stream);
            }
            else
            {
                PersistEntitySerializer.WriteBoolean(true, stream);
                StartDate.SaveToStream(stream);
            }
            if (EndDate == null)
            {
                PersistEntitySerializer.WriteBoolean(false, stream);
            }
            else
            {
                PersistEntitySerializer.WriteBoolean(true, stream);
                EndDate.SaveToStream(stream);
            }
            PersistEntitySerializer.WritePersistEntity(Adventure, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            Count = PersistEntitySerializer.ReadInt32(stream);
            var hasStartDate = PersistEntitySerializer.ReadBoolean(stream);
            if (hasStartDate)
            {
                // A fresh GeneralTime is created before loading, because the field may be null or
                // still hold an earlier value.
                StartDate = new GeneralTime();
                StartDate.LoadFromStream(stream);
            }
            else
            {
                StartDate = null;
            }
            var hasEndDate = PersistEntitySerializer.ReadBoolean(stream);
            if (hasEndDate)
            {
                EndDate = new GeneralTime();
                EndDate.LoadFromStream(stream);
            }
            else
            {
                EndDate = null;
            }

            Adventure = PersistEntitySerializer.ReadPersistEntity<Adventure>(stream);
        }

        public int Count;
        public GeneralTime StartDate;
        public GeneralTime EndDate;
        public Adventure Adventure;

        public int Compare(object x, object y)
        {
            return Compare((StoryContinuance)x, (StoryContinuance)y);
        }

        /// <summary>
        /// Both arguments must be non-null. Equal start dates, including both null, fall back to
        /// Count, and a null start sorts before any set one. E.g. null against a set date gives -1,
        /// and two equal dates with counts 2 and 5 give a negative value.
        /// </summary>
        public int Compare(StoryContinuance x, StoryContinuance y)
        {
            if (x.StartDate == y.StartDate)
            {
                return x.Count.CompareTo(y.Count);
            }
            else if (x.StartDate == null)
            {
                return -1;
            }
            else if (y.StartDate == null)
            {
                return 1;
            }
            else
            {
                return x.StartDate.CompareTo(y.StartDate);
            }
        }

        /// <summary>
        /// obj goes through the object overload, which casts it, so it must be a StoryContinuance.
        /// </summary>
        public int CompareTo(object obj)
        {
            return Compare(this, obj);
        }
    }
}
