/*
 * Static helpers for the installer: finding drives that hold product media, checking that a
 * product was fully integrated into a destination folder, copying and deleting folder trees, and
 * picking translated text for the current culture. CreateAndUpdateSpecificationFiles drives the
 * specification work. It calls UpdateProductList and then UpdateProductVersionList, which each
 * create their XML file with an empty root if needed. Each adds the serialized product or version
 * element unless a matching one is already present, then saves and writes a matching .checksum
 * file. After that, the version specification and add-on files are copied in beside them.
 */
using JaldeMex.Installer.Cryptography;
using JaldeMex.Installer.Data;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Manifest;
using JaldeMex.Installer.Manifest.ProductComponentList;
using JaldeMex.Installer.Manifest.ProductList;
using JaldeMex.Installer.Manifest.ProductVersionList;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Manifest.VersionSpecification;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Engine
{
    public static class Utility
    {
        /// <summary>
        /// The installer's data folder (C:\ProgramData\JaldeMex\WebInstaller on Windows).
        /// </summary>
        internal static readonly string WebInstallerPath = JaldeMex.Installer.Environment.SpecialFolders.getProductSharedSettingsPath("WebInstaller").FullName;

        /// <summary>
        /// Keeps removable, CD-ROM and fixed drives whose root folder holds exactly one .sepl file,
        /// and returns their root names such as "D:\".
        /// </summary>
        public static IEnumerable<string> GetDrives()
        {
            return DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.CDRom || drive.DriveType == DriveType.Fixed).Where(drive => IsValidJaldeMexProduct(drive.Name)).Select(drive => drive.Name).ToList();
        }

        public static bool IsDestinationPathContainsAllComponents(string productSpecificationFileName, string destinationPath,
                                                                  string productId)
        {
            if (string.IsNullOrEmpty(productSpecificationFileName) || string.IsNullOrEmpty(destinationPath) || string.IsNullOrEmpty(productId))
            {
                return false;
            }

            // check if the spec file can be find on the destination path: this means the product was integrated successfully
            if (!File.Exists(Path.Combine(destinationPath, productId, productSpecificationFileName)))
            {
                return false;
            }

            // read the content of the spec file
            var manifest = GenericSerializer<ProductComponentList>.ReadManifestFromFile(Path.Combine(destinationPath,
                                                                                        productId, productSpecificationFileName), typeof(ProductComponentList));

            // get the path for the version specification file path
            var versionSpecificationFilePath = Path.GetDirectoryName(productSpecificationFileName);

            // check if all the files are copied on the destination path: this means the component was copied successfully
            return manifest.ComponentList.All(component => File.Exists(Path.Combine(destinationPath, productId,
                                                                       versionSpecificationFilePath,
                                                                       component.SecoFile.File)));
        }

        /// <summary>
        /// Removes every subfolder of the WebInstaller data folder except Sesu and Advertisement;
        /// files directly in the folder are kept. Exceptions are swallowed, so a failure partway
        /// leaves the remaining folders in place.
        /// </summary>
        public static void DeleteBasicProductSpecificationFiles()
        {
            try
            {
                if (!Directory.Exists(@"C:\ProgramData\JaldeMex\WebInstaller\"))
                {
                    return;
                }

                var dirs = Directory.GetDirectories(@"C:\ProgramData\JaldeMex\WebInstaller\");

                foreach (var strDir in dirs)
                {
                    // Exact string comparison works because Directory.GetDirectories returns the
                    // given path joined with each folder name.
                    if (!strDir.Equals(Path.Combine(@"C:\ProgramData\JaldeMex\WebInstaller\", "Sesu")) &&
                        !strDir.Equals(@"C:\ProgramData\JaldeMex\WebInstaller\Advertisement"))
                    {
                        Directory.Delete(strDir, true);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Divides by 1024 three times, so 1073741824 bytes gives 1.0 and 536870912 gives 0.5.
        /// </summary>
        public static double ConvertBytesToGigabytes(long bytes)
        {
            return (bytes / 1024f) / 1024f / 1024d;
        }

        /// <summary>
        /// A folder counts as product media only when its top level holds exactly one .sepl file;
        /// zero or several give false, as does a missing folder.
        /// </summary>
        public static bool IsValidJaldeMexProduct(string path)
        {
            if (!Directory.Exists(path))
            {
                return false;
            }

            var directoryInfo = new DirectoryInfo(path);

            return directoryInfo.GetFiles("*.sepl").Length == 1;
        }

        /// <summary>
        /// Copies files and subfolders, overwriting existing files. A missing source still leaves
        /// an empty destination folder. A single failed file copy is logged and skipped. Any other
        /// failure is logged and ends the copy at that level, without being thrown.
        /// </summary>
        public static void CopyFilesRecursively(string sourceFolder, string destinationFolder)
        {
            try
            {
                if (!Directory.Exists(destinationFolder))
                {
                    Directory.CreateDirectory(destinationFolder);
                }

                if (Directory.Exists(sourceFolder))
                {
                    foreach (var strFile in Directory.GetFiles(sourceFolder))
                    {
                        try
                        {
                            File.Copy(strFile, Path.Combine(destinationFolder, Path.GetFileName(strFile)), true);
                        }
                        catch (Exception exception)
                        {
                            UpdateLog.Info(exception.Message + System.Environment.NewLine + exception.StackTrace);
                        }
                    }

                    foreach (var strDir in Directory.GetDirectories(sourceFolder))
                    {
                        if (strDir != null)
                        {
                            CopyFilesRecursively(strDir, Path.Combine(destinationFolder, Path.GetFileName(strDir)));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                UpdateLog.Info(exception.Message + "\n" + exception.StackTrace);
            }
        }
        /// <summary>
        /// Deletes the folder and all its contents; a missing folder or any failure is ignored
        /// silently.
        /// </summary>
        public static void DeleteDirectory(string directoryPath)
        {
            try
            {
                var di = new DirectoryInfo(directoryPath);

                if (!di.Exists)
                {
                    return;
                }

                Directory.Delete(directoryPath, recursive: true);
                di.Refresh();
            }
            catch
            {
            }
        }

        public static void CreateAndUpdateSpecificationFiles(string destinationFolder, InstallerProductConfiguration selectedVersion)
        {

            // Declare setting for xml.
            var settings = new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                ConformanceLevel = ConformanceLevel.Document,
                CloseOutput = true,
                Indent = true,
                OmitXmlDeclaration = false
            };

            // Write into ProductList.sepl file
            var productListFilePath = Path.Combine(destinationFolder, "ProductList.sepl");

            UpdateProductList(productListFilePath, selectedVersion, settings);

            // The product version list's file name comes from the product data, relative to the
            // destination folder.
            var productVersionListPath = Path.Combine(destinationFolder, selectedVersion.ProductXmlData.Product.ProductVersionList.File);

            UpdateProductVersionList(productVersionListPath, selectedVersion, settings);

            // Copy specification files.
            var versionSpecificationFilePath = Path.Combine(destinationFolder, selectedVersion.SpecificationProductFolder,
                                                            selectedVersion.ProductSpecification);

            var directory = Directory.GetParent(versionSpecificationFilePath);

            if (!directory.Exists)
            {
                directory.Create();
            }

            try
            {
                // Overwrites the version specification copy, creating its folder first above so
                // the copy has a target directory.
                File.Copy(selectedVersion.VersionXmlData.VersionSpecificationXmlPath, versionSpecificationFilePath, true);
            }
            catch (Exception exception)
            {
                UpdateLog.Info(exception.Message + System.Environment.NewLine + exception.StackTrace);

                // reset file attributes
                File.SetAttributes(versionSpecificationFilePath, File.GetAttributes(versionSpecificationFilePath) & ~FileAttributes.ReadOnly);

                var isCopied = false;

                // Up to five retries, sleeping 0, 2, 4, 6 and 8 seconds after failures 1 to 5,
                // about 20 seconds in all.
                for (var i = 0; i < 5; i++)
                {
                    try
                    {
                        File.Copy(selectedVersion.VersionXmlData.VersionSpecificationXmlPath,
                                  versionSpecificationFilePath, true);

                        isCopied = true;

                        break;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(2000 * i);
                    }
                }

                if (!isCopied)
                {
                    // One last attempt after the retries; its exception is not caught here and
                    // leaves the method.
                    File.Copy(selectedVersion.VersionXmlData.VersionSpecificationXmlPath, versionSpecificationFilePath, true);
                }
            }

            try
            {
                try
                {
                    File.Copy(selectedVersion.VersionXmlData.AddOnXmlPath, Path.Combine(destinationFolder, selectedVersion.SpecificationProductFolder,
                                                                                        selectedVersion.AddOnList), true);
                }
                catch (Exception)
                {
                    // reset file attributes
                    File.SetAttributes(versionSpecificationFilePath, File.GetAttributes(versionSpecificationFilePath) & ~FileAttributes.ReadOnly);

                    File.Copy(selectedVersion.VersionXmlData.AddOnXmlPath, Path.Combine(destinationFolder, selectedVersion.SpecificationProductFolder,
                                                                                        selectedVersion.AddOnList), true);
                }

                // Each add-on's version list and specification file are copied to their relative
                // paths under the product's specification folder, overwriting older copies. The
                // first failure is logged and skips the rest.
                foreach (var addOn in selectedVersion.VersionXmlData.AddOnListContent)
                {
                    var newAddOnVersionListFilePath = Path.Combine(destinationFolder, selectedVersion.SpecificationProductFolder,
                                                                   addOn.RelativeAddOnVersionListXmlPath);

                    var newAddOnSpecificationFilePath = Path.Combine(destinationFolder, selectedVersion.SpecificationProductFolder,
                                                                     addOn.RelativeAddOnSpecificationXmlPath);

                    File.Copy(addOn.AddOnVersionListXmlPath, newAddOnVersionListFilePath, true);
                    File.Copy(addOn.AddOnSpecificationXmlPath, newAddOnSpecificationFilePath, true);
                }
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.Message + System.Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// Adds the selected product to ProductList.sepl only when no Product element with its id
        /// exists. In that case it saves the file and rewrites the checksum; when the product is
        /// already listed, neither the file nor its checksum is touched.
        /// </summary>
        private static void UpdateProductList(string productListPath, InstallerProductConfiguration selectedVersion, XmlWriterSettings settings)
        {
            // Create the file if it does not exist, including its directory path.
            if (!File.Exists(productListPath))
            {
                CreateXmlFileWithHeader(productListPath, "ProductList", settings);
            }

            // Load the file that was created above.
            var updatedProductList = new XmlDocument();

            updatedProductList.Load(productListPath);

            var xpath = @"descendant::Product[@id='" + selectedVersion.Id + @"']";

            if (updatedProductList.DocumentElement?.SelectSingleNode(xpath) != null)
            {
                return;
            }

            var productinfoxml = SerializeToXmlElement(selectedVersion.ProductXmlData.Product);

            var productList = updatedProductList.GetElementsByTagName("ProductList")[0];

            // The serialized element belongs to a separate temporary document, so it must be
            // imported before AppendChild, which rejects nodes from another document.
            var importProductList = productList.OwnerDocument.ImportNode(productinfoxml, deep: true);
            productList.AppendChild(importProductList);

            updatedProductList.Save(productListPath);

            // Written after Save so the checksum covers the saved content.
            GenerateChecksumFile(productListPath);
        }

        /// <summary>
        /// Same flow as UpdateProductList, except a version is treated as present only when both
        /// its id and its buildNr match; the same version with a new build is appended.
        /// </summary>
        private static void UpdateProductVersionList(string productVersionListPath, InstallerProductConfiguration selectedVersion, XmlWriterSettings settings)
        {
            // Create the file if it does not exist, including its directory path.
            if (!File.Exists(productVersionListPath))
            {
                CreateXmlFileWithHeader(productVersionListPath, "ProductVersionList", settings);
            }

            var updatedProductVersionList = new XmlDocument();

            updatedProductVersionList.Load(productVersionListPath);

            var xpath = @"descendant::Version[@id='" + selectedVersion.Version + @"' and @buildNr='" + selectedVersion.Build + @"']";

            if (updatedProductVersionList.DocumentElement?.SelectSingleNode(xpath) != null)
            {
                return;
            }

            var versionxml = SerializeToXmlElement(selectedVersion.VersionXmlData.Version);

            var productVersionList = updatedProductVersionList.GetElementsByTagName("ProductVersionList")[0];

            var importProductVersionList = productVersionList.OwnerDocument.ImportNode(versionxml, deep: true);
            productVersionList.AppendChild(importProductVersionList);

            updatedProductVersionList.Save(productVersionListPath);

            GenerateChecksumFile(productVersionListPath);
        }

        internal static void GenerateChecksumFile(string filePath)
        {
            var checksum = Signing.GetComponentChecksum(filePath);

            using (var writer = new StreamWriter(File.Create(filePath + ".checksum")))
            {
                writer.Write(checksum);
            }
        }

        /// <summary>
        /// Creates the parent folder if needed and writes an XML document with only an empty root
        /// element, so the update methods can load it and append under that root.
        /// </summary>
        private static void CreateXmlFileWithHeader(string xmlFile, string parentElement, XmlWriterSettings settings)
        {
            var directory = Directory.GetParent(xmlFile);

            if (!directory.Exists)
            {
                directory.Create();
            }

            // Create and initialize the XmlWriter.
            using (XmlWriter writer = XmlWriter.Create(xmlFile, settings))
            {
                // Write the root element.
                writer.WriteStartElement(parentElement);
                // With prefix "xmlns" and local name "xsi", this writes an xmlns:xsi namespace
                // declaration on the root.
                writer.WriteAttributeString("xmlns", "xsi", null, @"http://jaldemex.com/industrybusiness/machinesolutions");
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Serializes the object with XmlSerializer into a fresh XmlDocument through a navigator
        /// writer and returns that document's root element.
        /// </summary>
        private static XmlElement SerializeToXmlElement(object o)
        {

            var doc = new XmlDocument();
            using (var writer = doc.CreateNavigator().AppendChild())
            {
                var serializer = new XmlSerializer(o.GetType());
                serializer.Serialize(writer, o);
            }
            return doc.DocumentElement;
        }

        /// <summary>
        /// Looks for an exact match on the default thread culture name, then "en", then the first
        /// entry. A culture such as "de-DE" does not match an entry "de". An empty or null
        /// collection, or any exception, gives an empty string.
        /// </summary>
        public static string GetTranslationForCurrentlySelectedLanguage(
            this IReadOnlyCollection<ElementWithLang> availableTranslations)
        {
            try
            {
                if (availableTranslations == null || availableTranslations.Count == 0)
                {
                    return string.Empty;
                }

                var translation = availableTranslations.FirstOrDefault(element => element.Language == CultureInfo.DefaultThreadCurrentCulture?.Name);

                if (translation == null)
                {
                    translation = availableTranslations.FirstOrDefault(element => element.Language == "en") ??
                                  availableTranslations.First();
                }

                return translation.Text;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Uses the same culture-then-"en" order but has no first-entry fallback: with neither key
        /// present it returns null, and a null dictionary throws.
        /// </summary>
        public static string GetTranslationForCurrentlySelectedLanguageFromDictionaryWithTranslations(
            Dictionary<string, string> dictionaryWithTranslations)
        {
            if (CultureInfo.DefaultThreadCurrentCulture != null && dictionaryWithTranslations.ContainsKey(CultureInfo.DefaultThreadCurrentCulture.Name))
            {
                return dictionaryWithTranslations[CultureInfo.DefaultThreadCurrentCulture?.Name];
            }


            if (dictionaryWithTranslations.ContainsKey("en"))
            {
                return dictionaryWithTranslations["en"];
            }

            return null;
        }

        /// <summary>
        /// Falls back to the plain Name only when there are no translations; when translations
        /// exist but none fits, the result comes from the collection lookup and does not fall back
        /// to Name.
        /// </summary>
        public static string GetTranslatedComponentNameForCurrentlySelectedLanguage(ComponentInfo component)
        {
            var translated = component.Name;

            if (component.NameWithTranslations != null && component.NameWithTranslations.Any())
            {
                translated = GetTranslationForCurrentlySelectedLanguage(component.NameWithTranslations);
            }

            return translated;
        }
    }
}
