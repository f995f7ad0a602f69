/*
 * Wraps one Background for the creation screen. WasSelected does not just store its value: it asks
 * the creation system to select or deselect, then reads back the real state. WasSelectedChanged
 * fires only when that real state differs from the cached flag. IsBackgroundEnabled likewise
 * raises its event only on change. The initial selection is read from the system in the
 * constructor.
 */
using System;

using ContentModel;
using Telmero.Storage;

namespace Telmero.Core.Data
{
    public class BackgroundDescription : IComparable
    {

        bool _WasSelected;
        public bool WasSelected
        {
            get
            {
                return _WasSelected;
            }

            set
            {
                if (value)
                    Repository.Game.CharacterCreationSystem.SelectBackground(Background);
                else
                    Repository.Game.CharacterCreationSystem.DeselectBackground(Background);

                // Reads the state back instead of trusting value, so if the system leaves it
                // unchanged, the flag stays put and no event fires.
                bool isSelected = Repository.Game.CharacterCreationSystem.IsSelectedBackground(_background);

                if (isSelected != _WasSelected)
                {
                    _WasSelected = isSelected;
                    if (WasSelectedChanged != null)
                        WasSelectedChanged(this, new EventArgs());
                }

            }
        }

        bool _IsBackgroundEnabled;
        public bool IsBackgroundEnabled
        {
            get
            {
                return _IsBackgroundEnabled;
            }

            set
            {
                if (_IsBackgroundEnabled == value)
                    return;

                _IsBackgroundEnabled = value;
                if (IsBackgroundEnabledChanged != null)
                    IsBackgroundEnabledChanged(this, new EventArgs());
            }
        }

       


        public event EventHandler WasSelectedChanged;
        public event EventHandler IsBackgroundEnabledChanged;

        Background _background;

        public Background Background
        {
            get
            {
                return _background;
            }
        }

        public BackgroundDescription(Background background)
        {
            _background = background;
            _WasSelected = Repository.Game.CharacterCreationSystem.IsSelectedBackground(_background);
        }

        public string DisplayName
        {
            get
            {
                return Background.DisplayName;
            }
        }

       

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Orders by Background.Name, not DisplayName. Passing anything other than a
            // BackgroundDescription throws an InvalidCastException.
            return Background.Name.CompareTo(((BackgroundDescription)obj).Background.Name);
        }

        #endregion

    }
}
