using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A choice in an adventure that finds something out without ending it. On success its
	/// benefits apply and it is not offered again in that story; on failure its drawbacks apply.
	/// </summary>
	[SerializableAttribute]
	public class Investigation : StoryExitBase
	{
	}
}
