using System;
using System.Collections.Generic;
using ContentModel;

namespace Telmero.GameSystems
{
    /// <summary>
    /// Hechizo con su valor de preferencia.
    /// </summary>
    [Serializable]
    public class PreferencedSpell
    {
        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="PreferencedSpell"/>.
        /// </summary>
        /// <param name="spell">El spell.</param>
        /// <param name="preferenceValue">El preference value.</param>
        public PreferencedSpell(Spell spell, int preferenceValue)
        {
            Spell = spell;
            PreferenceValue = preferenceValue;
        }

        /// <summary>
        /// Obtiene o establece el hechizo.
        /// </summary>
        /// <value>
        /// El hechizo.
        /// </value>
        public Spell Spell { get; set; }

        /// <summary>
        /// Obtiene o establece el valor de preferencia.
        /// </summary>
        /// <value>
        /// El valor de preferencia.
        /// </value>
        public int PreferenceValue { get; set; }
    }

    /// <summary>
    /// Comparador de valor de preferencia.
    /// </summary>
    internal class PreferencedSpellValueComparer : IComparer<PreferencedSpell>
    {
        /// <summary>
        /// Compara dos objetos y devuelve un valor que indica si uno de ellos es menor, igual o mayor que el otro.
        /// </summary>
        /// <param name="x">El primer objeto que se va a comparar.</param>
        /// <param name="y">El segundo objeto que se va a comparar.</param>
        /// <returns>
        /// Valor que indica el orden relativo de los objetos que se han comparado. El valor que devuelve este método 
        /// se define del siguiente modo: menor que cero si <paramref name="x"/> es 
        /// menor que <paramref name="y"/>; cero si <paramref name="x"/> es igual 
        /// que <paramref name="y"/>; o mayor que cero si <paramref name="x"/> es 
        /// mayor que <paramref name="y"/>.
        /// </returns>
        public int Compare(PreferencedSpell x, PreferencedSpell y)
        {
            // Sorts by ascending PreferenceValue, so the lowest value comes first. Neither
            // argument may be null, because both are dereferenced without a check.
            if (x.PreferenceValue < y.PreferenceValue)
                return -1;
            if (x.PreferenceValue > y.PreferenceValue)
                return 1;
            return 0;
        }
    }
}
