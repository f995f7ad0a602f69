/*
 * A character whose first name always reads as a fixed label and whose surname is always empty;
 * both setters discard whatever is assigned.
 */
using System;


namespace ContentModel
{
    [Serializable]
    public class DeusExMachina : Character
    {
        public override string FirstName
        {
            get
            {
                return "Deus Ex Machina";
            }
            set
            {
            }
        }

        public override string Surname
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }
    }
}
