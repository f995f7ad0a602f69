using System;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Statistic
{
	/// <summary>
	/// Implementa el <see cref="ExistenceCondition"/>, 
	/// determina su veracidad según la información suministrada.
	/// Determina un estudio continuo. 
	/// </summary>
	[Serializable]	
	public class StudyCondition : ExistenceCondition
	{
		private Character _character;
		private Clazz _clazz;

		/// <summary>
		/// Obtiene o establece el <see cref="Character"/> relacionado con el <see cref="StudyCondition"/>.
		/// </summary>
		/// <value>El <see cref="Character"/> en cuestión.</value>
		public Character Character
		{
			get { return this._character; }
			set { this._character = value; }
		}

		/// <summary>
		/// Obtiene o establece el <see cref="Clazz"/> sobre el que el <see cref="Character"/> 
		/// estudiará.
		/// </summary>
		/// <value>El <see cref="Clazz"/> sobre el que estudiara.</value>
		public Clazz Clazz
		{
			get { return this._clazz; }
			set { this._clazz = value; }
		}

		/// <summary>
		/// Método que realiza el cálculo de la condición.
		/// </summary>
		/// <returns>true si la condición se cumple; de lo contrario false.</returns>
		public override bool Check()
		{
			// The condition fails when there is no character, the character is destroyed, or the
			// class is not among the character's study classes. A null _clazz passes only if
			// StudyClasses contains null. The base check runs only after all of this passes.
			if (this._character == null 
				|| this._character.IsDestroyed 
				|| !this._character.StudyClasses.Contains(this._clazz))
			{
				return false;
			}

			return base.Check();
		}

		/// <summary>
		/// Indica la necesidad de re-calcular la veracidad de la condición.
		/// </summary>
		/// <param name="checkHour">La <see cref="TimeBasePointer"/> hora a comprobar.</param>
		/// <returns>true si se necesita re-calcular la veracidad de la condición; de lo contrario false.</returns>
		public override bool NeedCheck(TimeBasePointer checkHour)
		{
			// Always asks to be rechecked, so study can be dropped at any hour and be noticed at
			// once.
			return true;
		}

		/// <summary>
		/// Guarda el <see cref="StudyCondition"/> en la dirección de memoria indicada.
		/// </summary>
		/// <param name="stream">La dirección de memoria a registrar.</param>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			// The character is written before the class; LoadFromStream reads them in that same
			// order.
			PersistEntitySerializer.WritePersistEntity(this._character, stream);
			PersistEntitySerializer.WritePersistEntity(this._clazz, stream);
		}

		/// <summary>
		/// Carga el <see cref="StudyCondition"/> en la dirección de memoria indicada.
		/// </summary>
        /// <param name="stream">La dirección de memoria a cargar.</param>
		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			this._character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			this._clazz = PersistEntitySerializer.ReadPersistEntity<Clazz>(stream);
		}
	}
}
