/*
 * Describes one artifact by type, version, description and path attributes; the version stays
 * plain text and is never parsed.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.SecoPackage
{
  public class SingleArtifact
  {
    public void Validate()
    {
      // Description is the only named attribute Validate leaves optional; checks run in order and
      // the first empty one throws.
      if (string.IsNullOrEmpty(this.Type))
        throw new Exception("SingleArtifact/Type must not be null or emtpy");
      if (string.IsNullOrEmpty(this.Version))
        throw new Exception("SingleArtifact/Version must not be null or emtpy");
      if (string.IsNullOrEmpty(this.ArtifactPath))
        throw new Exception("SingleArtifact/ArtifactPath must not be null or emtpy");
    }

    [XmlAttribute("type")]
    public string Type { get; set; }

    [XmlAttribute("version")]
    public string Version { get; set; }

    [XmlAttribute("description")]
    public string Description { get; set; }

    [XmlAttribute("artifactPath")]
    public string ArtifactPath { get; set; }

    /// <summary>
    /// Unmatched attributes and child elements land in these arrays, so they are kept when the
    /// object is written back.
    /// </summary>
    [XmlAnyAttribute]
    public XmlAttribute[] AnyLeftOverAttributes { get; set; }

    [XmlAnyElement]
    public XmlElement[] AnyLeftOverXmlElement { get; set; }
  }
}
