using System;
using System.Windows;

namespace JaldeMex.BrandIdentity.AboutBox
{
    // The About box of the brand's WPF control library, with the members HelpMenuViewModel uses; its look (XAML) is a view, not rebuilt.

    public class CopyrightInfo
    {
        public CopyrightInfo(string company, string year)
        {
            Company = company;
            Year = year;
        }

        public string Company { get; }

        public string Year { get; }
    }

    public class SoftwareInfo
    {
        /// <summary>
        /// Description and ProductImageUri are not set here and stay null unless assigned later.
        /// LogoUri can be replaced after construction.
        /// </summary>
        public SoftwareInfo(string name, string version, Uri logoUri, CopyrightInfo copyrightInfo)
        {
            Name = name;
            Version = version;
            LogoUri = logoUri;
            CopyrightInfo = copyrightInfo;
        }

        public string Name { get; }

        public string Version { get; }

        public Uri LogoUri { get; set; }

        public CopyrightInfo CopyrightInfo { get; }

        public string Description { get; set; }

        public Uri ProductImageUri { get; set; }
    }

    public class AboutViewModel
    {
        public AboutViewModel(SoftwareInfo softwareInfo)
        {
            SoftwareInfo = softwareInfo;
        }

        public SoftwareInfo SoftwareInfo { get; }

        public string LicenseInfo { get; set; }
    }

    public class AboutDialog : Window
    {
        /// <summary>
        /// The dialog's bindings read their values from this model through DataContext.
        /// </summary>
        public void SetModel(AboutViewModel model)
        {
            DataContext = model;
        }
    }
}
