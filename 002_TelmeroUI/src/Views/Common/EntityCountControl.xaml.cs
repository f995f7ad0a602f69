/*
 * Shows an entity's display name, truncated to a length limit and followed by a count in
 * parentheses. Minus and plus buttons step the count within MinCount..MaxCount.
 */
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;

namespace Telmero.UI.Views.Common
{
	/// <summary>
	/// EntityCountControl.xaml 的交互逻辑
	/// </summary>
	public partial class EntityCountControl : UserControl
	{
		public EntityCountControl()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// DefaultValue attributes only inform designers and serializers; they assign nothing.
		/// MinCount and MaxCount start at 0, and Count starts at 0 from its field initializer.
		/// </summary>
		[DefaultValue(1)]
		public int MinCount { get; set; }
		[DefaultValue(9)]
		public int MaxCount { get; set; }
		[DefaultValue(1)]
		public int Count 
		{
			get { return _count; }
			set 
			{
				_count = value;
				UpdateText();
			}
		}

		[DefaultValue(15)]
		public int DisplayNameLenght
		{
			get 
			{
				return _displayNameLenght;
			}
			set 
			{
				_displayNameLenght = value;
			}
		}

		public ContentModel.PersistEntity Entity
		{
			get 
			{
				return _entity;
			}
			set 
			{
				_entity = value;
				UpdateText();
			}
		}

		private void _minus_Button_Click(object sender, RoutedEventArgs e)
		{
			if (Count > MinCount)
			{
				Count--;
			}
		}

		private void _plus_Button_Click(object sender, RoutedEventArgs e)
		{
			if (Count < MaxCount)
			{
				Count++;
			}
		}

		private void UpdateText()
		{
			// With no Entity, the text block keeps whatever it showed before.
			if (Entity != null)
			{
				string displayName = Entity.GameDisplayName;
				// For example, with limit 15, a 20-character name becomes its first 15 characters
				// plus "...", shown as "name... (3)".
				if (displayName.Length > _displayNameLenght)
				{
					displayName = displayName.Substring(0, _displayNameLenght) + "...";
				}
				_name.Text = string.Format("{0} ({1})", displayName, Count.ToString());
			}
		}

		#region Private Fields
		private int _count = 0;
		private ContentModel.PersistEntity _entity;
		private int _displayNameLenght = 15;
		#endregion
	}
}
