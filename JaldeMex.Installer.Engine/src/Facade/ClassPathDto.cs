/*
 * Holds a list of class paths, each a list of weighted, translated elements, and picks the one
 * element meant for display.
 */
using System.Collections.Generic;

namespace JaldeMex.Installer.Engine.Facade
{
    public class ClassPathDto
    {
        public List<ClassPathElementDto> ClassPathElement { get; set; }
    }

    public class ClassPathElementDto
    {
        public int Weight { get; set; }
        public string Translation { get; set; }
    }

    public class ClassPathListDto : List<ClassPathDto>
    {
        /// <summary>
        /// Takes the last element of the last class path, for example [[a, b], [c, d]] gives d. It
        /// returns null only when there are no class paths, and indexing throws if the last path
        /// has no elements.
        /// </summary>
        public ClassPathElementDto GetDisplayClassPathElement()
        {
            if (Count > 0)
            {
                List<ClassPathElementDto> element = this[Count - 1].ClassPathElement;

                return element[element.Count - 1];
            }

            return null;
        }
    }
}
