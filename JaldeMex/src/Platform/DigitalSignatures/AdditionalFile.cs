/*
 * Holds a file name with the hash strings accepted for it. A null or empty name and a null hash
 * list are rejected at construction, and neither value can change afterwards.
 */
using JaldeMex.Platform.DigitalSignatures.Common;
using System;
using System.Collections.Generic;

namespace JaldeMex.Platform.DigitalSignatures
{
    public class AdditionalFile : IAdditionalFile
    {
        public AdditionalFile(string name, IEnumerable<string> hashes)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            if (hashes == null)
                throw new ArgumentNullException(nameof(hashes));
            Name = name;
            Hashes = hashes;
        }

        public string Name { get; private set; }

        public IEnumerable<string> Hashes { get; private set; }
    }
}
