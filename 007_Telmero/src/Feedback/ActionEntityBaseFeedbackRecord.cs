using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ContentModel;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Feedback
{
    using Ability = ContentModel.Ability;
	/// <summary>
	/// Representa un registro de retroalimentación, donde se registran 
	/// todos los cambios y efectos que origina un ActionEntityBase durante 
	/// su ejecución. Este es implementado por los registros de retroalimentación,
	/// como <see cref="UseAbilityFeedbackRecord"/> o <see cref="UseSpellFeedbackRecord"/>.
	/// </summary>
	public abstract class ActionEntityBaseFeedbackRecord : FeedbackRecord, ICollectionFeedbackRecord
	{
		/// <summary>
		/// Guid.Empty means no action entity is linked; ActionEntityBase then resolves through
		/// Repository.GetObject with an empty key, so callers must handle a null result.
		/// </summary>
		private Guid _actionEntityBase = Guid.Empty;
		/// <summary>
		/// Left null until first read; FeedbackItems creates the list lazily, so a record that
		/// never touches it stays cheap, and the setter may still assign null.
		/// </summary>
		private IList<EffectFeedbackRecordItem> _feedbackItems;
		private EffectSectionInfo _target;

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="ActionEntityBaseFeedbackRecord"/>.
		/// </summary>
		protected ActionEntityBaseFeedbackRecord()
		{
		}

		/// <summary>
		/// Obtiene un bool que indica si los resultados del <see cref="FeedbackRecord"/>
		/// fueron dados al target Player
		/// </summary>
		/// <value><c>true</c> si es target player; de lo contrario, <c>false</c>.</value>
		public bool IsPlayerTarget
		{
			get
			{
				// A record with no target is never treated as aimed at the player.
				if (Target == null)
				{
					return false;
				}

				// The player counts as the target only when the player is the single entity in the
				// section; a group that includes the player returns false, so text names the group
				// instead of "You".
				var ents = Target.GetEntities();
				return ents.Contains(Repository.Game.SystemObjects.Player) && ents.Count == 1;
			}
		}

		/// <summary>
		/// Indica el <see cref="ActionEntityBase"/> que se esta registrando en el 
		/// <see cref="ActionEntityBaseFeedbackRecord"/>.
		/// </summary>
		/// <value>Un <see cref="Guid"/> que representa el <see cref="ActionEntityBase.Guid"/> en cuestión.</value>
		public Guid ActionEntityBaseGuid
		{
			get { return this._actionEntityBase; }
			set { this._actionEntityBase = value; }
		}

		/// <summary>
		/// Indica con que <see cref="ActionEntityBase"/> se relaciona este 
		/// <see cref="ActionEntityBaseFeedbackRecord"/>.
		/// </summary>
		/// <value>
		/// La instancia de <see cref="ActionEntityBase"/> en cuestión.
		/// </value>
		public ActionEntityBase ActionEntityBase
		{
			// Looked up on every read rather than cached, so the result follows whatever the
			// repository holds now and is null when the guid is unknown or the object is not an
			// ActionEntityBase.
			get { return Repository.GetObject(ActionEntityBaseGuid) as ActionEntityBase; }
		}

		/// <summary>
		/// Obtiene una lista de <see cref="EffectFeedbackRecordItem"/>,
		/// en la cual se listan los cambios y efectos que genera un 
		/// <see cref="ActionEntityBase"/> en su ejecución.
		/// </summary>
		public IList<EffectFeedbackRecordItem> FeedbackItems
		{
			get
			{
				// Assigning null through the setter is allowed; the next read replaces it with an
				// empty list, so readers never see null.
				if (this._feedbackItems == null)
				{
					this._feedbackItems = new List<EffectFeedbackRecordItem>();
				}
				return this._feedbackItems;
			}
			set { this._feedbackItems = value; }
		}

		/// <summary>
		/// Obtiene o establece el <see cref="EffectSectionInfo"/> que muestra 
		/// las estadísticas relacionadas con el target del <see cref="ActionEntityBase"/> en cuestión.
		/// </summary>
		/// <value>El <see cref="EffectSectionInfo"/> con las estadísticas del target.</value>
		public EffectSectionInfo Target
		{
			get { return this._target; }
			set { this._target = value; }
		}

		/// <summary>
		/// Obtiene o establece un valor que indica si hay efectos de auto absorción.
		/// </summary>
		/// <value><c>true</c> si hay auto absorción; de lo contrario, <c>false</c>.</value>
		public bool IsAbsorbed { get; set; }

		/// <summary>
		/// Obtiene o establece un valor que indica si hay efectos de deflexión.
		/// </summary>
        /// <value><c>true</c> si hay deflexión; de lo contrario, <c>false</c>.</value>
		public bool IsDeflected { get; set; }

		/// <summary>
		/// Obtiene o establece un valor que indica si puede poseer efectos de auto delayed.
		/// </summary>
		/// <value><c>true</c> si hay delayed; de lo contrario, <c>false</c>.</value>
		public bool IsDelayed { get; set; }

		/// <summary>
		/// Obtiene o establece un valor que indica la cantidad de <see cref="Pheme"/>
		/// que el <see cref="ActionEntityBase"/> en cuestión fue absorvido.
		/// </summary>
		/// <value>Un valor <see cref="Int32"/> que representa la cantidad de <see cref="Pheme"/>.</value>
		public int AbsorbedPhemeCount { get; set; }

		/// <summary>
		/// Obtiene o establece un valor que indica el tiempo en que el <see cref="ActionEntityBase"/>
		/// en cuestión se delayed.
		/// </summary>
        /// <value>Un valor <see cref="Int32"/> que representa el tiempo en la que esta delayed.</value>
		public int DelayDuration { get; set; }

		/// <summary>
		/// Obtiene o establece un valor que indica si hay un <see cref="EffectType.TargetArea"/>
		/// durante la ejecución del <see cref="ActionEntityBase"/>.
		/// </summary>
        /// <value><c>true</c> si hay un efecto Area; de lo contrario, <c>false</c>.</value>
		public bool HasAreaEffect { get; set; }

		/// <summary>
		/// Obtiene o establece un valor que indica si hay un <see cref="EffectType.TargetDemesne"/>
		/// durante la ejecución del <see cref="ActionEntityBase"/>.
		/// </summary>
		/// <value><c>true</c> si hay un efecto Demesne; de lo contrario, <c>false</c>.</value>
		public bool HasDemesneEffect { get; set; }
		
		/// <summary>
		/// Obtiene o establece un valor que indica si hay un <see cref="AbilityEffectType.Maximize"/>
		/// durante la ejecución del <see cref="ActionEntityBase"/>.
		/// </summary>
		/// <value><c>true</c> si hay un efecto Maximize; de lo contrario, <c>false</c>.</value>
		public bool HasMaximizeEffect { get; set; }
		
		/// <summary>
		/// Obtiene o establece un valor que indica si hay un <see cref="AbilityEffectType.Minimize"/>
		/// durante la ejecución del <see cref="ActionEntityBase"/>.
		/// </summary>
        /// <value><c>true</c> si hay un efecto Minimize; de lo contrario, <c>false</c>.</value>
		public bool HasMinimizeEffect { get; set; }
		
		/// <summary>
		/// Obtiene o establece un valor que indica si hay un <see cref="AbilityEffectType.Obscurity"/>
		/// durante la ejecución del <see cref="ActionEntityBase"/>.
		/// </summary>
		/// <value><c>true</c> si hay un efecto de Obscurity; de lo contrario, <c>false</c>.</value>
		public bool HasObscurityEffect { get; set; }
		
		/// <summary>
		/// Obtiene o establece un valor que indica la cantidad de chance de éxito de 
		/// un efecto <see cref="AbilityEffectType.Obscurity"/>.
		/// </summary>
        /// <value>Un valor <see cref="Int32"/> que representa el porcentaje de éxito.</value>
		public int ObscurityMagnitude { get; set; }
		
		/// <summary>
		/// Obtiene o establece un valor que indica si hay un resultado de acción 
		/// sobre el efecto <see cref="AbilityEffectType.Obscurity"/>.
		/// </summary>
        /// <value><c>true</c> si hay un resultado Obscurity; de lo contrario, <c>false</c>.</value>
		public bool HasObscurityResult { get; set; }

		/// <summary>
		/// Obtiene o establece un valor que indica si hay un <see cref="AbilityEffectType.Spellcloak"/>
		/// durante la ejecución del <see cref="ActionEntityBase"/>.
		/// </summary>
        /// <value><c>true</c> si hay un efecto Spellcloak; de lo contrario, <c>false</c>.</value>
		public bool HasSpellcloakEffect { get; set; }
		
		/// <summary>
		/// Obtiene o establece un valor que indica la cantidad de chance de éxito de 
		/// un efecto <see cref="AbilityEffectType.Spellcloak"/>.
		/// </summary>
        /// <value>Un valor <see cref="Int32"/> que representa el porcentaje de éxito.</value>
		public int SpellcloakMagnitude { get; set; }
		
		/// <summary>
		/// Obtiene o establece un valor que indica si hay un resultado de acción 
		/// sobre el efecto <see cref="AbilityEffectType.Spellcloak"/>.
		/// </summary>
        /// <value><c>true</c> si hay un resultado Spellcloak; de lo contrario, <c>false</c>.</value>
		public bool HasSpellcloakResult { get; set; }

		/// <summary>
		/// Guarda el <see cref="ActionEntityBaseFeedbackRecord"/> en la dirección de memoria indicada.
		/// </summary>
        /// <param name="stream">La dirección de memoria a registrar.</param>
		public override void SaveToStream(Stream stream)
		{
			// The field order below is the file format. LoadFromStream must read exactly the same
			// fields in exactly the same order and widths; adding, removing or reordering one
			// field here without the matching change there shifts every later value and corrupts
			// the rest of the record.
			base.SaveToStream(stream);

			// Items are written before the action guid, so the loader reads them first as well.
			this.WriteFeedbackRecordItemList(FeedbackItems, stream);

			PersistEntitySerializer.WriteGuid(this._actionEntityBase, stream);
			PersistEntitySerializer.WriteBoolean(this.IsAbsorbed, stream);
			PersistEntitySerializer.WriteBoolean(this.IsDeflected, stream);
			PersistEntitySerializer.WriteBoolean(this.IsDelayed, stream);
			PersistEntitySerializer.WriteInt32(this.AbsorbedPhemeCount, stream);
			PersistEntitySerializer.WriteInt32(this.DelayDuration, stream);
			PersistEntitySerializer.WriteBoolean(this.HasAreaEffect, stream);
			PersistEntitySerializer.WriteBoolean(this.HasDemesneEffect, stream);
			PersistEntitySerializer.WriteBoolean(this.HasMaximizeEffect, stream);
			PersistEntitySerializer.WriteBoolean(this.HasMinimizeEffect, stream);
			PersistEntitySerializer.WriteBoolean(this.HasObscurityEffect, stream);
			PersistEntitySerializer.WriteInt32(this.ObscurityMagnitude, stream);
			PersistEntitySerializer.WriteBoolean(this.HasObscurityResult, stream);
			PersistEntitySerializer.WriteBoolean(this.HasSpellcloakEffect, stream);
			PersistEntitySerializer.WriteInt32(this.SpellcloakMagnitude, stream);
			PersistEntitySerializer.WriteBoolean(this.HasSpellcloakResult, stream);

			// A type byte always precedes the target, even when it is null, so the loader can tell
			// whether a target body follows. The body is written only when the target exists.
			PersistEntitySerializer.WriteByte((byte)EffectSectionInfoFactory.GetSectionInfoType(this._target), stream);
			if (this._target != null)
			{
				this._target.SaveToStream(stream);
			}
		}

		/// <summary>
		/// Each item is preceded by its EffectType byte so the loader can create the right subclass
		/// before it reads the item's own data.
		/// </summary>
		private void WriteFeedbackRecordItemList(IList<EffectFeedbackRecordItem> value, Stream stream)
		{
			if (value != null)
			{
				PersistEntitySerializer.WriteInt32(value.Count, stream);
				for (int i = 0; i < value.Count; i++)
				{
					// The cast keeps only the low 8 bits, so EffectType values must fit in a byte
					// to survive a save and reload.
					PersistEntitySerializer.WriteByte((byte)value[i].EffectType, stream);
					value[i].SaveToStream(stream);
				}
			}
			else
			{
				// A null list is stored as a count of zero, so it reloads as an empty list, not as
				// null.
				PersistEntitySerializer.WriteInt32(0, stream);
			}
		}
		
		/// <summary>
		/// Carga el <see cref="ActionEntityBaseFeedbackRecord"/> en la dirección de memoria indicada.
		/// </summary>
        /// <param name="stream">La dirección de memoria a cargar.</param>
		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			// Read order must mirror SaveToStream field for field; see the note there.
			this.FeedbackItems = this.ReadFeedbackRecordItemList(stream);

			this._actionEntityBase = PersistEntitySerializer.ReadGuid(stream);
			this.IsAbsorbed = PersistEntitySerializer.ReadBoolean(stream);
			this.IsDeflected = PersistEntitySerializer.ReadBoolean(stream);
			this.IsDelayed = PersistEntitySerializer.ReadBoolean(stream);
			this.AbsorbedPhemeCount= PersistEntitySerializer.ReadInt32(stream);
			this.DelayDuration = PersistEntitySerializer.ReadInt32(stream);
			this.HasAreaEffect = PersistEntitySerializer.ReadBoolean(stream);
			this.HasDemesneEffect = PersistEntitySerializer.ReadBoolean(stream);
			this.HasMaximizeEffect = PersistEntitySerializer.ReadBoolean(stream);
			this.HasMinimizeEffect = PersistEntitySerializer.ReadBoolean(stream);
			this.HasObscurityEffect = PersistEntitySerializer.ReadBoolean(stream);
			this.ObscurityMagnitude = PersistEntitySerializer.ReadInt32(stream);
			this.HasObscurityResult = PersistEntitySerializer.ReadBoolean(stream);
			this.HasSpellcloakEffect = PersistEntitySerializer.ReadBoolean(stream);
			this.SpellcloakMagnitude = PersistEntitySerializer.ReadInt32(stream);
			this.HasSpellcloakResult = PersistEntitySerializer.ReadBoolean(stream);

			EffectSectionInfoType sectionInfoType = (EffectSectionInfoType)PersistEntitySerializer.ReadByte(stream);
			// None means the save wrote no target body, so nothing more is read and _target keeps
			// its current value. It is not reset to null here.
			if (sectionInfoType != EffectSectionInfoType.None)
			{
				this._target = EffectSectionInfoFactory.GetEffectSectionInfo(sectionInfoType);
				this._target.LoadFromStream(stream);
			}
		}

		/// <summary>
		/// Reverses WriteFeedbackRecordItemList: a count, then for each item a type byte and the
		/// item body. A count of zero or less gives an empty list.
		/// </summary>
		private List<EffectFeedbackRecordItem> ReadFeedbackRecordItemList(Stream stream)
		{
			int count = PersistEntitySerializer.ReadInt32(stream);

			var returnValue = new List<EffectFeedbackRecordItem>();
			for (int i = 0; i < count; i++)
			{
				EffectType effectType = (EffectType)PersistEntitySerializer.ReadByte(stream);
				EffectFeedbackRecordItem item 
					= EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem(effectType);
				item.LoadFromStream(stream);
				// Owner is not part of the stream, so it is reattached here to point each loaded
				// item back at this record.
				item.Owner = this;
				returnValue.Add(item);
			}

			return returnValue;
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
			// The base text goes in first, then the visualization, then the modifier lines, then
			// the per-item lines; this order is the order the text appears in.
			base.AppendFirstSectionFeedbackXml(wrapType, element, addImages);

			if (addImages)
			{
				this.AppendFeedbackRecordVizualisation(element);
			}

			// Plain Text output uses Subtext for nested lines; every other wrap type gets
			// SubtextTag.
			FeedbackWrapTextType subWrap = FeedbackWrapTextType.SubtextTag;
			if (wrapType == FeedbackWrapTextType.Text)
			{
				subWrap = FeedbackWrapTextType.Subtext;
			}

			this.AppendFirstSectionModifyEffectsFeedback(subWrap, element);
			this.AppendFirstSectionEffects(subWrap, element);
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
			base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);

			if (addImages)
			{
				this.AppendFeedbackRecordVizualisation(element);
			}

			FeedbackWrapTextType subWrap = FeedbackWrapTextType.SubtextTag;
			if (wrapType == FeedbackWrapTextType.Text)
			{
				subWrap = FeedbackWrapTextType.Subtext;
			}

			this.AppendSecondSectionModifyEffectsFeedback(subWrap, element);
			this.AppendSecondSectionEffects(subWrap, element);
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
			base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);

			if (addImages)
			{
				this.AppendFeedbackRecordVizualisation(element);
			}

			FeedbackWrapTextType subWrap = FeedbackWrapTextType.SubtextTag;
			if (wrapType == FeedbackWrapTextType.Text)
			{
				subWrap = FeedbackWrapTextType.Subtext;
			}

			// The third section reuses the second section's modifier text but leaves out the
			// per-item effect lines.
			this.AppendSecondSectionModifyEffectsFeedback(subWrap, element);
		}

		/// <summary>
		/// Obtiene un <see cref="String"/> que indica el nombre de la entidad que 
		/// inicia la acción registrada en el <see cref="ActionEntityBaseFeedbackRecord"/>.
		/// </summary>
        /// <param name="wrapType">El <see cref="FeedbackWrapTextType"/> a utilizar.</param>
        /// <returns>El <see cref="String"/> en cuestión.</returns>
		public string GetInitiator(FeedbackWrapTextType wrapType)
		{
			// Hidden or missing initiators are shown as "Somebody": the DeusExMachina system
			// object, an unresolved Initiator, or an action whose cloak took effect.
			if (InitiatorGuid == Repository.Game.SystemObjects.DeusExMachina.Guid || Initiator == null)
			{
				return "Somebody";
			}

			if (ActionEntityBase is Spell && HasSpellcloakEffect && HasSpellcloakResult)
			{
				return "Somebody";
			}

			// For abilities this pairs the Obscurity effect with the Obscurity result flag.
			if (ActionEntityBase is Ability && HasObscurityEffect && HasObscurityResult)
			{
				return "Somebody";
			}

			return FeedbackXmlHelper.WrapEntity(wrapType, InitiatorGuid);
		}

		private void AppendFeedbackRecordVizualisation(XmlElement element)
		{
			if (ActionEntityBase == null)
			{
				return;
			}

			// Works on a copy, so removing action types without usable 1024x768 content does not
			// change ActionEntityBase.ActionTypes.
			List<ActionType> actionTypeList = new List<ActionType>(ActionEntityBase.ActionTypes);
			// Walks backward so RemoveAt does not shift the entries that have not been checked
			// yet.
			for (int i = actionTypeList.Count - 1; i >= 0; i--)
			{
				if (actionTypeList[i].Visualization == null
					|| actionTypeList[i].Visualization.Content1024768 == null
					|| actionTypeList[i].Visualization.Content1024768.Length == 0)
				{
					actionTypeList.RemoveAt(i);
				}
			}

			if (actionTypeList.Count == 0)
			{
				// When no action type has a picture, Guid.Empty is still wrapped, so a
				// visualization element is always appended.
				element.InnerXml += FeedbackXmlHelper.WrapVisualization(Guid.Empty);	
			}
			else
			{
				// Picks one of the remaining pictures at random, so repeated renders of the same
				// record can show different images.
				element.InnerXml += FeedbackXmlHelper.WrapVisualization(
					actionTypeList[RandomGenerator.Next(actionTypeList.Count)].Visualization.Guid);
			}
		}

		/// <summary>
		/// These flags are not exclusive; each true flag adds its own line, in this order. Area and
		/// Demesne can both show.
		/// </summary>
		private void AppendFirstSectionModifyEffectsFeedback(FeedbackWrapTextType wrapType, XmlElement element)
		{
			if (HasAreaEffect)
			{
				element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, 
					"You affected everything in the area.");
			}

			if (HasDemesneEffect)
			{
				element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
					"You affected everything in the area, except yourself.");
			}

			if (HasMaximizeEffect)
			{
				element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
					"You will now Roll the maximum possible.");
			}

			if (HasMinimizeEffect)
			{
				element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
					"You will now roll the minimum possible.");
			}

			if (HasObscurityEffect)
			{
				element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
					"You have a {0}% chance of your deed being hidden.", ObscurityMagnitude.ToString());
			}

			if (HasSpellcloakEffect)
			{
				element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, 
					"You have a {0}% chance of your spell being hidden.", SpellcloakMagnitude.ToString());
			}
		}

		/// <summary>
		/// Only Maximize and Minimize are repeated for other viewers, and they are phrased with the
		/// initiator's name; area and hiding effects appear only in the first section.
		/// </summary>
		private void AppendSecondSectionModifyEffectsFeedback(FeedbackWrapTextType wrapType, XmlElement element)
		{
			if (HasMaximizeEffect)
			{
				element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, 
					"{0} will now Roll the maximum possible.", this.GetInitiator(wrapType));
			}

			if (HasMinimizeEffect)
			{
				element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
					"{0} will now roll the minimum possible.", this.GetInitiator(wrapType));
			}
		}

		private void AppendFirstSectionEffects(FeedbackWrapTextType wrapType, XmlElement element)
		{
			foreach (EffectFeedbackRecordItem item in FeedbackItems)
			{
				element.InnerXml += item.GetFirstSectionEffectFeedbackText(wrapType);
			}
		}

		private void AppendSecondSectionEffects(FeedbackWrapTextType wrapType, XmlElement element)
		{
			foreach (EffectFeedbackRecordItem item in FeedbackItems)
			{
				element.InnerXml += item.GetSecondSectionEffectFeedbackText(wrapType);
			}
		}

		/// <summary>
		/// Método útil para obtener un <see cref="String"/> que 
		/// indique la relación que hay entre el <see cref="EffectSectionInfo"/> 
		/// y la entidad que inicia la acción del <see cref="ActionEntityBase"/>.
		/// </summary>
		/// <param name="wrapType">El <see cref="FeedbackWrapTextType"/> a utilizar.</param>
		/// <returns>Un <see cref="String"/> que indica el resultado.</returns>
		protected string GetOptionalByTargetSectionText(FeedbackWrapTextType wrapType)
		{
			// A two-entity section supplies its own wording, so " by " is left out. The result is
			// empty when there is no target text.
			if (Target is TwoEntitiesEffectSectionInfo)
			{
				return this.GetOptionalTarget(wrapType, " {0}");
			}

			return this.GetOptionalTarget(wrapType, " by {0}");
		}

		/// <summary>
		/// Método útil para obtener un <see cref="String"/> que 
		/// indique la relación que hay entre el <see cref="EffectSectionInfo"/> 
		/// y la entidad que inicia la acción del <see cref="ActionEntityBase"/>.
		/// </summary>
        /// <param name="wrapType">El <see cref="FeedbackWrapTextType"/> a utilizar.</param>
        /// <returns>Un <see cref="String"/> que indica el resultado.</returns>
		protected string GetOptionalOnTargetSectionText(FeedbackWrapTextType wrapType)
		{
			var returnValue = this.GetOptionalTarget(wrapType, " on {0}");

			if (Target is TwoEntitiesEffectSectionInfo)
			{
				// With the leading " on ", "between " is removed, so a two-entity target reads "on
				// A and B"-style rather than "on between ...".
				return returnValue.Replace("between ", "");
			}

			return returnValue;
		}

		/// <summary>
		/// Método útil para obtener un <see cref="String"/> que 
		/// indique la relación que hay entre el <see cref="EffectSectionInfo"/> 
		/// y la entidad que inicia la acción del <see cref="ActionEntityBase"/>.
		/// </summary>
        /// <param name="wrapType">El <see cref="FeedbackWrapTextType"/> a utilizar.</param>
        /// <returns>Un <see cref="String"/> que indica el resultado.</returns>
		protected string GetOptionalTargetSectionText(FeedbackWrapTextType wrapType)
		{
			return this.GetOptionalTarget(wrapType, "{0} ");
		}
        		
		/// <summary>
        /// Método útil para obtener un <see cref="String"/> que 
        /// indique la relación que hay entre el <see cref="EffectSectionInfo"/> y la entidad
        /// que inicia la acción del <see cref="ActionEntityBase"/>.        
		/// </summary>
        /// <param name="wrapType">El <see cref="FeedbackWrapTextType"/> a utilizar.</param>
        /// <param name="formatString">Un <see cref="String"/> que indica el formato de salida.</param>
		/// <returns>Un <see cref="String"/> que indica el resultado.</returns>
		protected string GetOptionalTarget(FeedbackWrapTextType wrapType, string formatString)
		{
			// The player check comes before the null check, but IsPlayerTarget is already false
			// for a null target, so the order only decides that "You" wins over the section text.
			if (this.IsPlayerTarget)
			{
				return string.Format(formatString, "You");
			}

			if (Target == null)
			{
				return string.Empty;
			}

			var s = Target.GetEffectSectionInfoText(wrapType);
			// When the section has no text, the whole format is dropped, so no dangling " on " or
			// " by " is left behind.
			if (string.IsNullOrEmpty(s))
			{
				return string.Empty;
			}
			
			return string.Format(formatString, s);
		}

		/// <summary>
        /// Método útil para obtener un <see cref="String"/> que 
        /// indique la relación que hay entre el <see cref="ActionEntityBase"/> y su target.
		/// </summary>
        /// <param name="wrapType">El <see cref="FeedbackWrapTextType"/> a utilizar.</param>
        /// <param name="formatString">Un <see cref="String"/> que indica el formato de salida.</param>
        /// <param name="isFirstSection">Un valor <see cref="Boolean"/> que indica si la cadena a obtener debe estar ubicada en una primera sección del texto final.</param>
        /// <returns>Un <see cref="String"/> que indica el resultado.</returns>
		protected string GetActionEntityBaseOnTarget(FeedbackWrapTextType wrapType, string formatString, bool isFirstSection)
		{
			// Second and third sections take three arguments: {0} initiator, {1} action, {2}
			// target phrase. The first section takes two: {0} action, {1} target phrase.
			if (!isFirstSection)
			{
				return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, formatString,
					this.GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, this.ActionEntityBaseGuid),
				    this.GetOptionalOnTargetSectionText(wrapType));
			}

			// In the first section the reader is the actor, so a self-target is removed, for
			// example "You succeeded at using X on You." becomes "...using X.". This only matches
			// the exact text " on You".
			return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, formatString, 
				FeedbackXmlHelper.WrapEntity(wrapType, this.ActionEntityBaseGuid),
				this.GetOptionalOnTargetSectionText(wrapType)).Replace(" on You", "");
		}

		/// <summary>
		/// Determina si el objeto especificado es igual al objeto actual.
		/// </summary>
		/// <param name="obj">El objeto que se comparará con el objeto actual.</param>
		/// <returns>
		/// <see langword="true" /> si el objeto especificado es igual que el objeto actual; 
		/// otro caso <see langword="false" />.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Records are equal when they refer to the same action entity guid, whatever their
			// other fields are, so two uses of the same spell compare as equal.
			if (obj is ActionEntityBaseFeedbackRecord)
			{
				return this._actionEntityBase.Equals(
					((ActionEntityBaseFeedbackRecord)obj)._actionEntityBase);
			}

			return base.Equals(obj);
		}

		/// <summary>
		/// Actúa como una función HASH para este Tipo.
		/// </summary>
		/// <remarks>
		/// Se recomienda que siempre que sea reemplazado el método 
		/// <see cref="M:System.Object.Equals(System.Object)"/>, también 
		/// se reemplace <see cref="M:System.Object.GetHashCode"/>.
		/// </remarks>
		/// <returns>Un HashCode.</returns>
		public override int GetHashCode()
		{
			// Kept in step with Equals: the hash uses only the action guid.
			return this._actionEntityBase.GetHashCode();
		}
	}
}
