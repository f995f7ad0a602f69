/*
 * One entry in the mod picker. Its plain properties are copied from the repository cache, and
 * Checked is a dependency property so a binding can toggle it.
 */
using System;
using System.Windows;

using Storage.Publish;

namespace Telmero.Core.Data
{
    public class ModDescription:FrameworkElement
    {
        

        /// <summary>
        /// The default is false; because the type is bool?, null can still be set, and callers
        /// treat null as unchecked.
        /// </summary>
        public static readonly DependencyProperty CheckedProperty =
            DependencyProperty.Register("Checked", typeof(bool?), typeof(ModDescription), new FrameworkPropertyMetadata(false));

        public RepositoryCache.GameModInfo ModInfo { get; set; }

        public string FileName { get; set; }

        public string Location { get; set; }

        public string Version { get; set; }

        public PublishInfo Info{get; set;}

        public bool? Checked
        {
            get { return (bool?)GetValue(CheckedProperty); }

            set { SetValue(CheckedProperty, value); }
        }
    }
}
