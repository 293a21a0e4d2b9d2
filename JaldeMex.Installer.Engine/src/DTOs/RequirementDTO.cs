/*
 * Describes the requirements a component declares. Each RequirementDTO pairs an all/any type with
 * lists of product entries and seco entries. RequirementsDTO is a list of these, and its getters
 * merge the entries of every item into one new list on each call, either unfiltered or filtered by
 * type. Each item's RequiresProduct and RequiresSeco must be non-null, because Count is read on
 * them without a check.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.Installer.Engine.DTOs
{
    public class RequirementDTO
    {
        public RequiresTypeDTO RequiresType { get; set; }
        public IReadOnlyCollection<RequiresEntryDTO> RequiresProduct { get; set; }
        public IReadOnlyCollection<RequiresEntryDTO> RequiresSeco { get; set; }
    }

    /// <summary>
    /// Derives from List so items are added directly, and the merging getters read whatever the
    /// list holds at the moment they are called.
    /// </summary>
    public class RequirementsDTO : List<RequirementDTO>
    {
        public IReadOnlyCollection<RequiresEntryDTO> RequiresProduct
        {
            get
            {
                List<RequiresEntryDTO> requiresEntryDTO = new List<RequiresEntryDTO>();

                // Entries keep item order, then each item's own entry order, and duplicates across
                // items are not removed.
                foreach (var entry in this)
                {
                    if (entry.RequiresProduct.Count > 0)
                    {
                        requiresEntryDTO.AddRange(entry.RequiresProduct);
                    }
                }

                return requiresEntryDTO;
            }
        }

        public IReadOnlyCollection<RequiresEntryDTO> RequiresSeco
        {
            get
            {
                List<RequiresEntryDTO> requiresEntryDTO = new List<RequiresEntryDTO>();

                foreach (var entry in this)
                {
                    if (entry.RequiresSeco.Count > 0)
                    {
                        requiresEntryDTO.AddRange(entry.RequiresSeco);
                    }
                }

                return requiresEntryDTO;
            }
        }

        public IReadOnlyCollection<RequiresEntryDTO> RequiresSecoAll
        {
            get
            {
                List<RequiresEntryDTO> requiresEntryDTO = new List<RequiresEntryDTO>();

                foreach (var entry in this)
                {
                    // Example: item 1 is all with seco [A] and item 2 is any with [B, C]. Then
                    // RequiresSecoAll gives [A], RequiresSecoAny gives [B, C] and RequiresSeco
                    // gives [A, B, C].
                    if (entry.RequiresSeco.Count > 0 && entry.RequiresType == RequiresTypeDTO.all)
                    {
                        requiresEntryDTO.AddRange(entry.RequiresSeco);
                    }
                }

                return requiresEntryDTO;
            }
        }

        public IReadOnlyCollection<RequiresEntryDTO> RequiresSecoAny
        {
            get
            {
                List<RequiresEntryDTO> requiresEntryDTO = new List<RequiresEntryDTO>();

                foreach (var entry in this)
                {
                    if (entry.RequiresSeco.Count > 0 && entry.RequiresType == RequiresTypeDTO.any)
                    {
                        requiresEntryDTO.AddRange(entry.RequiresSeco);
                    }
                }

                return requiresEntryDTO;
            }
        }
    }

    public class RequiresEntryDTO
    {
        public String Name { get; set; }
        /// <summary>
        /// The bounds are held as System.Version objects, whereas ComponentInfoDto keeps its own
        /// version as a string.
        /// </summary>
        public Version MinVersion { get; set; }
        public Version MaxVersion { get; set; }
    }
}
