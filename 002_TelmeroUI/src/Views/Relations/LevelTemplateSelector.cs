/*
 * Chooses among three templates by the sign of a RelationshipDescription's Level. Zero uses
 * ZeroTemplate, above zero uses PositiveTemplate and below zero uses NegativeTemplate, so a Level
 * of -3 picks NegativeTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Telmero.Core.Data;


namespace Telmero.UI.Views.Relations
{
    public class LevelTemplateSelector:DataTemplateSelector
    {
        private DataTemplate _zeroTemplate;
        private DataTemplate _positiveTemplate;
        private DataTemplate _negativeTemplate;

        public DataTemplate ZeroTemplate
        {
            get { return _zeroTemplate; }
            set { _zeroTemplate = value; }
        }
        
        public DataTemplate PositiveTemplate
        {
            get { return _positiveTemplate; }
            set { _positiveTemplate = value; }
        }
        
        public DataTemplate NegativeTemplate
        {
            get { return _negativeTemplate; }
            set { _negativeTemplate = value; }
        }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // Items of any other type get no template from this selector.
            RelationshipDescription description = item as RelationshipDescription;
            if (description == null)
                return null;

            // An unset template property makes that branch return null.
            if (description.Level==0)
            {
                return this.ZeroTemplate;
            }

            if (description.Level >0)
            {
                return this.PositiveTemplate;
            }

            if (description.Level <0)
            {
                return this.NegativeTemplate;
            }

            return null;
        }
    }
}
