/*
 * Carries the result of leaving a story and the stories that continue immediately after it; the
 * list stays null unless it is assigned.
 */
using System;
using System.Collections.Generic;

using ContentModel;

namespace Telmero.Story
{
    [Serializable]
    public class StoryExitResult
    {
        public StoryExitResult()
        {
        }

        public StoryResult StoryResult { get; set; }

        public List<ContentModel.Story> ImmediateContinuance { get; set; }
    }
}
