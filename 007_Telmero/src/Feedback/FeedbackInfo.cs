/*
 * Base feedback record whose stream save and load hooks do nothing until overridden.
 */
using Telmero.Wrappers;
using ContentModel;
using System.IO;

namespace Telmero.Feedback
{
  public abstract class FeedbackInfo
  {
    public virtual void SaveToStream(Stream stream)
    { }

    public virtual void LoadFromStream(Stream stream)
    { }
  }
}
