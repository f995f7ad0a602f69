/*
 * A rest special action whose only override is a fixed description, telling the player that it
 * resets Stress to 0 and why resting matters.
 */
namespace Telmero.Wrappers
{
    using System;

    [Serializable]
    public class SpecialActionRestEx : SpecialActionBaseEx
    {
        public override string Description
        {
            get
            {
                return "This Action resets your Stress to 0. It is important to rest and relax, especially after a period of intense activity. If you do not, you can become ill, miss out school and friends, and otherwise be unable to act.";
            }
        }
    }
}
