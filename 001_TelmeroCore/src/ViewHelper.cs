/*
 * Maps commands to the view identity each should open. The table is filled once by the static
 * constructor before first use, and only Initialize writes to it. A command with no entry gets
 * ViewIdentity.None, the same value CommandEnum.None maps to.
 */
using System.Collections.Generic;

using Telmero.Common.Commands;
using Telmero.Common.View;

namespace Telmero.Core
{
    public static class ViewHelper
    {
        private static readonly Dictionary<CommandEnum, ViewIdentity> _views;

        static ViewHelper()
        {
            _views = new Dictionary<CommandEnum, ViewIdentity>();
            // Initialize uses the indexer, so a key listed twice keeps its last value instead of
            // throwing.
            Initialize();
        }

        private static void Initialize()
        {
            _views[CommandEnum.OpenCampaings] = ViewIdentity.CampaingList;
            _views[CommandEnum.CreateCampaing] = ViewIdentity.CampaingCreation;
            _views[CommandEnum.OpenLocations] = ViewIdentity.LocationInfo;
            _views[CommandEnum.LocationControl] = ViewIdentity.Location;
            _views[CommandEnum.None] = ViewIdentity.None;
            _views[CommandEnum.OpenPersons] = ViewIdentity.PersonInfo;
            _views[CommandEnum.PersonDialog] = ViewIdentity.PersonDialog;
            _views[CommandEnum.PersonPrefs] = ViewIdentity.PersonPrefs;
            _views[CommandEnum.Shedule] = ViewIdentity.Schedule;
            _views[CommandEnum.StorySelection] = ViewIdentity.StoryList;
            _views[CommandEnum.ShowWizard1] = ViewIdentity.Wizard1;
            _views[CommandEnum.ShowWizard2] = ViewIdentity.Wizard2;
            _views[CommandEnum.ShowWizard3] = ViewIdentity.Wizard3;
            _views[CommandEnum.ShowWizard4] = ViewIdentity.Wizard4;
            _views[CommandEnum.ShowWizard5] = ViewIdentity.Wizard5;
        }

        /// <summary>
        /// The ContainsKey check avoids a KeyNotFoundException. For example, ShowWizard3 yields
        /// Wizard3, while any command missing from the table yields None.
        /// </summary>
        public static ViewIdentity GetViewIdentity(CommandEnum commandEnum)
        {
            if (_views.ContainsKey(commandEnum))
                return _views[commandEnum];
            else
                return ViewIdentity.None;
        }
    }
}
