using System.IO;
using System.Xml;
using ContentModel;
using Telmero.Wrappers;

namespace Telmero.Feedback
{
	/// <summary>
	/// Representa un registro de retroalimentación, donde se registran 
	/// todos los cambios y efectos que origina un Spell durante 
	/// su ejecución.
	/// </summary>
	public class UseSpellFeedbackRecord : ActionEntityBaseFeedbackRecord
	{
		/// <summary>
		/// Defaults to true, so a record that is never updated is not reported as a Pheme
		/// opposition failure.
		/// </summary>
		private bool _hasAllRequiredPhemes = true;

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="UseSpellFeedbackRecord"/>.
		/// </summary>
		public UseSpellFeedbackRecord()
		{
		}

		/// <summary>
		/// Obtiene o establece un valor que indica si existe resultado exitoso de combinación
		/// de error de Pheme.		
		/// </summary>
        /// <value><c>true</c> si existe resultado; de lo contrario, <c>false</c>.</value>
		public bool HasAllRequiredPhemes
		{
			get { return this._hasAllRequiredPhemes; }
			set { this._hasAllRequiredPhemes = value; }
		}

		/// <summary>
		/// Guarda el <see cref="UseSpellFeedbackRecord"/> en la dirección de memoria indicada.
		/// </summary>
        /// <param name="stream">La dirección de memoria a registrar.</param>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			// Written after all base fields, so it must also be read after base.LoadFromStream.
			PersistEntitySerializer.WriteBoolean(this._hasAllRequiredPhemes, stream);
		}

		/// <summary>
		/// Carga el <see cref="UseSpellFeedbackRecord"/> en la dirección de memoria indicada.
		/// </summary>
		/// <param name="stream">La dirección de memoria a cargar.</param>
		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			this._hasAllRequiredPhemes = PersistEntitySerializer.ReadBoolean(stream);
		}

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
			// Only one headline is chosen, in this priority: Absorbed, then Deflected, then
			// Delayed, then success, then the failure kind. An absorbed spell never reports
			// success or failure.
			if (this.IsAbsorbed)
			{
				// The lost-Phemes wording is used only for a positive count; zero or a negative
				// count uses the short wording.
				if (this.AbsorbedPhemeCount > 0)
				{
					element.InnerXml += (FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
						"The {0} was Absorbed{1}, losing {2} Phemes.",
						FeedbackXmlHelper.WrapEntity(wrapType, this.ActionEntityBaseGuid),
						this.GetOptionalByTargetSectionText(wrapType), this.AbsorbedPhemeCount.ToString()));
				}
				else
				{
					element.InnerXml += (FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
						"The {0} was Absorbed{1}.",
						FeedbackXmlHelper.WrapEntity(wrapType, this.ActionEntityBaseGuid),
						this.GetOptionalByTargetSectionText(wrapType)));
				}
			}
			else if (IsDeflected)
			{
				element.InnerXml += (FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
					"The {0} was Deflected{1}.",
					FeedbackXmlHelper.WrapEntity(wrapType, this.ActionEntityBaseGuid),
					this.GetOptionalByTargetSectionText(wrapType)));
			}
			else if (IsDelayed)
			{
				element.InnerXml += (FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
					"The {0} was Delayed{1} for {2} Phases.",
					FeedbackXmlHelper.WrapEntity(wrapType, this.ActionEntityBaseGuid),
					this.GetOptionalByTargetSectionText(wrapType), this.DelayDuration.ToString()));
			}
			else if (ExecutionStatus == ExecutionStatus.Success)
			{
				element.InnerXml += (this.GetActionEntityBaseOnTarget(wrapType,
					"You successfully cast {0}{1}.", true));
			}
			else if (this.HasAllRequiredPhemes)
			{
				element.InnerXml += this.GetActionEntityBaseOnTarget(wrapType, 
					"You failed to cast {0}{1}.", true);
			}
			else
			{
				element.InnerXml += this.GetActionEntityBaseOnTarget(wrapType, 
					"You failed to cast {0}{1}, because some Phemes were in opposition to each other!", true);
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
			this.AppendSeconThirdSectionsFeedbackXml(wrapType, element);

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
			this.AppendSeconThirdSectionsFeedbackXml(wrapType, element);

			base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);
		}

		/// <summary>
		/// Uses the same priority as the first section, but the text is written from an observer's
		/// point of view. GetOptionalTargetSectionText adds a trailing space, so "{0}Absorbed"
		/// becomes "X Absorbed", or just "Absorbed" when there is no target.
		/// </summary>
		private void AppendSeconThirdSectionsFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element)
		{
			if (this.IsAbsorbed)
			{
				if (this.AbsorbedPhemeCount > 0)
				{
					element.InnerXml += (FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
						"{0}Absorbed {1} Phemes from {2}’s {3}.",
						this.GetOptionalTargetSectionText(wrapType), this.AbsorbedPhemeCount.ToString(),
						this.GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, this.ActionEntityBaseGuid)));
				}
				else
				{
					element.InnerXml += (FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
						"{0}Absorbed {1}’s {2}.",
						this.GetOptionalTargetSectionText(wrapType), this.GetInitiator(wrapType),
						FeedbackXmlHelper.WrapEntity(wrapType, this.ActionEntityBaseGuid)));
				}
			}
			else if (IsDeflected)
			{
				element.InnerXml += (FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
					"{0}Deflected {1}’s {2}.",
					this.GetOptionalTargetSectionText(wrapType), this.GetInitiator(wrapType),
					FeedbackXmlHelper.WrapEntity(wrapType, this.ActionEntityBaseGuid)));
			}
			else if (IsDelayed)
			{
				element.InnerXml += (FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
					"{0}Delayed {1}’s {2} for {3} Phases.",
					this.GetOptionalTargetSectionText(wrapType), this.GetInitiator(wrapType),
					FeedbackXmlHelper.WrapEntity(wrapType, this.ActionEntityBaseGuid), this.DelayDuration.ToString()));
			}
			else if (ExecutionStatus == ExecutionStatus.Success)
			{
				element.InnerXml += (this.GetActionEntityBaseOnTarget(wrapType, 
					"{0} successfully cast {1}{2}", false));
			}
			else if (this.HasAllRequiredPhemes)
			{
				element.InnerXml += this.GetActionEntityBaseOnTarget(wrapType, 
					"{0} failed to cast {1}{2}", false);
			}
			else
			{
				element.InnerXml +=  this.GetActionEntityBaseOnTarget(wrapType, 
					"{0} failed to cast {1}{2}, because some Phemes were in opposition to each other!", false);
			}
		}
	}
}
