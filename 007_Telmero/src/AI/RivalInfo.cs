/*
 * Plain holder that pairs a student initiator with a rival character, plus an incognito flag the
 * constructor sets to false.
 */
using ContentModel;
using Telmero.Wrappers;
using Telmero.Resolving;
using Telmero.Storage;

namespace Telmero.AI
{
	public class RivalInfo
	{
		public RivalInfo( Student initiator, Character rival )
		{
			this.Initiator = initiator;
			this.Rival = rival;
			
			this.IsIncognito = false;
		}
		
		public Student Initiator
		{
			get;
			set;
		}
		
		public Character Rival
		{
			get;
			set;
		}
		
		public bool IsIncognito
		{
			get;
			set;
		}
	}
}
