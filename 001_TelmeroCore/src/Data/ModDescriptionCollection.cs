/*
 * List of mod descriptions that can report the FileName of each item whose Checked is true.
 */
using System.Collections.Generic;

namespace Telmero.Core.Data
{
    public class ModDescriptionCollection : List<ModDescription>
    {
        public List<string> GetModsFilenames()
        {
            List<string> filenames = new List<string>();

            foreach (ModDescription description in this)
            {
                // Null and false are both skipped; the cast is reached only after null is ruled
                // out.
                if( description.Checked != null && (bool)description.Checked)
                    filenames.Add(description.FileName);
            }

            return filenames;
        }
    }
}
