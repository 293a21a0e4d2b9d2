/*
 * Deserializes small inline XML manifests of each catalogue level, from product list down to SECO
 * and CDS packages, and checks that elements and attributes land in the expected properties. Read
 * writes each string to a temporary file and goes through GenericSerializer, while SECO and CDS
 * packages are parsed straight from strings. The Seco constant is reused as the package embedded
 * in both the component list and the add-on specification.
 */
using System.IO;
using System.Linq;
using JaldeMex.Installer.Manifest;
using JaldeMex.Installer.Manifest.AddOn;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.Installer.Manifest.ProductComponentList;
using JaldeMex.Installer.Manifest.ProductList;
using JaldeMex.Installer.Manifest.ProductVersionList;
using JaldeMex.Installer.Manifest.SecoPackage;
using Xunit;

namespace JaldeMex.Installer.Base.Tests
{
    public class ManifestTests
    {
        /// <summary>
        /// ReadManifestFromFile is given a path, so each XML string is first written to a fresh
        /// temporary file; the type is passed both as the generic argument and as a Type object.
        /// </summary>
        private static T Read<T>(string xml)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);
            return GenericSerializer<T>.ReadManifestFromFile(path, typeof(T));
        }

        /// <summary>
        /// A minimal complete SECO manifest with REV 4, one all-type requirement on Base 1.0, one
        /// device-template installation item and a SecoFile entry whose sha256 value AB is only
        /// read back as text here.
        /// </summary>
        private const string Seco =
            "<SecoPackage REV=\"4\"><Name>TestLib</Name><Vendor>Test</Vendor><Version>1.0.0.0</Version><Build>1.0.0.1</Build>" +
            "<Category>Libraries</Category><Description>Test package</Description><IsProgrammingSystemRelevant>true</IsProgrammingSystemRelevant>" +
            "<InstallMode>UniqueVersion</InstallMode><Requirements><Requires type=\"all\"><Seco Name=\"Base\" MinVersion=\"1.0\"/></Requires></Requirements>" +
            "<InstallationItems><InstallationItem DisplayName=\"TestLib\" ArtifactType=\"TemplateLib\" UniqueId=\"TestLib\" Revision=\"1.0.0.0\" " +
            "LocalPath=\"content/TestLib.templatelib\" IsDeviceTemplate=\"true\"/></InstallationItems>" +
            "<SecoFile file=\"TestLib.seco\" size=\"10\" sha256=\"AB\"/></SecoPackage>";

        [Fact]
        public void ReadProductList()
        {
            var list = Read<ProductManifest>("<ProductList><Product id=\"ME\"><Name lang=\"en\">Machine Expert</Name><Name lang=\"de\">Maschine</Name>" +
                                             "<ProductVersionList file=\"ME/ProductVersionList.xml\" size=\"3\"/></Product></ProductList>");

            var product = list.ProductList.Single();
            Assert.Equal("ME", product.Id);
            // The de name is picked directly, and asking for fr, which has no entry, yields the en
            // text, which here is also the first entry.
            Assert.Equal("Maschine", product.Name["de"]);
            Assert.Equal("Machine Expert", product.Name["fr"]);
            Assert.Equal("ME/ProductVersionList.xml", product.ProductVersionList.File);
        }

        [Fact]
        public void ReadProductVersionList()
        {
            var list = Read<ProductVersionListManifest>("<ProductVersionList><Version id=\"ME_2.0\" buildNr=\"2.0.1.5\"><Name lang=\"en\">2.0</Name>" +
                "<Status>Released</Status><AddOnList file=\"ME/AddOnList.xml\" size=\"1\"/><PublicKey stringContent=\"KEY\"/>" +
                "<IsFieldTestVersion>true</IsFieldTestVersion></Version></ProductVersionList>");

            var version = list.ProductVersionList.Single();
            Assert.Equal("ME_2.0", version.Id);
            // The buildNr attribute maps to Build, the stringContent attribute of PublicKey to
            // StringContent, and the text true of IsFieldTestVersion to a bool.
            Assert.Equal("2.0.1.5", version.Build);
            Assert.Equal("ME/AddOnList.xml", version.AddOnList.File);
            Assert.Equal("KEY", version.PublicKey.StringContent);
            Assert.True(version.IsFieldTestVersion);
        }

        [Fact]
        public void ReadProductComponentList()
        {
            // The root element is ProductVersion, not ProductComponentList; sets refer to
            // components by name only, while the full packages sit under Secos.
            var list = Read<ProductComponentList>("<ProductVersion id=\"ME_2.0\" buildNr=\"2.0.1.5\"><Sets><Set visibility=\"visible\">" +
                "<Name lang=\"en\">Full</Name><Seco name=\"TestLib\"/></Set></Sets><Secos>" + Seco + "</Secos>" +
                "<CDSPackagesInformation CDSStoreServer=\"store\"><CodesysPackage><Name>Pkg</Name><Version>1.0.0.0</Version></CodesysPackage>" +
                "</CDSPackagesInformation></ProductVersion>");

            Assert.Equal("TestLib", list.Sets.Single().ComponentNameList.Single().Name);
            var seco = list.ComponentList.Single();
            // The Name TestLib of the embedded package surfaces as Label, and its InstallMode text
            // as the InstallMode enum value.
            Assert.Equal("TestLib", seco.Label);
            Assert.Equal(InstallMode.UniqueVersion, seco.InstallMode);
            Assert.Equal("AB", seco.SecoFile.Sha256);
            Assert.Equal("Pkg", list.CDSPackagesInformation.CodesysPackages.Single().Name);
        }

        [Fact]
        public void ReadAddOnLists()
        {
            // Three separate documents form the add-on chain: the add-on list points to a version
            // list file, a version entry points to a specification file, and the specification
            // embeds the container package.
            var addOns = Read<AddOnListManifest>("<AddOnList><AddOn><AddOnVersionList file=\"addon/VersionList.xml\" size=\"1\"/></AddOn></AddOnList>");
            var versions = Read<AddOnVersionList>("<VersionList><Version><AddOnSpecificationFile file=\"addon/1.0/Spec.xml\" size=\"1\"/>" +
                                                  "<AddOnReleaseNote file=\"notes.pdf\" lang=\"en\"/></Version></VersionList>");
            var specification = Read<AddOnComponentListManifest>("<AddOnSpecification><ContainerSeco>" + Seco + "</ContainerSeco></AddOnSpecification>");

            Assert.Equal("addon/VersionList.xml", addOns.AddOnList.Single().AddOnVersionList.File);
            Assert.Equal("addon/1.0/Spec.xml", versions.VersionList.Single().AddOnSpecificationFile.File);
            Assert.Equal("en", versions.VersionList.Single().AddOnReleaseNote.Single().Language);
            Assert.Equal("TestLib", specification.ContainerComponent.SecoPackage.Name);
        }

        [Fact]
        public void ReadSecoPackageManifest()
        {
            var seco = SecoPackage.ReadManifestFromString(Seco);

            // Validate is called without an assertion, so the test relies only on it not throwing
            // for this manifest.
            seco.Validate();
            Assert.Equal("1.0.0.1", seco.Build);
            Assert.Equal("Base", seco.Requirements.RequiresSecoAll.Single().Name);
            var item = seco.InstallationItems.Single();
            Assert.Equal(ArtifactType.TemplateLib, item.ArtifactType);
            // Checks that Clone carries IsDeviceTemplate over to the copy.
            Assert.True(item.Clone().IsDeviceTemplate);
        }

        [Fact]
        public void ReadCdsPackageManifest()
        {
            // A CDS package with a string reference $N localized for de, a target directory
            // definition with Id 1 referenced as $1, and one component holding five item kinds.
            var package = Package.ReadManifestFromString(
                "<Package><Strings><String><Id>N</Id><Neutral>My Pkg</Neutral><Localized><Culture>de</Culture><Value>Mein Paket</Value></Localized></String></Strings>" +
                "<General><Id>{5E0A2F3C-0000-4000-8000-000000000001}</Id><Version>1.2.0.0</Version><Name>$N</Name><Vendor>V</Vendor></General>" +
                "<TargetDirectoryDefinitions><TargetDirectoryDefinition><Id>1</Id><DefaultValue>%AP_ROOT%\\Foo</DefaultValue></TargetDirectoryDefinition></TargetDirectoryDefinitions>" +
                "<Components><Component><General><Id>1</Id><Name>Default</Name></General><Items>" +
                "<File><TargetFolder>$1</TargetFolder><Path>files\\a.txt</Path><Overwrite><Option>TargetVersionSmaller</Option></Overwrite></File>" +
                "<Library><Path>lib\\X.library</Path></Library><DeviceDescription><Path>dev\\d.xml</Path></DeviceDescription>" +
                "<ExternalCall><Installation><FileName>x</FileName><EnvironmentVariable><Name>A</Name><Value>1</Value></EnvironmentVariable></Installation></ExternalCall>" +
                "<AddMenuCommand><Command>{5E0A2F3C-0000-4000-8000-000000000002}</Command><InsertionPath>Tools</InsertionPath>" +
                "<InsertionPosition><Where>Last</Where></InsertionPosition></AddMenuCommand>" +
                "</Items></Component></Components></Package>");

            package.Validate();
            Assert.Equal("My Pkg", package.General.NameNeutral);
            // $N resolves to the Localized Value for culture de, whereas NameNeutral above gives
            // the Neutral text.
            Assert.Equal("Mein Paket", package.ResolveStringReference("$N", "de"));
            // $1 is replaced by the DefaultValue of the definition with Id 1, so $1\a becomes
            // %AP_ROOT%\Foo\a; the percent placeholder stays unexpanded.
            Assert.Equal("%AP_ROOT%\\Foo\\a", package.ResolveTargetDirectoryReference("$1\\a"));
            var items = package.Components.Single().Items.InstallableItems.ToList();
            // InstallableItems keeps the document order of the item elements, and each item
            // reports its element name as TypeName.
            Assert.Equal(new[] { "File", "Library", "DeviceDescription", "ExternalCall", "AddMenuCommand" }, items.Select(i => i.TypeName));
            Assert.Equal(PackageComponentItemsFileOverwriteOption.TargetVersionSmaller, items.OfType<PackageComponentItemsFile>().Single().Overwrite.Option);
            Assert.Equal("lib\\X.library", items.OfType<PackageComponentItemsLibrary>().Single().Path);
            Assert.Equal("1", items.OfType<PackageComponentItemsExternalCall>().Single().Installation.EnvironmentVariable.Single().Value);
            // The Where text Last parses to the member of that name in the where enum.
            Assert.Equal(where.Last, items.OfType<PackageComponentItemsAddMenuCommand>().Single().InsertionPosition.Where);
        }
    }
}
