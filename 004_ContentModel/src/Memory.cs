/*
 * Investiture subtype adding no members; it inherits the prerequisite, the description and their
 * persistence.
 */
using System;

namespace ContentModel
{
	[SerializableAttribute]
	public class Memory : Investiture
	{
		public Memory()
		{
		}
	}
}
