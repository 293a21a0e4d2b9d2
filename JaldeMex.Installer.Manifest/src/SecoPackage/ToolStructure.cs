/*
 * XML-mapped parts of the package manifest for artifact descriptions, class paths, descriptions,
 * product languages and required licenses. Most of them have a Validate method that throws on the
 * first missing value. A class path is an ordered list of elements. It can be read either from
 * ClassPathElement children or from older slash-separated text. ClassPathes picks the last element
 * of its last path for display.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.SecoPackage
{
    public class ArtifactDescriptions
    {
        [XmlElement("SingleArtifact")]
        public List<SingleArtifact> SingleArtifacts { get; set; }

        public void Validate()
        {
            // Once the element is present, at least one SingleArtifact is required; each one is
            // then validated in turn.
            if (SingleArtifacts == null || SingleArtifacts.Count == 0)
            {
                throw new Exception("ArtifactDescriptions must contain one element of type SingleArtifact");
            }
            foreach (SingleArtifact artifact in SingleArtifacts)
            {
                artifact.Validate();
            }
        }
    }
    
    #region Classpath

    public class ClassPath
    {
        public void Validate()
        {
            // A path must hold at least one element, and no element may have empty text.
            if(ClassPathElement == null || ClassPathElement.Count == 0)
            {
                throw new Exception("ClassPath needs at least one ClassPathElement");
            }

            foreach(ClassPathElement element in ClassPathElement)
            {
                element.Validate();
            }
        }

        /// <summary>
        /// This is the item collection of all ancestors of the current item. Attention: The first level item is on position 0 and the child item is last item.
        /// </summary>
        [XmlElement("ClassPathElement")]
        public List<ClassPathElement> ClassPathElement { get; set; }


        // Writer only used for backward compatibility
        [XmlText]
        public string DeprecatedClassPath
        {
            // Returns empty text, so serializing never writes the slash-separated form back; only
            // reading uses it.
            get { return ""; }
            set 
            { 
                // Old format: the whole path as text, split on '/'. Example: A/B/C gives elements
                // A, B and C in text order, each with weight 9999, while A//B yields an empty
                // middle element that Validate rejects. Any elements set before are replaced.
                string[] splittedClassPathes = value.Split('/');
                ClassPathElement = new List<JaldeMex.Installer.Manifest.SecoPackage.ClassPathElement>();
                foreach (string splittedClassPathEntry in splittedClassPathes)
                {
                    ClassPathElement element = new ClassPathElement()
                    {
                        Translation = splittedClassPathEntry,
                        Weight = 9999
                    };
                    ClassPathElement.Add(element);
                }
            }
        }

    }

    public class ClassPathElement
    {
        public ClassPathElement()
        {
            // Weight 9999 stays whenever the Weight attribute is missing or the element comes from
            // the old text format.
            Weight = 9999;
        }

        [XmlText]
        public string Translation { get; set; }
        [XmlAttribute("Weight")]
        public int Weight { get; set; }

        public void Validate()
        {
            if (string.IsNullOrEmpty(Translation))
            {
                throw new Exception("ClassPathElement must not be null or emtpy");
            }
        }
    }

    public class ClassPathes : List<ClassPath>
    {
        public ClassPathes()
        {
        }

        /// <summary>
        /// Builds a single path that holds just the given element.
        /// </summary>
        public ClassPathes(ClassPathElement _element)
        {
            Add(new ClassPath());
            this[0].ClassPathElement = new List<ClassPathElement>();
            this[0].ClassPathElement.Add(_element);
        }

        /// <summary>
        /// Returns the last element of the last path. Example: paths [A, B] and [C, D, E] give E.
        /// Returns null when there are no paths; the last path must hold at least one element, or
        /// indexing fails.
        /// </summary>
        public ClassPathElement GetDisplayClassPathElement()
        {
            if (this.Count > 0)
            {
                List<ClassPathElement> displayHierarchy = this[this.Count - 1].ClassPathElement;
                return displayHierarchy[displayHierarchy.Count - 1];
            }
            return null;
        }
    }

    #endregion

    #region Description

    /// <summary>
    /// The text content is the default string and the Translation attribute a key; Validate accepts
    /// either of the two.
    /// </summary>
    public class Description
    {
        [XmlText]
        public string DefaultValue { get; set; }
        [XmlAttribute]
        public string Translation { get; set; }

        public void Validate()
        {
            if (string.IsNullOrEmpty(DefaultValue) && string.IsNullOrEmpty(Translation))
            {
                throw new Exception("Description must contain a default string or a translation key");
            }
        }
    }

    #endregion

    #region Languages

    public class ProductLanguage
    {
        [XmlAttribute("InstallerParameter")]
        public string InstallerParameter { get; set; }
        [XmlAttribute("UninstallerParameter")]
        public string UninstallerParameter { get; set; }
        [XmlAttribute("Tag")]
        public string Tag { get; set; }
    }

    #endregion

    #region Requirements

    public class RequiredLicense
    {
        [XmlAttribute("ProductName")]
        public string ProductName { get; set; }
        [XmlAttribute("ProductVersion")]
        public string ProductVersion { get; set; }
        [XmlAttribute("FeatureName")]
        public string FeatureName { get; set; }
        [XmlAttribute("FeatureVersion")]
        public string FeatureVersion { get; set; }
        /// <summary>
        /// All four attributes must be non-empty, checked in the order ProductName, ProductVersion,
        /// FeatureName, FeatureVersion.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrEmpty(ProductName))
            {
                throw new Exception("License/ProductName must not be null or emtpy");
            }
            if (string.IsNullOrEmpty(ProductVersion))
            {
                throw new Exception("License/ProductVersion must not be null or emtpy");
            }
            if (string.IsNullOrEmpty(FeatureName))
            {
                throw new Exception("License/FeatureName must not be null or emtpy");
            }
            if (string.IsNullOrEmpty(FeatureVersion))
            {
                throw new Exception("License/FeatureVersion must not be null or emtpy");
            }
        }
    }

    public class RequiredLicenses : List<RequiredLicense>
    {
    }
    #endregion
}
