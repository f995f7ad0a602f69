using System.Xml;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.Feedback
{
	/// <summary>
	/// Representa un registro de retroalimentación, donde se registran 
	/// todos los cambios y efectos que origina un Ability durante 
	/// su ejecución.
	/// </summary>
	public class UseAbilityFeedbackRecord : ActionEntityBaseFeedbackRecord
	{
		/// <summary>
		/// Envia al <see cref="XmlElement"/> recibido el xml que contiene la 
		/// retroalimentación del primer nivel de información, asociada 
		/// directamente al <see cref="ActionEntityBase"/> en cuestión.
		/// </summary>
		/// <param name="wrapType">El <see cref="FeedbackWrapTextType"/> a utilizar.</param>
		/// <param name="element">El <see cref="XmlElement"/> a rellenar.</param>
		/// <param name="addImages">Un valor <see cref="Boolean"/> que indica si se desea añadir elementos gráficos al Xml.</param>
		public override void AppendFirstSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
		{
			// The ability line comes before the base text, so the ability line appears first in
			// the element.
			if (ExecutionStatus == ExecutionStatus.Success)
			{
				 element.InnerXml += (this.GetActionEntityBaseOnTarget(wrapType, 
					 "You succeeded at using {0}{1}.", true));
			}
			else
			{
				element.InnerXml += this.GetActionEntityBaseOnTarget(wrapType,
					 "You did not succeed at using {0}{1}.", true);
			}

			base.AppendFirstSectionFeedbackXml(wrapType, element, addImages);
		}

		/// <summary>
		/// Envia al <see cref="XmlElement"/> recibido el xml que contiene la 
		/// retroalimentación del segundo nivel de información, asociada 
		/// directamente al <see cref="ActionEntityBase"/> en cuestión.
		/// </summary>
		/// <param name="wrapType">El <see cref="FeedbackWrapTextType"/> a utilizar.</param>
		/// <param name="element">El <see cref="XmlElement"/> a rellenar.</param>
		/// <param name="addImages">Un valor <see cref="Boolean"/> que indica si se desea añadir elementos gráficos al Xml.</param>
		public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
		{
			// Second and third sections share one sentence, written before the base text.
			this.AppendSecondThirdSectionsFeedbackXml(wrapType, element);

			base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
		}

		/// <summary>
		/// Envia al <see cref="XmlElement"/> recibido el xml que contiene la 
		/// retroalimentación del tercer nivel de información, asociada 
		/// directamente al <see cref="ActionEntityBase"/> en cuestión.
		/// </summary>
		/// <param name="wrapType">El <see cref="FeedbackWrapTextType"/> a utilizar.</param>
		/// <param name="element">El <see cref="XmlElement"/> a rellenar.</param>
		/// <param name="addImages">Un valor <see cref="Boolean"/> que indica si se desea añadir elementos gráficos al Xml.</param>
		public override void AppendThirdSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
		{
			this.AppendSecondThirdSectionsFeedbackXml(wrapType, element);

			base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);
		}

		private void AppendSecondThirdSectionsFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element)
		{
			// The success line has no trailing period, unlike the first-section line.
			if (ExecutionStatus == ExecutionStatus.Success)
			{
				element.InnerXml += this.GetActionEntityBaseOnTarget(wrapType, 
					"{0} succeeded at using {1}{2}", false);
			}
			else
			{
				element.InnerXml += this.GetActionEntityBaseOnTarget(wrapType, 
					"{0} did not succeed at using {1}{2}", false);
			}
		}
	}
}
