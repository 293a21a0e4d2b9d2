using System;
using System.Diagnostics;

namespace JaldeMex.Installer.Manifest.PackageCompatibilty
{
  [DebuggerDisplay("{VersionString}")]
  public class VersionRange
  {
    /// <summary>
    /// These defaults give 0.0 with no maximum, so a range from the parameterless constructor
    /// matches only 0.0.
    /// </summary>
    private Version m_minimumVersion = new Version(0, 0);
    private Version m_maximumVersion;

    private string m_versionString;

    /// <summary>
    /// The construcor.
    /// </summary>
    public VersionRange()
    { 
    }

    /// <summary>
    /// The constructor that parses a string
    /// </summary>
    /// <param name="version"></param>
    public VersionRange(string version)
    {
      VersionString = version;
    }

    /// <summary>
    /// Determines, if the version is inside the version range.
    /// </summary>
    /// <param name="version">The version string given</param>
    /// <returns>True, if version is in the range</returns>
    public bool Matches(string version)
    {
      try
      {
        return IsMatch(new Version(version));
      }
      catch (Exception ex)
		    {
			     // Any parse failure, including null or a one-part string such as "3", surfaces as
			     // ArgumentException for version with the cause inside.
			     throw new ArgumentException(null, "version", ex);
		    }
	 	  }

    /// <summary>
    /// Determines, if the version is inside the version range.
    /// </summary>
    /// <param name="version">The version given</param>
    /// <returns>True, if version is in the range</returns>
    public bool IsMatch(Version version)
    {
      // If the maximum version is not set, we need an exact match.
      if (MaximumVersion == null)
        return MinimumVersion == version;
		
      // Bounds are inclusive. An unset component compares below zero, so 3.5 is below 3.5.0 and
      // does not equal it.
      return (MinimumVersion <= version) && (version <= MaximumVersion);
    }

    /// <summary>
    /// Gets or sets the minimum version.
    /// </summary>
    /// <value>The minimum version.</value>    
    public Version MinimumVersion
    {
      get
      {
        return m_minimumVersion;
      }
      set
      {
        m_minimumVersion = value;
        updateVersionString();
      }
    }

    /// <summary>
    /// Gets or sets the maximum version.
    /// </summary>
    /// <value>The maximum version.</value>    
    public Version MaximumVersion
    {
      get
      {
        return m_maximumVersion;
      }

      set
      {
        m_maximumVersion = value;
        updateVersionString();
      }
    }

    private void updateVersionString()
    {
      // Keeps VersionString in step when a bound is set directly; e.g. 1.0 and 2.0 give "1.0-2.0".
      if (MaximumVersion != null)
        m_versionString = string.Format("{0}-{1}", MinimumVersion, MaximumVersion);
      else
        m_versionString = MinimumVersion.ToString();
    }

    /// <summary>
    /// Attention: For serialization only! This property should only be used for serialization and not in the code!!
    /// Gets or sets the content of the version range.
    /// </summary>
    /// <value>The content.</value>
    public string VersionString
    {
      get
      {
        return m_versionString;
      }

      set
      {
        m_versionString = value;
        if (!string.IsNullOrEmpty(m_versionString))
        {
          // Example: "3.5-3.5.16" gives minimum 3.5 and maximum 3.5.16; parts after the second are
          // ignored.
          var versionRangeParts = m_versionString.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

            if (versionRangeParts.Length >= 1)
            {
                try
                {
                    m_minimumVersion = new Version(versionRangeParts[0]);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(null, "VersionString", ex);
                }
            }

            if (versionRangeParts.Length >= 2)
            {
                try
                {
                    m_maximumVersion = new Version(versionRangeParts[1]);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(null, "VersionString", ex);
                }

                if (MaximumVersion < MinimumVersion)
                    throw new ArgumentException("Minimum version must be lower or equal to maximum version", "VersionString");
            }
            else
            {
                // We have a single version, the maximum version remains null
                m_maximumVersion = null;
            }
        }
        else
        {
          // Null or empty text is rejected rather than leaving the previous range in place.
          throw new ArgumentNullException("VersionString");
        }
      }
    }
  }
}
