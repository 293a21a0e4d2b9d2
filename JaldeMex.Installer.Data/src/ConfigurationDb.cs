/*
 * Keeps the installer's local record in one SQLite file: products with their settings XML,
 * component packages (secos) with the product version ranges they require, container memberships,
 * pending actions, installed base items, offer codes and CDS packages. The constructor opens the
 * connection and runs CreateTables, which creates missing tables and migrates older layouts, so
 * every later call can assume the schema exists. Writers insert rows keyed by labels, and readers
 * join Secos with SecoRequirements by comparing a product version packed into one integer against
 * stored ranges. GetAvailableProducts drives the main read path: it rebuilds each product,
 * resolves its components and add-ons through GetComponent, and gathers MSI products found on the
 * machine into an external list kept in a field.
 */
namespace JaldeMex.Installer.Data
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using Microsoft.Win32;
    using Logging;
    using Manifest;
    using Manifest.CDSPackage;
    using Structures;
    using Utilities;
    using WindowsApi;

    #endregion

    /// <summary>
    /// Holds one SQLiteConnection for its whole lifetime, and Dispose closes it. Every method runs
    /// its commands directly on that connection. Within this class only AddProductInfoToDb,
    /// DeleteAddOn, RemoveCdsPackage and RemoveAllCdsPackage wrap their statements in a
    /// transaction; every other multi-statement method can leave earlier statements applied when a
    /// later one fails.
    /// </summary>
    public class ConfigurationDb : IDisposable
    {
        /// <summary>
        /// Filled as a side effect of GetComponent while it resolves a product's secos, and
        /// replaced with a new empty list by GetAvailableProducts before each product. It stays
        /// null until GetAvailableProducts first runs. Entries are deduplicated by Label, so one
        /// MSI found through several secos of the same product is listed once.
        /// </summary>
        private List<ComponentInfo> _externalInstalledPackages;

        #region DB functionality

        private readonly SQLiteConnection _connection;
        /// <summary>
        /// Static, so one field is shared by every instance of the class; CommitTransaction and
        /// RollbackTransaction act on whichever transaction BeginTransaction stored last.
        /// </summary>
        private static SQLiteTransaction _transaction;

        #endregion
        /// <summary>
        /// Set once the connection has been disposed, so repeated Dispose calls do nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Pseudo product label. Add-ons are linked in the Packages table to this label instead of
        /// to a real product, and GetCorrespondingVersions reports it for any seco found inside a
        /// container.
        /// </summary>
        public readonly string AddOnComponentLabel = "AddOn";

        /// <summary>
        /// Opens db connection
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="databaseName"></param>
        public ConfigurationDb(string directoryPath, string databaseName)
        {
            // The connection object is created before the directory check so the readonly field is
            // always assigned, even when the later steps fail.
            _connection = new SQLiteConnection();
            // The database file is placed in this directory, so it has to exist before SQLite
            // opens or creates the file.
            if (Directory.Exists(directoryPath) == false)
            {
                Directory.CreateDirectory(directoryPath);
            }

            // Builds a plain SQLite connection string for database format version 3; no other
            // connection options are set.
            var connString = "Data Source=" + Path.Combine(directoryPath, databaseName) + ";Version = 3";
            _connection.ConnectionString = connString;
            // Open logs its errors rather than throwing, so if opening fails the constructor
            // carries on and the first command in CreateTables then runs on a connection that is
            // not open.
            Open();
            // Runs after Open, so in most cases the file already exists at this point; CreateFile
            // is only reached when it does not.
            if (File.Exists(Path.Combine(directoryPath, databaseName)) == false)
            {
                SQLiteConnection.CreateFile(Path.Combine(directoryPath, databaseName));
            }

            // Must run on every construction: later methods depend on every table and migrated
            // column, and CreateTables only creates what is missing.
            CreateTables();
        }

        /// <summary>
        /// Adds child container seco to db
        /// </summary>
        /// <param name="componentFileManifest"></param>
        /// <param name="containment"></param>
        public void AddChildContainerComponent(ComponentInfo componentFileManifest, string containment)
        {
            // Stores a seco that lives inside a container seco: the seco row, its product
            // requirements, and a ContainerSecos link from containment to contents. A null
            // manifest does nothing. Unlike AddComponent, no Packages row is written, so the child
            // is reachable only through its container.
            try
            {
                if (componentFileManifest != null)
                {
                    // INSERT OR IGNORE keyed on Label: when a seco with this label is already
                    // stored, its existing row and manifest stay unchanged, and this call only
                    // adds the requirement and container rows below.
                    using (var sqliteCommand = new SQLiteCommand("INSERT OR IGNORE INTO Secos \r\n                    (\r\n                    [Label], [Name], [Manifest], [Major], [Minor], [ServicePack], [Patch], [Year], [Month], [Day], [BuildOfDay], [UncompressedSize]\r\n                    )\r\n                    VALUES\r\n                    (\r\n                    @Label, @Name, @Manifest, @Major, @Minor, @ServicePack, @Patch, @Year, @Month, @Day, @BuildOfDay, @UncompressedSize\r\n                    )",
                    _connection))
                    {
                        // Both strings must parse as System.Version. A null or malformed value
                        // throws here, before the insert runs; the catch logs the error and
                        // rethrows it.
                        var secoVersion = new Version(componentFileManifest.Version);
                        var secoBuild = new Version(componentFileManifest.Build);
                        var manifest = componentFileManifest.Manifest;

                        sqliteCommand.Parameters.Add(new SQLiteParameter("@Label", componentFileManifest.Label));
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@Name", componentFileManifest.Name));
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@Manifest", manifest));
                        // Each Version part goes into its own column. Parts missing from the
                        // string come out as -1, so "5.2" stores ServicePack -1 and Patch -1.
                        // Patch takes MinorRevision, the low 16 bits of Revision, which equals
                        // Revision for any value from -1 to 32767.
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@Major", secoVersion.Major));
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@Minor", secoVersion.Minor));
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@ServicePack", secoVersion.Build));
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@Patch", secoVersion.MinorRevision));
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@Year", secoBuild.Major));
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@Month", secoBuild.Minor));
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@Day", secoBuild.Build));
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@BuildOfDay", secoBuild.MinorRevision));
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@UncompressedSize", componentFileManifest.UncompressedSize));
                        sqliteCommand.ExecuteNonQuery();
                    }

                    // Each product requirement becomes one SecoRequirements row. Null bounds are
                    // passed as empty strings, which AddSecoRequirement widens to its default
                    // minimum or maximum.
                    if (componentFileManifest.Requirements != null && componentFileManifest.Requirements.RequiresProduct.Count > 0)
                    {
                        foreach (var requirement in componentFileManifest.Requirements.RequiresProduct)
                        {
                            AddSecoRequirement(componentFileManifest.Label, requirement.Name, requirement.MinVersion == null ? string.Empty : requirement.MinVersion.ToString(), requirement.MaxVersion == null ? string.Empty : requirement.MaxVersion.ToString());
                        }
                    }
                    else
                    {
                        // With no product requirement, one row under the product name "AnyProduct"
                        // with the full default range is stored, so the seco still has a
                        // requirement row.
                        AddSecoRequirement(componentFileManifest.Label, "AnyProduct", string.Empty, string.Empty);
                    }

                    // Links the child to its container with ContainmentInstalled set to 0; only
                    // UpdateContainerSecoInstallationStatus raises it. (Containment, Contents) is
                    // the key, so adding the same link again is ignored.
                    using (var sqliteCommand = new SQLiteCommand("INSERT OR IGNORE INTO ContainerSecos \r\n                    (\r\n                    [Containment], [Contents], [ContainmentInstalled]\r\n                    )\r\n                    VALUES\r\n                    (\r\n                    @Containment, @Contents, 0\r\n                    )",
                    _connection))
                    {
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@Containment", containment));
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@Contents", componentFileManifest.Label));
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with their stack trace and rethrown. The statements are not in
                // a transaction, so rows written before the failure remain.
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Removes the source row linking one installed base item to one seco label. Its rows in
        /// InstalledBaseItemsTarget are left for RemoveBasicComponentItemTarget; errors are logged
        /// and rethrown.
        /// </summary>
        public void RemoveBasicComponentItemSource(string uniqueId, string componentLabel)
        {
            try
            {
                using (var sqliteCommand = new SQLiteCommand("DELETE FROM InstalledBaseItemsSource WHERE [UniqueId] = @UniqueId AND [SecoLabel] = @SecoLabel",
                    _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@UniqueId", uniqueId));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@SecoLabel", componentLabel));
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// check if the basic componnet is installed or not
        /// </summary>
        /// <param name="componentLabel"></param>
        /// <param name="productLabel"></param>
        /// <returns></returns>
        public bool IsBaseComponentInstalled(string componentLabel, string productLabel)
        {
            try
            {
                // Joins the two base-item tables on UniqueId: the result is true when an item
                // recorded for this seco label is also recorded against this product label. The
                // label columns are NOCASE, so the match ignores case.
                using (var sqliteCommand = new SQLiteCommand("SELECT [InstalledBaseItemsSource].[UniqueId],[InstalledBaseItemsTarget].[ProductLabel] FROM [InstalledBaseItemsSource],[InstalledBaseItemsTarget] WHERE [InstalledBaseItemsSource].[SecoLabel] = @SecoLabel AND [InstalledBaseItemsTarget].[ProductLabel] = @ProductLabel AND [InstalledBaseItemsSource].[UniqueId] = [InstalledBaseItemsTarget].[UniqueId]", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("SecoLabel", componentLabel));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("ProductLabel", productLabel));
                    using (var reader = sqliteCommand.ExecuteReader())
                    {
                        return reader.HasRows;
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                // Query errors are logged and reported as "not installed" instead of being thrown.
                return false;
            }
        }

        /// <summary>
        /// Counterpart of RemoveBasicComponentItemSource for the target side: deletes the row tying
        /// one base item to one product label and leaves the source rows alone.
        /// </summary>
        public void RemoveBasicComponentItemTarget(string uniqueId, string productLabel)
        {
            try
            {
                using (var sqliteCommand = new SQLiteCommand("DELETE FROM InstalledBaseItemsTarget WHERE [UniqueId] = @UniqueId AND [ProductLabel] = @ProductLabel",
                    _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@UniqueId", uniqueId));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@ProductLabel", productLabel));
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        public IReadOnlyCollection<InstalledComponent> GetBasicComponents(string componentLabel)
        {
            // Builds uninstall records in three passes: first the items recorded for this seco
            // label, then every seco sharing each item, then every product each item was installed
            // into. The first reader is closed before the later queries run.
            var uninstallInfo = new List<InstalledComponent>();
            try
            {
                using (var sqliteCommand = new SQLiteCommand("SELECT [UniqueId], [SourceItem] FROM [InstalledBaseItemsSource] WHERE [SecoLabel] = @Label", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("Label", componentLabel));
                    using (var reader = sqliteCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // UniqueId is NOT NULL in the schema, so it is read without a null
                            // check; SourceItem is nullable and stays unset when the column is
                            // NULL.
                            var info = new InstalledComponent { UniqueId = reader.GetString(reader.GetOrdinal("UniqueId")) };
                            int index = reader.GetOrdinal("SourceItem");
                            if (!reader.IsDBNull(index))
                            {
                                info.SourceItem = reader.GetString(index);
                            }
                            uninstallInfo.Add(info);
                        }
                    }
                }

                foreach (var info in uninstallInfo)
                {
                    // Items are matched on the part of UniqueId before the first '@', wrapped in %
                    // wildcards. An id "abc@2" becomes "%abc%", which finds every row whose
                    // UniqueId contains "abc", the item itself included. An id with no '@' is used
                    // whole, and any % or _ inside it also acts as a wildcard.
                    using (var sqliteCommand = new SQLiteCommand("SELECT [SecoLabel] FROM [InstalledBaseItemsSource] WHERE [UniqueId] LIKE @UniqueId", _connection))
                    {
                        sqliteCommand.Parameters.AddWithValue("@UniqueId", "%" + info.UniqueId.Split('@')[0] + "%");
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                info.AddSourceComponent(reader.GetString(reader.GetOrdinal("SecoLabel")));
                            }
                        }
                    }
                }

                foreach (var info in uninstallInfo)
                {
                    // Same prefix match as the previous pass, applied to the target table, to
                    // collect every product label the item is tied to.
                    using (var sqliteCommand = new SQLiteCommand("SELECT [ProductLabel] FROM [InstalledBaseItemsTarget] WHERE [UniqueId] LIKE @UniqueId", _connection))
                    {
                        sqliteCommand.Parameters.AddWithValue("@UniqueId", "%" + info.UniqueId.Split('@')[0] + "%");
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                info.AddTargetProducts(reader.GetString(reader.GetOrdinal("ProductLabel")));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so a caller never receives a partly filled list.
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }

            return uninstallInfo;
        }

        public void VerifyExistedProductDataValidOrNot()
        {
            // Products are read completely into memory before any deletion, and the reader is
            // closed before the loop below deletes rows.
            var allLeftProducts = new List<InstallerProductConfiguration>();

            using (var sqliteCommand = new SQLiteCommand("SELECT [Name],[Label],[InstallConfigurations],[IsInstalled] FROM [Products]", _connection))
            using (var reader = sqliteCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    allLeftProducts.Add(new InstallerProductConfiguration
                    {
                        Name = reader.GetString(reader.GetOrdinal("Name")),
                        Label = reader.GetString(reader.GetOrdinal("Label")),
                        InstallerConfigurations = reader.GetString(reader.GetOrdinal("InstallConfigurations")),
                        IsInstalled = reader.GetBoolean(reader.GetOrdinal("IsInstalled"))
                    });
                }
            }

            foreach (var leftProduct in allLeftProducts)
            {
                // Parses the stored InstallConfigurations XML for this product.
                // GetSupportLanguages catches its own errors and returns an empty dictionary in
                // that case.
                var supportedLanguages = GetSupportLanguages(leftProduct.Name, leftProduct.InstallerConfigurations);
                // Reloaded on every pass because an earlier pass may have cleared the table.
                var pendingActions = GetPendingActions();
                // A product is removed when its language lookup gives null, or when it is not
                // marked installed and no pending action exists for any product.
                if (supportedLanguages == null || (pendingActions.Count == 0 && !leftProduct.IsInstalled))
                {
                    // ClearPendingActions deletes every row in SecoActions, not only this
                    // product's. In the second case of the condition the table is already empty,
                    // so the call changes nothing.
                    ClearPendingActions();
                    DeleteProduct(leftProduct.Label);
                }
            }
        }

        public void UpdateProductStatus(string productLabel, bool isInstalled, string updateInstallationPath = null)
        {
            try
            {
                // Two statement shapes: with a null path only IsInstalled changes and the stored
                // path stays; any non-null path, the empty string included, overwrites
                // InstallationPath.
                using (var sqliteCommand = new SQLiteCommand(updateInstallationPath != null ? "UPDATE Products SET [IsInstalled] = @IsInstalled,[InstallationPath] = @InstallationPath WHERE [Label] = @Label" : "UPDATE Products SET [IsInstalled] = @IsInstalled WHERE [Label] = @Label", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Label", productLabel));
                    // Stored as 1 or 0 to match the integer column, which readers convert back
                    // with GetBoolean.
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@IsInstalled", isInstalled ? 1 : 0));

                    if (updateInstallationPath != null)
                    {
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@InstallationPath", updateInstallationPath));
                    }

                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller cannot tell whether the row was
                // updated; an unknown label simply updates nothing.
                UpdateLog.Error(ex.Message + ex.StackTrace);
            }
        }

        public void InsertProductSpecificationFiles(string productLabel)
        {
            // The product's files are expected in a folder named after the label under the shared
            // SelectedVersions directory, and the archive is written next to it as "<label>.seco".
            var selectedVersionsPath = Path.Combine(JaldeMex.Installer.Environment.SpecialFolders.getProductSharedSettingsPath("WebInstaller").FullName, "SelectedVersions");
            var localFilePath = Path.Combine(selectedVersionsPath, productLabel);
            try
            {
                // An archive is only built when no .seco file is already there; an existing one is
                // read as it is.
                if (!File.Exists(localFilePath + ".seco"))
                {
                    // A missing folder is created empty, so the zip step then produces an archive
                    // with no entries instead of failing.
                    if (!Directory.Exists(Path.Combine(selectedVersionsPath, productLabel)))
                    {
                        Directory.CreateDirectory(Path.Combine(selectedVersionsPath, productLabel));
                    }

                    try
                    {
                        // Zip errors are only logged; if no archive was written, ReadAllBytes
                        // below throws and the outer catch handles it.
                        ZipFile.CreateFromDirectory(Path.Combine(selectedVersionsPath, productLabel), localFilePath + ".seco");
                    }
                    catch (Exception ex)
                    {
                        UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

                // The whole archive is held in memory and stored as one BLOB.
                var inputImage = File.ReadAllBytes(localFilePath + ".seco");

                // INSERT OR REPLACE keyed on ProductLabel, so a second call for the same product
                // replaces the stored archive.
                using (var sqliteCommand = new SQLiteCommand("INSERT OR REPLACE INTO ProductsBasicFiles \r\n                (\r\n                    [ProductLabel], [Content]\r\n                    )\r\n                    VALUES\r\n                    (\r\n                    @ProductLabel, @Content\r\n                )",
                _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@ProductLabel", productLabel));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Content", inputImage));
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                // Rethrows as a new Exception that keeps the original as InnerException.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                try
                {
                    // Runs on success and on failure, and deletes the .seco file even when it
                    // existed before this call; a failed delete is ignored.
                    File.Delete(localFilePath + ".seco");
                }
                catch (Exception)
                {
                    // File deletion failure should not throw any exception.
                    // Eat exception and continue
                }
            }
        }

        public byte[] GetProductSpecificationFilesData(string productLabel)
        {
            // Stays null when no row exists for the product, so callers can tell "no files stored"
            // apart from stored content.
            byte[] databyte = null;
            var hasValues = false;

            // First query only checks that a row exists; its reader is closed before the second
            // query reads the value.
            using (var sqliteCommand = new SQLiteCommand("SELECT [Content] FROM [ProductsBasicFiles] WHERE[ProductLabel] = @ProductLabel", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("ProductLabel", productLabel));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        hasValues = true;
                    }
                }
            }

            if (hasValues)
            {
                using (var sqliteCommand = new SQLiteCommand("SELECT [Content] FROM [ProductsBasicFiles] WHERE [ProductLabel] = @ProductLabel", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@ProductLabel", productLabel));
                    // ExecuteScalar returns the Content of the first matching row; ProductLabel is
                    // the key, so there is at most one.
                    databyte = (Byte[])sqliteCommand.ExecuteScalar();
                }
            }

            return databyte;
        }

        /// <summary>
        /// Adds a pending action for a component
        /// </summary>
        /// <param name="productLabel"></param>
        /// <param name="component"></param>
        /// <param name="sourcePath"></param>
        /// <param name="installationType"></param>
        public void AddPendingAction(string productLabel, IComponentInfo component, string sourcePath, InstallerAction installationType)
        {
            // A null component is ignored and nothing is written.
            if (component != null)
            {
                var productName = Converters.GetProductId(productLabel);
                // SecoActions is keyed on SecoLabel alone and the insert is OR IGNORE, so only the
                // first pending action per seco is kept; a later action for the same seco, even a
                // different one, is dropped until DeletePendingAction or ClearPendingActions
                // removes the first.
                using (var sqliteCommand = new SQLiteCommand("INSERT OR IGNORE INTO SecoActions \r\n                                ([ProductLabel],[ProductName],[SecoLabel],[SourcePath],[Action],[SecoName])\r\n                                VALUES\r\n                                (@ProductLabel,@ProductName, @SecoLabel,@SourcePath, @Action,@SecoName)", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@ProductLabel", productLabel));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@ProductName", productName));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@SecoLabel", component.Label));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@SourcePath", sourcePath));
                    // The enum member name is stored as text, and DeletePendingAction matches rows
                    // on the same text.
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Action", installationType.ToString()));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@SecoName", component.Name));
                    sqliteCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Open the DB connection
        /// </summary>
        private void Open()
        {
            try
            {
                // Opening only when not open makes the call safe to repeat.
                if (_connection.State != System.Data.ConnectionState.Open)
                {
                    _connection.Open();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, not thrown, so the object can exist with a closed
                // connection.
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds the SECO, the package requirements and the
        /// package ownership information to the DB
        /// </summary>
        /// <param name="productLabel"></param>
        /// <param name="componentInfo"></param>
        public void AddComponent(string productLabel, ComponentInfo componentInfo)
        {
            // Same seco and requirement steps as AddChildContainerComponent, but the seco is tied
            // to a product through the Packages table. There is no try/catch here, so exceptions
            // reach the caller without being logged, and rows written before a failure stay.
            if (componentInfo != null)
            {
                using (var sqliteCommand = new SQLiteCommand("INSERT OR IGNORE INTO Secos \r\n                    (\r\n                    [Label], [Name], [Manifest], [Major], [Minor], [ServicePack], [Patch], [Year], [Month], [Day], [BuildOfDay], [UncompressedSize]\r\n                    )\r\n                    VALUES\r\n                    (\r\n                    @Label, @Name, @Manifest, @Major, @Minor, @ServicePack, @Patch, @Year, @Month, @Day, @BuildOfDay, @UncompressedSize\r\n                    )",
                    _connection))
                {
                    var secoVersion = new Version(componentInfo.Version);
                    var secoBuild = new Version(componentInfo.Build);
                    var manifest = componentInfo.Manifest;

                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Label", componentInfo.Label));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Name", componentInfo.Name));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Manifest", manifest));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Major", secoVersion.Major));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Minor", secoVersion.Minor));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@ServicePack", secoVersion.Build));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Patch", secoVersion.MinorRevision));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Year", secoBuild.Major));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Month", secoBuild.Minor));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Day", secoBuild.Build));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@BuildOfDay", secoBuild.MinorRevision));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@UncompressedSize", componentInfo.UncompressedSize));
                    sqliteCommand.ExecuteNonQuery();
                }

                if (componentInfo.Requirements != null && componentInfo.Requirements.RequiresProduct.Count > 0)
                {
                    foreach (var requirement in componentInfo.Requirements.RequiresProduct)
                    {
                        AddSecoRequirement(componentInfo.Label, requirement.Name, requirement.MinVersion == null ? string.Empty : requirement.MinVersion.ToString(), requirement.MaxVersion == null ? string.Empty : requirement.MaxVersion.ToString());
                    }
                }
                else
                {
                    AddSecoRequirement(componentInfo.Label, "AnyProduct", string.Empty, string.Empty);
                }

                // Packages is keyed on (ProductLabel, SecoLabel), so adding the same seco to the
                // same product again is ignored, while one seco can belong to several products.
                using (var sqliteCommand = new SQLiteCommand("INSERT OR IGNORE INTO Packages \r\n                    (\r\n                    [ProductLabel], [SecoLabel]\r\n                    )\r\n                    VALUES\r\n                    (\r\n                    @ProductLabel, @SecoLabel\r\n                    )",
                _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@ProductLabel", productLabel));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@SecoLabel", componentInfo.Label));
                    sqliteCommand.ExecuteNonQuery();
                }
            }
        }

        private void AddSecoRequirement(string secoLabel, string product, string minVersion, string maxVersion)
        {
            if (!Version.TryParse(minVersion, out var minVersionObject))
            {
                minVersionObject = new Version("0.0.0.0");
            }

            if (!Version.TryParse(maxVersion, out var maxVersionObject))
            {
                maxVersionObject = new Version("99.99.99.99");
            }

            var minVersionInt = (minVersionObject.Major << 24) + (minVersionObject.Minor << 16) + (minVersionObject.Build << 8) + minVersionObject.MinorRevision;
            var maxVersionInt = (maxVersionObject.Major << 24) + (maxVersionObject.Minor << 16) + (maxVersionObject.Build << 8) + maxVersionObject.MinorRevision;

            // The key covers all four columns, so an identical range for the same seco and product
            // is ignored, while different ranges for one product are all stored.
            using (var sqliteCommand = new SQLiteCommand("INSERT OR IGNORE INTO SecoRequirements \r\n                            (\r\n                                [SecoLabel], [Product], [MinVersion], [MaxVersion]\r\n                            )\r\n                            VALUES\r\n                            (\r\n                                @SecoLabel, @Product, @MinVersion, @MaxVersion\r\n                            )",
            _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("@SecoLabel", secoLabel));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@Product", product));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@MinVersion", minVersionInt));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@MaxVersion", maxVersionInt));
                sqliteCommand.ExecuteNonQuery();
            }
        }

        public void AddProductInfoToDb(IInstallerProductConfiguration installerInstallerProductConfiguration, string path)
        {
            if (installerInstallerProductConfiguration != null)
            {
                // SQLite transactions belong to the connection, so the command below, created
                // without a transaction argument, still runs inside it.
                BeginTransaction();

                // INSERT OR REPLACE keyed on Label: re-adding a product overwrites the whole row,
                // resetting IsInstalled to false and InstalledLanguages to empty.
                using (var sqliteCommand = new SQLiteCommand("INSERT OR REPLACE INTO Products \r\n                    (\r\n                    [Label], [Name], [State], [Major], [Minor], [ServicePack], [Patch], [Year], [Month], [Day], [BuildOfDay], [SecoPath], [InstallConfigurations],\r\n                                                            [InstalledLanguages], [IsInstalled],[InstallationPath],[ComponentsRequiredProductName]\r\n                    )\r\n                    VALUES\r\n                    (\r\n                    @Label, @Name, @State, @Major, @Minor, @ServicePack, @Patch, @Year, @Month, @Day, \r\n                                @BuildOfDay, @SecoPath, @InstallConfigurations, @InstalledLanguages, @IsInstalled,@InstallationPath,@ComponentsRequiredProductName\r\n                    )",
                _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Label", installerInstallerProductConfiguration.Label));
                    // The Name column stores the product Id; GetAvailableProducts reads it back
                    // into Id and uses it to find the product's element in the XML.
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Name", installerInstallerProductConfiguration.Id));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@State", installerInstallerProductConfiguration.State));
                    // The version string is parsed again for each part, and Patch takes Revision
                    // here where the Secos insert uses MinorRevision; the two agree for revisions
                    // from -1 to 32767.
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Major", new Version(installerInstallerProductConfiguration.Version).Major));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Minor", new Version(installerInstallerProductConfiguration.Version).Minor));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@ServicePack", new Version(installerInstallerProductConfiguration.Version).Build));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Patch", new Version(installerInstallerProductConfiguration.Version).Revision));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Year", new Version(installerInstallerProductConfiguration.Build).Major));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Month", new Version(installerInstallerProductConfiguration.Build).Minor));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Day", new Version(installerInstallerProductConfiguration.Build).Build));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@BuildOfDay", new Version(installerInstallerProductConfiguration.Build).Revision));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@SecoPath", string.Empty));
                    // Stored in InstallConfigurations; GetAvailableProducts and
                    // VerifyExistedProductDataValidOrNot later pass this column to
                    // XmlDocument.LoadXml, so it must hold XML text.
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@InstallConfigurations", path));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@InstalledLanguages", string.Empty));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@IsInstalled", false));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@InstallationPath", installerInstallerProductConfiguration.InstallationPath));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@ComponentsRequiredProductName", installerInstallerProductConfiguration.ComponentsRequiredProductName));

                    sqliteCommand.ExecuteNonQuery();
                    // The commit only runs when the insert succeeds; an exception from the insert
                    // leaves the transaction open.
                    CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Update the product language list. This will mark the product language list that has
        /// been installed so we cannot have them installed multiple times.
        /// </summary>
        /// <param name="productLabel"></param>
        /// <param name="languages"></param>
        public void UpdateProductLanguages(string productLabel, string languages)
        {
            try
            {
                // The language list is stored as a single string exactly as given;
                // GetAvailableProducts returns it unchanged as InstalledLanguages. Errors are
                // logged and swallowed, and an unknown label updates nothing.
                using (var sqliteCommand = new SQLiteCommand("UPDATE Products SET [InstalledLanguages] = @InstalledLanguages WHERE [Label] = @Label", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Label", productLabel));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@InstalledLanguages", languages));
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
            }
        }

        public void UpdateBasicInstalledItems(string oldProductLabel, string newProductLabel)
        {
            try
            {
                // Moves installed base items and CDS packages from the old product label to the
                // new one. Products, Packages and ProductsBasicFiles keep the old label.
                using (var sqliteCommand = new SQLiteCommand("UPDATE InstalledBaseItemsTarget SET [ProductLabel] = @NewLabel WHERE [ProductLabel] = @OldLabel", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@OldLabel", oldProductLabel));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@NewLabel", newProductLabel));
                    sqliteCommand.ExecuteNonQuery();
                }

                // The two updates are not in a transaction; if this one fails, the base-item
                // update above stays, and the error is only logged.
                using (var sqliteCommand = new SQLiteCommand("UPDATE CDSPackages SET [ProductLabel] = @NewLabel WHERE [ProductLabel] = @OldLabel", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@OldLabel", oldProductLabel));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@NewLabel", newProductLabel));
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.Message + exception.StackTrace);
            }
        }

        public IReadOnlyCollection<InstallerProductConfiguration> GetAvailableProducts()
        {
            // Each Products row becomes one configuration. Components are attached in a second
            // loop after the reader is closed, because GetComponents runs its own queries on the
            // same connection.
            var productInstallerConfigurations = new List<InstallerProductConfiguration>();

            try
            {
                using (var sqliteCommand = new SQLiteCommand("SELECT [Label], [Name], [State], [Major], [Minor], [ServicePack], [Patch], [Year], [Month], [Day], [BuildOfDay], [SecoPath], [ComponentsRequiredProductName], [InstallConfigurations], [InstalledLanguages], [IsInstalled],[InstallationPath] FROM [Products]", _connection))
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Rebuilt from the four stored columns, so a product saved from "5.2"
                        // (parts -1) cannot be rebuilt here: the four-argument Version constructor
                        // rejects negative parts and throws.
                        var productVersion = new Version(reader.GetInt32(reader.GetOrdinal("Major")), reader.GetInt32(reader.GetOrdinal("Minor")), reader.GetInt32(reader.GetOrdinal("ServicePack")), reader.GetInt32(reader.GetOrdinal("Patch")));

                        var installerProductConfiguration = new InstallerProductConfiguration
                        {
                            Label = reader.GetString(reader.GetOrdinal("Label")),
                            Id = reader.GetString(reader.GetOrdinal("Name")),
                            Name = GetProductNameFromProductList(reader.GetString(reader.GetOrdinal("Name")), reader.GetString(reader.GetOrdinal("InstallConfigurations"))),
                            NameWithTranslations = GetTranslationsFromProductListForSpecifiedTag(reader.GetString(reader.GetOrdinal("Name")), reader.GetString(reader.GetOrdinal("InstallConfigurations")), "Name"),
                            DisplayNameWithTranslations = GetTranslationsFromProductListForSpecifiedTag(reader.GetString(reader.GetOrdinal("Name")), reader.GetString(reader.GetOrdinal("InstallConfigurations")), "DisplayName"),
                            State = reader.GetString(reader.GetOrdinal("State")),
                            InstallationPath = !reader.IsDBNull(reader.GetOrdinal("InstallationPath")) ? reader.GetString(reader.GetOrdinal("InstallationPath")) : "",
                            AvailableLanguages = GetSupportLanguages(reader.GetString(reader.GetOrdinal("Name")), reader.GetString(reader.GetOrdinal("InstallConfigurations"))),
                            InstalledLanguages = reader.GetString(reader.GetOrdinal("InstalledLanguages")),
                            Version = productVersion.ToString(),
                            Build = new Version(reader.GetInt32(reader.GetOrdinal("Year")), reader.GetInt32(reader.GetOrdinal("Month")), reader.GetInt32(reader.GetOrdinal("Day")), reader.GetInt32(reader.GetOrdinal("BuildOfDay"))).ToString(),
                            IsInstalled = reader.GetBoolean(reader.GetOrdinal("IsInstalled")),
                            CustomInstallFolder = "V" + productVersion.Major + "." + productVersion.Minor,
                            SelectedLanguages = new Dictionary<string, string>(),
                            ComponentsRequiredProductName = reader.GetString(reader.GetOrdinal("ComponentsRequiredProductName")),
                            DescriptionWithTranslations = GetTranslationsFromProductListForSpecifiedTag(reader.GetString(reader.GetOrdinal("Name")), reader.GetString(reader.GetOrdinal("InstallConfigurations")), "Description")
                        };
                        productInstallerConfigurations.Add(installerProductConfiguration);
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }

            foreach (var product in productInstallerConfigurations)
            {
                // Must be reset before GetComponents, because GetComponent appends this product's
                // external MSI packages to the field.
                _externalInstalledPackages = new List<ComponentInfo>();
                product.Components = GetComponents(product);
                // GetComponent returns an empty ComponentInfo (Name null) when no requirement row
                // matches the product's version or an error occurs; those placeholders are dropped
                // here.
                product.Components.RemoveAll(item => item.Name == null);
                // External packages go after the product's own components and add-ons; AddRange
                // copies the entries, so the later reset of the field does not empty this list.
                product.Components.AddRange(GetExternalComponents());
            }

            return productInstallerConfigurations;
        }

        public bool GetComponentStatus(string componentLabel)
        {
            // The first Packages row decides: true only when that row's product label is
            // AddOnComponentLabel. The query has no ORDER BY, so for a seco linked to several
            // products the chosen row is up to SQLite.
            using (var sqliteCommand = new SQLiteCommand("SELECT [ProductLabel] FROM [Packages] WHERE [SecoLabel] = @SecoLabel", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("@SecoLabel", componentLabel));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.GetString(reader.GetOrdinal("ProductLabel")) == AddOnComponentLabel;
                    }
                }
            }
            // Reached only when the seco has no Packages row; any container membership then counts
            // as an add-on.
            using (var sqliteCommand = new SQLiteCommand("SELECT [Containment] FROM [ContainerSecos] WHERE [Contents] = @SecoLabel", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("@SecoLabel", componentLabel));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the components and add-ons of a product
        /// </summary>
        /// <param name="installerProductConfiguration"></param>
        private List<ComponentInfo> GetComponents(IInstallerProductConfiguration installerProductConfiguration)
        {
            // A product without Label or Version gets an empty list, which also avoids parsing a
            // null version below.
            var components = new List<ComponentInfo>();
            if (installerProductConfiguration.Label == null || installerProductConfiguration.Version == null)
            {
                return components;
            }

            var productVersion = new Version(installerProductConfiguration.Version);
            // Packed the same way as in AddSecoRequirement, so it compares directly with the
            // stored MinVersion and MaxVersion.
            var intProductVersion = (productVersion.Major << 24) + (productVersion.Minor << 16) + (productVersion.Build << 8) + productVersion.MinorRevision;
            // Requirements are matched by product name: ComponentsRequiredProductName when set,
            // otherwise the product's own Name.
            var productSoftwareName = string.IsNullOrEmpty(installerProductConfiguration.ComponentsRequiredProductName) ? installerProductConfiguration.Name : installerProductConfiguration.ComponentsRequiredProductName;
            var packages = GetPackages(installerProductConfiguration.Label);
            // One entry per linked seco, including empty placeholders for secos whose requirements
            // do not cover this version; GetAvailableProducts removes those afterwards.
            components.AddRange(packages.Select(item => GetComponent(intProductVersion, productSoftwareName, item, installerProductConfiguration.Label)));
            foreach (var addOn in GetAddOns(installerProductConfiguration))
            {
                // Add-ons are added only when they resolved to a real component and no entry with
                // the same label is already in the list.
                if (addOn.Name != null && components.Count(c => c.Label == addOn.Label) == 0)
                {
                    addOn.IsAddOn = true;
                    components.Add(addOn);
                }
            }

            return components;
        }

        public List<ComponentInfo> GetAddOns(IInstallerProductConfiguration installerProductConfiguration)
        {
            // Add-ons are the secos linked to the AddOn pseudo product. They are looked up before
            // the null check, so a null configuration still costs one query.
            var addOnLabels = GetPackages(AddOnComponentLabel);
            var addOns = new List<ComponentInfo>();
            if (installerProductConfiguration == null)
            {
                return addOns;
            }

            // A null or malformed Version throws here; GetComponents checks for null before
            // calling this.
            var productVersion = new Version(installerProductConfiguration.Version);
            var intProductVersion = (productVersion.Major << 24) + (productVersion.Minor << 16) + (productVersion.Build << 8) + productVersion.MinorRevision;
            var productSoftwareName = string.IsNullOrEmpty(installerProductConfiguration.ComponentsRequiredProductName) ? installerProductConfiguration.Name : installerProductConfiguration.ComponentsRequiredProductName;

            foreach (var addOnlabel in addOnLabels)
            {
                // The container's children are used only for their labels; each child is resolved
                // again through GetComponent so that its own version requirements apply.
                var containerChildComponents = GetChildContainerComponents(addOnlabel);
                // The add-on itself goes through the same requirement check and MSI detection as
                // product components, so add-ons that do not fit this product version come back
                // with Name null and are skipped.
                var tempAddOn = GetComponent(intProductVersion, productSoftwareName, addOnlabel, installerProductConfiguration.Label);
                if (tempAddOn.Name != null)
                {
                    addOns.Add(tempAddOn);
                }

                foreach (var childComponent in containerChildComponents)
                {
                    // A child listed under several add-ons is added once per container, since
                    // nothing here removes duplicates.
                    tempAddOn = GetComponent(intProductVersion, productSoftwareName, childComponent.Label, installerProductConfiguration.Label);
                    if (tempAddOn.Name != null)
                    {
                        addOns.Add(tempAddOn);
                    }
                }
            }

            return addOns;
        }

        public List<ComponentInfo> GetParentAddOns(IInstallerProductConfiguration installerProductConfiguration)
        {
            List<ComponentInfo> addOns = new List<ComponentInfo>();
            // A missing or empty Version yields an empty list instead of a parse error.
            if (installerProductConfiguration == null || string.IsNullOrEmpty(installerProductConfiguration.Version))
            {
                return addOns;
            }

            Version productVersion = new Version(installerProductConfiguration.Version);
            int intProductVersion = (productVersion.Major << 24) + (productVersion.Minor << 16) + (productVersion.Build << 8) + productVersion.MinorRevision;
            // Unlike GetComponents and GetAddOns, requirements are matched on the product's Name
            // only, never on ComponentsRequiredProductName.
            string productSoftwareName = installerProductConfiguration.Name;

            // One row per matching requirement row, so an add-on with two stored ranges that both
            // cover the version appears twice.
            using (SQLiteCommand sqliteCommand = new SQLiteCommand(
                "SELECT [Secos].[Label],[Secos].[Name], [Secos].[Manifest], [Secos].[UncompressedSize] " +
                "FROM [Secos],[Packages],[SecoRequirements] " +
                "WHERE [Packages].[ProductLabel] = @AddOn AND [Packages].[SecoLabel]=[Secos].[Label] " +
                    "AND [Secos].[Label] = [SecoRequirements].[SecoLabel] " +
                    "AND [SecoRequirements].[Product] = @Product AND [SecoRequirements].[MinVersion] <= @Version AND [SecoRequirements].[MaxVersion] >= @Version", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("@AddOn", this.AddOnComponentLabel));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@Product", productSoftwareName));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@Version", intProductVersion));
                using (SQLiteDataReader reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Counted only to decide whether the add-on is a container.
                        int containedChildrenCount = this.GetChildContainerComponents(reader.GetString(reader.GetOrdinal("Label"))).Count;
                        ComponentInfo tempAddOn = ComponentInfo.ReadManifestFromString(reader.GetString(reader.GetOrdinal("Manifest")));
                        tempAddOn.IsAddOn = true;
                        tempAddOn.Label = reader.GetString(reader.GetOrdinal("Label"));
                        tempAddOn.IsContainerSeco = containedChildrenCount > 0;
                        if (tempAddOn.IsContainerSeco)
                        {
                            // For a null ContainedComponents the comparison null < 1 is false, so
                            // the list is filled from the database only when it exists and is
                            // empty.
                            if (tempAddOn.ContainedComponents?.Count < 1)
                            {
                                tempAddOn.ContainedComponents = this.GetChildContainerComponents(tempAddOn.Label);
                            }
                        }
                        addOns.Add(tempAddOn);
                    }
                }
            }

            return addOns;
        }

        /// <summary>
        /// Reads the seco matching the product name and version
        /// and collects the external components found for it
        /// </summary>
        /// <param name="componentLabel"></param>
        /// <returns></returns>
        private ComponentInfo GetComponent(int intProductVersion, string productSoftwareName, string componentLabel, string productLabel)
        {
            try
            {
                // Each matching row overwrites this value, so with several matching requirement
                // rows the last one read is returned; with none, the empty instance (Name null) is
                // returned and callers filter it out.
                ComponentInfo component = new ComponentInfo();
                using (var sqliteCommand = new SQLiteCommand("SELECT [Secos].[Label],[SecoRequirements].[SecoLabel],[SecoRequirements].[Product], [Secos].[Name], [Secos].[Manifest], [Secos].[UncompressedSize]," +
                    "[SecoRequirements].[MinVersion], [SecoRequirements].[MaxVersion]" +
                    "FROM [Secos], [SecoRequirements] WHERE [Secos].[Label] = @SecoLabel AND [SecoRequirements].[SecoLabel] = @SecoLabel " +
                    "AND [SecoRequirements].[Product] = @Product AND [SecoRequirements].[MinVersion] <= @Version AND [SecoRequirements].[MaxVersion] >= @Version",
                _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@SecoLabel", componentLabel));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Product", productSoftwareName));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Version", intProductVersion));
                    using (var reader = sqliteCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Decided per row through GetComponentStatus rather than by the
                            // caller, so a seco reached through a product's package list can still
                            // be flagged as an add-on.
                            var isAddOn = GetComponentStatus(reader.GetString(reader.GetOrdinal("Label")));
                            var containedChildrenCount = GetChildContainerComponents(reader.GetString(reader.GetOrdinal("Label"))).Count;
                            // The stored manifest is parsed afresh for each row; Label comes from
                            // the table row.
                            component = ComponentInfo.ReadManifestFromString(reader.GetString(reader.GetOrdinal("Manifest")));
                            component.IsAddOn = isAddOn;
                            component.Label = reader.GetString(reader.GetOrdinal("Label"));
                            component.IsContainerSeco = containedChildrenCount > 0;
                            if (component.IsContainerSeco)
                            {
                                // Same null rule as in GetParentAddOns: only an existing empty
                                // list is filled.
                                if (component.ContainedComponents?.Count < 1)
                                {
                                    component.ContainedComponents = GetChildContainerComponents(component.Label);
                                }
                            }

                            //If the Seco is MSI and is having Upgrade Model then include the MSIs whose UpgradeCode matches that of the Seco regardless of version as external component.
                            if (component.InstallMode == Manifest.SecoPackage.InstallMode.MSI_MajorUpgrade || component.InstallMode == Manifest.SecoPackage.InstallMode.MSI_Repair)
                            {
                                // A malformed UpgradeCode makes the Guid constructor throw, and
                                // the catch at the end returns an empty component. When the
                                // upgrade code is installed, productCode receives the installed
                                // product's code.
                                if (component.UpgradeCode != null && MsiHandler.IsUpgradeCodeInstalled(new Guid(component.UpgradeCode), out string productCode))
                                {
                                    string packageCode = MsiHandler.GetInstalledPackageCode(productCode);
                                    // True when the installed MSI is not exactly this seco: for
                                    // example, seco product code {A} against an installed {B}, or
                                    // the same {A} with a stored package code that differs from
                                    // the installed one. With product codes equal and PackageCode
                                    // null it is false.
                                    bool isComponentComputed = component.ProductCode != productCode || (component.PackageCode != null && component.PackageCode != packageCode);
                                    if (isComponentComputed)
                                    {
                                        /* If current Seco Product Code exists on the system but Seco Package Code doesn't match with the one installed then include
                                           the Product Code Seco as External Seco as it could be a part of some other SC which has Major Upgrade.
                                        */
                                        bool isSecoComponentInstalled = MsiHandler.IsProductCodeInstalled(productCode, new Guid(component.UpgradeCode));
                                        // An installed MSI that no stored seco of this name
                                        // matches by product and package code is treated as coming
                                        // from outside the stored products.
                                        bool isNotPartOfAnyVersion = !IsProductAndPackageCodePartOfAnyVersion(component.Name, productCode, packageCode);
                                        if (isSecoComponentInstalled && isNotPartOfAnyVersion)
                                        {
                                            //Get the installed MSI version for the external seco.
                                            MsiHandler.GetInstalledVersion(productCode, out Version msiSecoVersion);
                                            // For one specific upgrade code, a version is also
                                            // read from a fixed registry key (the WOW6432Node path
                                            // is tried first), and the higher of the registry and
                                            // MSI versions is kept. Any error while reading or
                                            // parsing it leaves the MSI version in place.
                                            if (component.UpgradeCode == "{87CD873C-94B2-43F9-B22E-9290C99B2CCF}")
                                            {
                                                try
                                                {
                                                    Version vdVersion;
                                                    if (Registry.LocalMachine.OpenSubKey("Software\\WOW6432Node\\JaldeMex\\Vijeo-Designer62") != null)
                                                    {
                                                        vdVersion = new Version((string)Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\WOW6432Node\\JaldeMex\\Vijeo-Designer62", "FullVersion", "0.0.0.0"));
                                                    }
                                                    else
                                                    {
                                                        vdVersion = new Version((string)Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JaldeMex\\Vijeo-Designer62", "FullVersion", "0.0.0.0"));
                                                    }
                                                    if (vdVersion > msiSecoVersion)
                                                    {
                                                        msiSecoVersion = vdVersion;
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            // Without a version no external label can be built, so
                                            // the row is skipped: continue moves on to the next
                                            // reader row, and component keeps the value already
                                            // set from this row.
                                            if (msiSecoVersion == null)
                                            {
                                                continue;
                                            }

                                            var componentLabelSeparator = "_external_component_";
                                            var externalComponentLabel = component.Name + componentLabelSeparator + msiSecoVersion?.ToString();
                                            var externalPackage = ComponentInfo.ReadManifestFromString(reader.GetString(reader.GetOrdinal("Manifest")));
                                            externalPackage.PackageCode = MsiHandler.GetInstalledPackageCode(productCode);
                                            externalPackage.ProductCode = productCode;
                                            externalPackage.MsiVersionString = msiSecoVersion.ToString();
                                            externalPackage.Version = msiSecoVersion.ToString();
                                            externalPackage.Build = "0.0.0.0";
                                            externalPackage.IsExternalComponent = true;
                                            externalPackage.Label = externalComponentLabel;
                                            //It is possible that more than one SC consists the same Private Seco so, to nullify the repetition
                                            if (_externalInstalledPackages.All(x => x.Label != externalComponentLabel))
                                            {
                                                _externalInstalledPackages.Add(externalPackage);
                                            }

                                            // External entries are only recorded in the field; the
                                            // seco row itself is still returned as the component.
                                            continue;
                                        }
                                    }

                                    /* If current Seco Product Code and Package Code don't exists the system but Upgrade Code is present on the system then include the 
                                        Product Code and Package Code Seco as External Seco as it could be a part of some other SC which has Major Upgrade. But, this MSI 
                                        may or may not be a part of any other SC's so to check that we need to do below checks.
                                    */
                                    if ((isComponentComputed || component.PackageCode == null) &&
                                        MsiHandler.IsProductCodeInstalled(productCode, new Guid(component.UpgradeCode)) &&
                                        IsProductAndPackageCodePartOfAnyVersion(component.Name, productCode, packageCode) &&
                                        !GetCorrespondingVersions(GetInstalledComponentLabel(component.Name, productCode, packageCode)).Contains(productLabel) &&
                                        GetCorrespondingVersions(GetInstalledComponentLabel(component.Name, productCode, packageCode)).Count > 0)
                                    {
                                        // The same label lookup runs three times in the condition
                                        // and again here; every call reads the same rows.
                                        var existingCompLabel = GetInstalledComponentLabel(component.Name, productCode, packageCode);

                                        //Get the installed MSI version for the external seco.
                                        MsiHandler.GetInstalledVersion(productCode, out Version msiSecoVersion);
                                        ComponentInfo secoPackage = ComponentInfo.ReadManifestFromString(reader.GetString(reader.GetOrdinal("Manifest")));
                                        secoPackage.PackageCode = MsiHandler.GetInstalledPackageCode(productCode);
                                        secoPackage.ProductCode = productCode;
                                        secoPackage.MsiVersionString = msiSecoVersion.ToString();
                                        secoPackage.Version = existingCompLabel.Split('_')[1];
                                        secoPackage.Build = existingCompLabel.Split('_')[2];
                                        secoPackage.Label = existingCompLabel;

                                        //We require the coorespding ProductLabel to uninstall the component so getting the corresponding version name for that component.
                                        List<string> correspondingProductLabels = GetCorrespondingVersions(GetInstalledComponentLabel(secoPackage.Name, productCode, packageCode));
                                        // The condition above already required at least one linked
                                        // label, so First does not throw here.
                                        secoPackage.CorrespondingProductLabel = correspondingProductLabels.First();
                                        secoPackage.CorrespondingProductName = GetCorrespondingProductName(existingCompLabel);
                                        // Marked as an add-on when any link points to the AddOn
                                        // pseudo product, including links GetCorrespondingVersions
                                        // adds for container membership.
                                        if (correspondingProductLabels.Count(x => x == AddOnComponentLabel) > 0)
                                        {
                                            secoPackage.IsAddOn = true;
                                        }
                                        else
                                        {
                                            secoPackage.IsAddOn = false;
                                        }

                                        // Deduplicated by label because several secos of one
                                        // product can lead to the same installed MSI.
                                        if (_externalInstalledPackages.All(x => x.Label != (existingCompLabel)))
                                        {
                                            _externalInstalledPackages.Add(secoPackage);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return component;
            }
            catch (Exception ex)
            {
                // Any failure while resolving is logged and turned into an empty component, so one
                // bad seco does not stop the rest of the product from loading.
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                UpdateLog.Error("Unable to get component with label: " + componentLabel);
                return new ComponentInfo();
            }
        }

        private string GetCorrespondingProductName(string componentLabel)
        {
            // Returns "" for an empty label, a label with no requirement rows, or a query error.
            string coorespondingProductName = "";
            try
            {
                if (string.IsNullOrEmpty(componentLabel))
                {
                    return coorespondingProductName;
                }

                using (var sqliteCommand = new SQLiteCommand("SELECT [SecoRequirements].[SecoLabel], [SecoRequirements].[Product]" +
                        "FROM [SecoRequirements] WHERE [SecoRequirements].[SecoLabel]= @componentLabel", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("componentLabel", componentLabel));
                    using (var reader = sqliteCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // With several requirement rows the last one read wins, so for a seco
                            // that lists more than one product the chosen name depends on row
                            // order.
                            coorespondingProductName = reader.GetString(reader.GetOrdinal("Product"));
                        }
                    }
                }
            }
            catch (Exception)
            {
                UpdateLog.Error("Unable to get corresponding product name for component with label: " + componentLabel);
                coorespondingProductName = "";
            }

            return coorespondingProductName;
        }

        private List<string> GetCorrespondingVersions(string componentLabel)
        {
            // Collects every product label the seco is linked to through Packages, plus one AddOn
            // entry for each container holding it; an empty label gives an empty list without
            // querying.
            List<string> correspondingVersions = new List<string>();
            if (string.IsNullOrEmpty(componentLabel))
            {
                return correspondingVersions;
            }

            using (var sqliteCommand = new SQLiteCommand("SELECT [Packages].[SecoLabel], [Packages].[ProductLabel]" +
                    "FROM [Packages] WHERE [Packages].[SecoLabel]= @componentLabel", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("componentLabel", componentLabel));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        correspondingVersions.Add(reader.GetString(reader.GetOrdinal("ProductLabel")));
                    }
                }
            }

            using (var sqliteCommand = new SQLiteCommand("SELECT [ContainerSecos].[Contents], [ContainerSecos].[Containment]" +
                    "FROM [ContainerSecos] WHERE [ContainerSecos].[Contents]= @componentLabel", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("componentLabel", componentLabel));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Container memberships are reported as the AddOn pseudo label, one entry
                        // per membership, so a seco in two containers contributes two entries.
                        correspondingVersions.Add(AddOnComponentLabel);
                    }
                }
            }

            return correspondingVersions;
        }

        private string GetInstalledComponentLabel(string componentName, string productCode, string packageCode)
        {
            string componentLabel = string.Empty;
            // Secos.Name is NOCASE, so secos are matched by name ignoring case, while the product
            // and package code comparisons below are exact, case-sensitive string comparisons.
            using (var sqliteCommand = new SQLiteCommand("SELECT [Secos].[Name], [Secos].[Manifest], [Secos].[Label]" +
                    "FROM [Secos] WHERE [Secos].[Name]= @componentName", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("componentName", componentName));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ComponentInfo secoPackage = ComponentInfo.ReadManifestFromString(reader.GetString(reader.GetOrdinal("Manifest")));
                        if (secoPackage.ProductCode != null && secoPackage.ProductCode == productCode)
                        {
                            // A stored seco with no package code matches on product code alone;
                            // one with a package code must match both. The last matching row's
                            // label is kept, and the result is empty when none matches.
                            if (secoPackage.PackageCode == null || (secoPackage.PackageCode != null && secoPackage.PackageCode == packageCode))
                            {
                                componentLabel = reader.GetString(reader.GetOrdinal("Label"));
                            }
                        }
                    }
                }
            }

            return componentLabel;
        }

        private bool IsProductAndPackageCodePartOfAnyVersion(string productName, string productCode, string packageCode)
        {
            // Applies the same matching test as GetInstalledComponentLabel but returns true at the
            // first match.
            using (var sqliteCommand = new SQLiteCommand("SELECT [Secos].[Name], [Secos].[Manifest]" +
                    "FROM [Secos] WHERE [Secos].[Name]= @componentName", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("componentName", productName));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ComponentInfo secoPackage = ComponentInfo.ReadManifestFromString(reader.GetString(reader.GetOrdinal("Manifest")));
                        if (secoPackage.ProductCode != null && secoPackage.ProductCode == productCode)
                        {
                            if (secoPackage.PackageCode == null || (secoPackage.PackageCode != null && secoPackage.PackageCode == packageCode))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        private List<ComponentInfo> GetExternalComponents()
        {
            // Returns the field itself, not a copy.
            return _externalInstalledPackages;
        }

        /// <summary>
        /// Deletes the product information from DB
        /// </summary>
        /// <param name="productLabel"></param>
        public bool DeleteProduct(string productLabel)
        {
            try
            {
                // The log entry includes the current stack trace so the caller of the deletion can
                // be identified; a failure to log is ignored and the deletion still runs.
                UpdateLog.Info("Deleting product information (" + productLabel + ") from DB. Stack trace: " + Environment.StackTrace);
            }
            catch (Exception)
            {
                // Eat exception, no consequences, return
            }

            try
            {
                // The product row and its stored archive go first, then each linked seco.
                using (var sqliteCommand = new SQLiteCommand("DELETE FROM [Products] WHERE Label = @Label", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("Label", productLabel));
                    sqliteCommand.ExecuteNonQuery();
                }

                using (var sqliteCommand = new SQLiteCommand("DELETE FROM [ProductsBasicFiles] WHERE ProductLabel = @ProductLabel", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("ProductLabel", productLabel));
                    sqliteCommand.ExecuteNonQuery();
                }

                // Read fully before the loop, since the loop deletes rows from the same Packages
                // table.
                var packages = GetPackages(productLabel);
                foreach (var label in packages)
                {
                    if (!String.IsNullOrEmpty(label))
                    {
                        // The product's own Packages link must go first: the conditional deletes
                        // below keep a seco while any Packages row still names it, so with the
                        // link still present they would never delete anything.
                        DeletedPackageInfo(label, productLabel);

                        // A seco is deleted only when no container lists it as contents and no
                        // other product links to it; shared secos survive.
                        using (var sqliteCommand = new SQLiteCommand("DELETE FROM [Secos] WHERE Label=@Label AND @Label NOT IN (SELECT Contents FROM ContainerSecos) AND @Label NOT IN (SELECT SecoLabel FROM Packages)", _connection))
                        {
                            sqliteCommand.Parameters.Add(new SQLiteParameter("Label", label));
                            sqliteCommand.ExecuteNonQuery();
                        }

                        // The requirement rows follow the same rule, so a seco and its
                        // requirements are kept or removed together.
                        using (var sqliteCommand = new SQLiteCommand("DELETE FROM [SecoRequirements] WHERE SecoLabel = @Label AND SecoLabel NOT IN (SELECT Contents FROM ContainerSecos) AND @Label NOT IN (SELECT SecoLabel FROM Packages)", _connection))
                        {
                            sqliteCommand.Parameters.Add(new SQLiteParameter("Label", label));
                            sqliteCommand.ExecuteNonQuery();
                        }
                    }
                }

                return true;
            }
            catch
            {
                // Any error yields false. There is no transaction, so deletions made before the
                // failure stay.
                return false;
            }
        }

        private IEnumerable<string> GetPackages(string productLabel)
        {
            var packages = new List<string>();
            // Returns seco labels for a real product label or for the AddOn pseudo label; order
            // follows whatever SQLite returns.
            using (var sqliteCommand = new SQLiteCommand("SELECT [SecoLabel] FROM [Packages] WHERE ProductLabel = @Label", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("Label", productLabel));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        packages.Add(reader.GetString(reader.GetOrdinal("SecoLabel")));
                    }
                }
            }

            return packages;
        }

        /// <summary>
        /// Gets the pending actions.
        /// </summary>
        /// <returns></returns>
        public IReadOnlyCollection<ComponentPendingAction> GetPendingActions()
        {
            var actions = new List<ComponentPendingAction>();
            // Returns every pending action of every product; callers filter as needed.
            using (var sqliteCommand = new SQLiteCommand("SELECT [ProductLabel],[ProductName],[SecoLabel],[SecoName],[SourcePath],[Action] FROM [SecoActions]", _connection))
            {
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        actions.Add(new ComponentPendingAction
                        {
                            ProductLabel = reader.GetString(reader.GetOrdinal("ProductLabel")),
                            ProductName = reader.GetString(reader.GetOrdinal("ProductName")),
                            SecoName = reader.GetString(reader.GetOrdinal("SecoName")),
                            SecoLabel = reader.GetString(reader.GetOrdinal("SecoLabel")),
                            SourcePath = reader.GetString(reader.GetOrdinal("SourcePath")),
                            Action = reader.GetString(reader.GetOrdinal("Action"))
                        });
                    }
                }
            }

            return actions;
        }

        public void ClearPendingActions()
        {
            // Deletes every pending action regardless of product.
            using (var sqliteCommand = new SQLiteCommand("DELETE FROM [SecoActions]", _connection))
            {
                sqliteCommand.ExecuteNonQuery();
            }
        }

        public void DeletePendingAction(string componentLabel, InstallerAction installerAction)
        {
            // Matches the seco label and the enum name as text, as written by AddPendingAction; a
            // row with another action for the same seco is left.
            using (var sqliteCommand = new SQLiteCommand("DELETE FROM [SecoActions] WHERE [SecoLabel] = @SecoLabel AND [Action] = @Action", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("SecoLabel", componentLabel));
                sqliteCommand.Parameters.Add(new SQLiteParameter("Action", installerAction.ToString()));
                sqliteCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds installed basic items
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <param name="componentLabel"></param>
        /// <param name="productLabel"></param>
        /// <param name="sourceItem"></param>
        public void AddInstalledBasicItem(string uniqueId, string componentLabel, string productLabel, String sourceItem = null)
        {
            try
            {
                // Both inserts are OR IGNORE on their composite keys, so recording the same item
                // again for the same seco or product changes nothing; sourceItem may be null
                // because SourceItem is the one nullable column.
                using (var sqliteCommand = new SQLiteCommand("INSERT OR IGNORE INTO InstalledBaseItemsSource \r\n                    (\r\n                    [UniqueId], [SecoLabel], [SourceItem]\r\n                    )\r\n                    VALUES\r\n                    (\r\n                    @UniqueId, @SecoLabel, @SourceItem\r\n                    )",
                    _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@UniqueId", uniqueId));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@SecoLabel", componentLabel));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@SourceItem", sourceItem));
                    sqliteCommand.ExecuteNonQuery();
                }

                // The target row is written separately, so one item can be tied to many products
                // while its source row stays single per seco.
                using (var sqliteCommand = new SQLiteCommand("INSERT OR IGNORE INTO InstalledBaseItemsTarget \r\n                    (\r\n                    [UniqueId], [ProductLabel]\r\n                    )\r\n                    VALUES\r\n                    (\r\n                    @UniqueId, @ProductLabel\r\n                    )",
                    _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@UniqueId", uniqueId));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@ProductLabel", productLabel));
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        public IReadOnlyCollection<string> DeleteAddOn(string addOnLabel)
        {
            var deletedAddOns = new List<string>();
            try
            {
                // Runs in one transaction so an add-on and the children it owns are removed
                // together or not at all.
                BeginTransaction();
                // Selects the children of this add-on that appear in exactly one container row,
                // which must be this one. If container A holds X and Y and container B also holds
                // Y, deleting A returns X only, and Y stays for B.
                using (var sqliteCommand = new SQLiteCommand("SELECT Contents FROM [ContainerSecos]\r\n                       WHERE Contents IN \r\n               \t        (SELECT Contents FROM [ContainerSecos]\r\n                           WHERE Containment = @Containment)\r\n                       GROUP BY Contents\r\n                       HAVING COUNT(*) = 1", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("Containment", addOnLabel));
                    using (var reader = sqliteCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string containedChild = reader.GetString(0);
                            // The child's seco row and requirements go; its ContainerSecos row is
                            // removed below together with the others of this container.
                            DeleteSecoInfo(containedChild);
                            DeleteSecoRequirementInfo(containedChild);
                            deletedAddOns.Add(containedChild);
                        }
                    }
                }

                // The add-on's own seco row, then every containment row it owns, its AddOn link
                // and its requirements.
                DeleteSecoInfo(addOnLabel);
                using (var sqliteCommand = new SQLiteCommand("DELETE FROM [ContainerSecos] WHERE Containment = @Containment", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("Containment", addOnLabel));
                    sqliteCommand.ExecuteNonQuery();
                }

                DeletedPackageInfo(addOnLabel, AddOnComponentLabel);
                DeleteSecoRequirementInfo(addOnLabel);

                // The returned list holds the removed children first and the add-on last.
                deletedAddOns.Add(addOnLabel);
                CommitTransaction();
                return deletedAddOns;
            }
            catch (Exception ex)
            {
                // Rolled back before logging, then rethrown as a new Exception carrying the
                // original as InnerException.
                RollbackTransaction();
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        private void DeleteSecoInfo(string secoLabel)
        {
            // Deletes unconditionally, unlike DeleteProduct, which keeps secos still used
            // elsewhere.
            using (var sqliteCommand = new SQLiteCommand("DELETE FROM [Secos] WHERE Label = @Label", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("Label", secoLabel));
                sqliteCommand.ExecuteNonQuery();
            }
        }

        private void DeleteSecoRequirementInfo(string secoLabel)
        {
            using (var sqliteCommand = new SQLiteCommand("DELETE FROM [SecoRequirements] WHERE SecoLabel = @Label", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("Label", secoLabel));
                sqliteCommand.ExecuteNonQuery();
            }
        }

        private void DeletedPackageInfo(string secoLabel, string productLabel)
        {
            // Removes only the link between this seco and this product; other products' links
            // stay.
            using (var sqliteCommand = new SQLiteCommand("DELETE FROM [Packages] WHERE SecoLabel = @secoLabel AND ProductLabel = @ProductLabel", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("secoLabel", secoLabel));
                sqliteCommand.Parameters.Add(new SQLiteParameter("ProductLabel", productLabel));
                sqliteCommand.ExecuteNonQuery();
            }
        }

        public List<ComponentInfo> GetChildContainerComponents(string componentLabel)
        {
            var containedComponents = new List<ComponentInfo>();
            // Direct children only: a child that is itself a container does not have its own
            // children expanded. Every child gets IsAddOn set and its Label taken from the row.
            using (var sqliteCommand = new SQLiteCommand("SELECT [Secos].[Label], [Secos].[Name], [Secos].[Manifest], [Secos].[UncompressedSize]" +
                "FROM [Secos], [ContainerSecos] WHERE [ContainerSecos].[Contents]= [Secos].[Label] AND [ContainerSecos].[Containment]=@_ChildSecos", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("@_ChildSecos", componentLabel));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var childComponent = ComponentInfo.ReadManifestFromString(reader.GetString(reader.GetOrdinal("Manifest")));
                        childComponent.Label = reader.GetString(reader.GetOrdinal("Label"));
                        childComponent.IsAddOn = true;
                        containedComponents.Add(childComponent);
                    }
                }
            }

            return containedComponents;
        }

        public ComponentInfo GetComponentManifest(string componentLabel)
        {
            ComponentInfo component = new ComponentInfo();
            // Returns the manifest of the last matching row, or an empty ComponentInfo when the
            // label is unknown; Label is not set on the result.
            using (var sqliteCommand = new SQLiteCommand("SELECT [Secos].[Label], [Secos].[Name], [Secos].[Manifest], [Secos].[UncompressedSize]" +
                "FROM [Secos] WHERE [Secos].[Label]=@secolabel", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("@secolabel", componentLabel));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        component = ComponentInfo.ReadManifestFromString(reader.GetString(reader.GetOrdinal("Manifest")));
                    }
                }
            }

            return component;
        }

        private static Dictionary<string, string> GetSupportLanguages(string productId, string installConfigurations)
        {
            try
            {
                var xmlDocument = new System.Xml.XmlDocument();
                // The stored InstallConfigurations text; any parse or lookup error below is logged
                // and turns into an empty dictionary.
                xmlDocument.LoadXml(installConfigurations);

                var supportedLanguages = new Dictionary<string, string>();

                // Takes the document's second child node as the root, as when an XML declaration
                // comes first; without one the index fails and the catch returns an empty
                // dictionary.
                foreach (System.Xml.XmlNode itemNode in xmlDocument.ChildNodes[1].ChildNodes)
                {
                    // The first element child without an id attribute stops the scan and returns
                    // what was collected so far.
                    if (itemNode.Attributes != null && itemNode.Attributes["id"] == null)
                    {
                        // This is catalog, we read diferently
                        return supportedLanguages;
                    }

                    // Non-element children such as whitespace or comments have no Attributes and
                    // pass this test, but contribute nothing since they hold no SupportedLanguages
                    // child.
                    if (itemNode.Attributes == null || itemNode.Attributes["id"].Value == productId)
                    {
                        foreach (System.Xml.XmlNode languagesNode in itemNode.ChildNodes)
                        {
                            if (languagesNode.Name == "SupportedLanguages" && languagesNode.Attributes != null)
                            {
                                foreach (System.Xml.XmlNode language in languagesNode.ChildNodes)
                                {
                                    if (language.Attributes != null)
                                    {
                                        var tag = language.Attributes["Tag"].Value;
                                        var installerParameter = language.Attributes["InstallerParameter"].Value;
                                        // Tag maps to InstallerParameter. A repeated Tag makes Add
                                        // throw, and a missing attribute throws on .Value; either
                                        // way the catch returns an empty dictionary.
                                        supportedLanguages.Add(tag, installerParameter);
                                    }
                                }
                            }
                        }
                    }
                }

                return supportedLanguages;
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                return new Dictionary<string, string>();
            }
        }

        private static string GetProductNameFromProductList(string productId, string installConfigurations)
        {
            // No try/catch here: malformed XML throws to the caller, and GetAvailableProducts logs
            // and rethrows it.
            var xmlDocument = new System.Xml.XmlDocument();
            xmlDocument.LoadXml(installConfigurations);

            var productName = string.Empty;

            foreach (System.Xml.XmlNode itemNode in xmlDocument.ChildNodes[1].ChildNodes)
            {
                if (itemNode.Attributes != null && itemNode.Attributes["id"] == null)
                {
                    // This is catalog, we read diferently
                    return productName;
                }

                if (itemNode.Attributes == null || itemNode.Attributes["id"].Value == productId)
                {
                    foreach (System.Xml.XmlNode nameNode in itemNode.ChildNodes)
                    {
                        if (nameNode.Name == "Name" && nameNode.Attributes != null)
                        {
                            // Each attribute overwrites isEnName, so only the last attribute of
                            // the Name element decides: <Name lang="en"> matches, while a Name
                            // whose last attribute holds another value does not.
                            var isEnName = false;
                            foreach (System.Xml.XmlAttribute attribute in nameNode.Attributes)
                            {
                                isEnName = attribute.Value.Equals("en");
                            }

                            if (isEnName)
                            {
                                // The last child's value is kept, so <Name lang="en">Tool</Name>
                                // yields "Tool"; with several English Name elements the last one
                                // wins.
                                foreach (System.Xml.XmlNode nameValue in nameNode.ChildNodes)
                                {
                                    productName = nameValue.Value;
                                }
                            }
                        }
                    }
                }
            }

            return productName;
        }

        private static TranslatableElement GetTranslationsFromProductListForSpecifiedTag(string productId, string installConfigurations, string tagName)
        {
            var translations = new TranslatableElement();
            var xmlDocument = new System.Xml.XmlDocument();
            xmlDocument.LoadXml(installConfigurations);

            // Uses the same root and early-return rules as GetSupportLanguages, but without a
            // catch, so errors propagate.
            foreach (System.Xml.XmlNode itemNode in xmlDocument.ChildNodes[1].ChildNodes)
            {
                if (itemNode.Attributes != null && itemNode.Attributes["id"] == null)
                {
                    // This is catalog, we read diferently
                    return translations;
                }

                if (itemNode.Attributes == null || itemNode.Attributes["id"].Value == productId)
                {
                    foreach (System.Xml.XmlNode node in itemNode.ChildNodes)
                    {
                        if (node.Name == tagName && node.Attributes != null)
                        {
                            // One entry per matching element, holding its lang attribute and the
                            // value of its first child node.
                            ElementWithLang nodeWithLang = new ElementWithLang()
                            {
                                Language = node.Attributes["lang"].Value,
                                Text = node.ChildNodes[0].Value
                            };
                            translations.Add(nodeWithLang);
                        }
                    }
                }
            }

            return translations;
        }

        public void UpdateContainerSecoInstallationStatus(string containerLabel, bool isInstalled)
        {
            // Stored as 1 or 0 in ContainmentInstalled.
            int intInstalled = 0;
            if (isInstalled)
            {
                intInstalled = 1;
            }

            try
            {
                // Updates every ContainerSecos row of this container, one per child, so all its
                // links carry the same status. Errors are logged and swallowed.
                using (var sqliteCommand = new SQLiteCommand("UPDATE ContainerSecos SET [ContainmentInstalled] = @Installed WHERE [Containment] = @ContainerLabel", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Installed", intInstalled));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@ContainerLabel", containerLabel));
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
            }
        }

        public bool IsContainerSecoInstalled(string containerLabel)
        {
            int installed = 0;
            using (var sqliteCommand = new SQLiteCommand("SELECT [ContainerSecos].[Containment], [ContainerSecos].[ContainmentInstalled]" +
                "FROM [ContainerSecos] WHERE [ContainerSecos].[Containment]= @containerLabel", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("containerLabel", containerLabel));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    // With several rows the last one read decides; a container with no rows counts
                    // as not installed.
                    while (reader.Read())
                    {
                        installed = reader.GetInt32(reader.GetOrdinal("ContainmentInstalled"));
                    }
                }
            }

            if (installed > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the tables if they do not already exist
        /// </summary>
        private void CreateTables()
        {
            // Creates every table that does not exist and migrates older layouts: Secos loses
            // IsInstalled, CDSPackages gains ProductLabel and a LabelPrimary key, and Products,
            // ContainerSecos and SecoActions gain later columns.
            bool isUpgradeRequired = false;

            /* The table Secos has been updated and column "IsInstalled" has been removed from the table.
             * Created new table "Secos_temp" with updated schema and copied data to this table from "Secos".
             * Dropped the table "Secos" and rename "Secos_temp" as "Secos".
            */
            using (var sqliteCommand = new SQLiteCommand("CREATE TABLE IF NOT EXISTS [Secos] (\r\n                        [Label]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [Name]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [Manifest]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [Major]\tinteger NOT NULL,\r\n                        [Minor]\tinteger NOT NULL,\r\n                        [ServicePack]\tinteger NOT NULL,\r\n                        [Patch]\tinteger NOT NULL,\r\n                        [Year]\tinteger NOT NULL,\r\n                        [Month]\tinteger NOT NULL,\r\n                        [Day]\tinteger NOT NULL,\r\n                        [BuildOfDay]\tinteger NOT NULL, \r\n                        [UncompressedSize]\tinteger NOT NULL,\r\n                        [IsInstalled] integer NOT NULL,\r\n                        PRIMARY KEY ([Label])\r\n                    )",
            _connection))
            {
                //Set upgrade is required if the table Secos has column "IsInstalled".
                if (CheckIfColumnExists("Secos", "IsInstalled"))
                {
                    isUpgradeRequired = true;
                }
                sqliteCommand.ExecuteNonQuery();
            }

            //Upgrade the table Secos
            if (isUpgradeRequired)
            {
                // Secos_TEMP has the same layout minus IsInstalled.
                CreateTempTable();

                // Copies every row except the IsInstalled value; OR IGNORE skips duplicate labels,
                // though Label is already the key of the old table.
                using (var sqliteCommand = new SQLiteCommand("INSERT OR IGNORE INTO Secos_TEMP\r\n                    (\r\n                    [Label], [Name], [Manifest], [Major], [Minor], [ServicePack], [Patch], [Year], [Month], [Day], [BuildOfDay], [UncompressedSize]\r\n                    )\r\n                    SELECT Label, Name, Manifest, Major, Minor, ServicePack, Patch, Year, Month, Day, BuildOfDay, UncompressedSize FROM Secos\r\n                    ", _connection))
                {
                    sqliteCommand.ExecuteNonQuery();
                }

                // Drop and rename complete the rebuild. The steps are not in a transaction, so a
                // failure here leaves Secos_TEMP behind with the copied rows.
                using (var sqliteCommand = new SQLiteCommand("DROP TABLE [Secos]", _connection))
                {
                    sqliteCommand.ExecuteNonQuery();
                }

                using (var sqliteCommand = new SQLiteCommand("ALTER TABLE Secos_TEMP RENAME TO Secos", _connection))
                {
                    sqliteCommand.ExecuteNonQuery();
                }
            }

            using (var sqliteCommand = new SQLiteCommand("CREATE TABLE IF NOT EXISTS [CDSPackages] (\r\n                        [LabelPrimary]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [Label]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [Name]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [Manifest]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [LicenseRequired] boolean NULL,\r\n                        [Major]\tinteger NOT NULL,\r\n                        [Minor]\tinteger NOT NULL,\r\n                        [ServicePack]\tinteger NOT NULL,\r\n                        [Patch]\tinteger NOT NULL,\r\n                        [UncompressedSize]\tinteger NOT NULL,\r\n                        [ProductLabel] text(1073741823) NOT NULL COLLATE NOCASE,\r\n                        PRIMARY KEY ([LabelPrimary])\r\n                    )",
            _connection))
            {
                sqliteCommand.ExecuteNonQuery();
            }

            try
            {
                // Adds ProductLabel to tables created before that column existed; when it already
                // exists the ALTER fails and the error is ignored.
                using (var sqliteCommand = new SQLiteCommand("ALTER TABLE [CDSPackages] ADD COLUMN [ProductLabel] TEXT(1073741823) DEFAULT NULL",
                    _connection))
                {
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // Ignore error if column could not be added (already exists etc.)
            }

            // In >= 19.1 the CDSPackages table has a unique constraint on the
            // Label that is supposed to be the same as the PackageLabel in the
            // manifest, however that can conflict with previously installed 
            // CDS packages when installing a new version. In this case we need
            // to make migration to a new primary key structure
            if (!CheckIfColumnExists("CDSPackages", "LabelPrimary"))
            {
                string cdsPackageInstallationStatusCheckCommand = @"
                        ALTER TABLE CDSPackages RENAME COLUMN Label TO LabelPrimary;
                        ALTER TABLE CDSPackages ADD Label text;
                        UPDATE CDSPackages SET Label=LabelPrimary;
                        UPDATE CDSPackages SET LabelPrimary=Label || '_' || ProductLabel;
                    ";
                try
                {
                    using (var sqliteCommand = new SQLiteCommand(cdsPackageInstallationStatusCheckCommand, _connection))
                    {
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                    // Ignore error if the migration could not be applied
                }
            }

            using (var sqliteCommand = new SQLiteCommand("CREATE TABLE IF NOT EXISTS [Products] (\r\n                        [Label]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [Name]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [State]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [Major]\tinteger NOT NULL,\r\n                        [Minor]\tinteger NOT NULL,\r\n                        [ServicePack]\tinteger NOT NULL,\r\n                        [Patch]\tinteger NOT NULL,\r\n                        [Year]\tinteger NOT NULL,\r\n                        [Month]\tinteger NOT NULL,\r\n                        [Day]\tinteger NOT NULL,\r\n                        [BuildOfDay]\tinteger NOT NULL,\r\n                        [SecoPath]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [InstallConfigurations]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [InstalledLanguages] text(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [InstallationPath] text(1073741823)  NOT NULL COLLATE NOCASE,\r\n                        [ComponentsRequiredProductName] text(1073741823)  NOT NULL COLLATE NOCASE,\r\n                        [IsInstalled]\tinteger NOT NULL,  \r\n                        PRIMARY KEY ([Label])\r\n                    )",
            _connection))
            {
                // Adds InstallationPath to a Products table created before that column existed; a
                // missing table reports true, so the ALTER is skipped and the create below adds
                // the column.
                if (!CheckIfColumnExists("Products", "InstallationPath"))
                {
                    // If the column doesnt exist add it.
                    using (var alterCommand = new SQLiteCommand("ALTER TABLE [Products] ADD COLUMN InstallationPath TEXT", _connection))
                    {
                        alterCommand.ExecuteNonQuery();
                    }
                }
                // When this column is missing from an existing table, the command's text is
                // swapped from the create statement to an ALTER. The create could do nothing
                // anyway, because the table already exists.
                if (!CheckIfColumnExists("Products", "ComponentsRequiredProductName"))
                {
                    // If the column doesnt exist add it.
                    sqliteCommand.CommandText = "ALTER TABLE [Products] ADD COLUMN ComponentsRequiredProductName TEXT DEFAULT ''";
                }
                sqliteCommand.ExecuteNonQuery();
            }

            // The key spans all four columns, so a seco can hold several ranges for the same
            // product.
            using (var sqliteCommand = new SQLiteCommand("CREATE TABLE IF NOT EXISTS [SecoRequirements] (\r\n                        [SecoLabel]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [Product]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [MinVersion]\tinteger NOT NULL,\r\n                        [MaxVersion]\tinteger NOT NULL,\r\n                        PRIMARY KEY ([SecoLabel], [Product], [MinVersion], [MaxVersion])\r\n                    )",
            _connection))
            {
                sqliteCommand.ExecuteNonQuery();
            }

            // Many-to-many link between products (or the AddOn pseudo product) and secos.
            using (var sqliteCommand = new SQLiteCommand("CREATE TABLE IF NOT EXISTS [Packages] (\r\n                        [ProductLabel]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [SecoLabel]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        PRIMARY KEY ([ProductLabel], [SecoLabel])\r\n                    )",
            _connection))
            {
                sqliteCommand.ExecuteNonQuery();
            }

            using (var sqliteCommand = new SQLiteCommand("CREATE TABLE IF NOT EXISTS [LocalOfferCode] (\r\n                        [Code]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        PRIMARY KEY ([Code])\r\n                    )",
            _connection))
            {
                sqliteCommand.ExecuteNonQuery();
            }

            // Keyed on (UniqueId, SecoLabel): one base item can belong to several secos.
            using (var sqliteCommand = new SQLiteCommand("CREATE TABLE IF NOT EXISTS [InstalledBaseItemsSource] (\r\n                                        [UniqueId]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                                        [SecoLabel]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                                        [SourceItem] text(1073741823) COLLATE NOCASE,\r\n                                        PRIMARY KEY ([UniqueId],[SecoLabel])\r\n                                    )",
            _connection))
            {
                sqliteCommand.ExecuteNonQuery();
            }

            // Keyed on (UniqueId, ProductLabel): one base item can be installed into several
            // products.
            using (var sqliteCommand = new SQLiteCommand("CREATE TABLE IF NOT EXISTS [InstalledBaseItemsTarget] (\r\n                                        [UniqueId]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                                        [ProductLabel]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                                        PRIMARY KEY ([UniqueId],[ProductLabel])\r\n                                    )",
            _connection))
            {
                sqliteCommand.ExecuteNonQuery();
            }

            // Declares both ends as foreign keys to Secos. SQLite only enforces foreign keys when
            // the connection turns them on, and the connection string here does not.
            using (var sqliteCommand = new SQLiteCommand("CREATE TABLE IF NOT EXISTS ContainerSecos (\r\n                          Containment text(1073741823) NOT NULL COLLATE NOCASE,\r\n                          Contents text(1073741823) NOT NULL COLLATE NOCASE,\r\n                          [ContainmentInstalled] integer NOT NULL,\r\n                          CONSTRAINT Item PRIMARY KEY (Containment,Contents),\r\n                          CONSTRAINT Root FOREIGN KEY (Containment) REFERENCES Secos (Label),\r\n                          CONSTRAINT Reference FOREIGN KEY (Contents) REFERENCES Secos (Label)\r\n                        )",
            _connection))
            {
                sqliteCommand.ExecuteNonQuery();
            }

            // Adds the status column to older tables with default 0, so existing links read as not
            // installed.
            if (!CheckIfColumnExists("ContainerSecos", "ContainmentInstalled"))
            {
                // If the column doesnt exist add it.
                using (var sqliteCommand = new SQLiteCommand("ALTER TABLE ContainerSecos ADD ContainmentInstalled INTEGER DEFAULT 0 NOT NULL",
                    _connection))
                {
                    sqliteCommand.ExecuteNonQuery();
                }
            }

            using (var sqliteCommand = new SQLiteCommand("CREATE TABLE IF NOT EXISTS SecoActions (\r\n                           [ProductLabel] text(1073741823) NOT NULL COLLATE NOCASE,\r\n                           [ProductName] text(1073741823) NOT NULL COLLATE NOCASE,\r\n                           [SecoLabel] text(1073741823) NOT NULL COLLATE NOCASE,\r\n                           [SourcePath] text(1073741823) NOT NULL,\r\n                           [SecoName] text(1073741823) NOT NULL,\r\n                           [Action] text(1073741823) NOT NULL,\r\n                           PRIMARY KEY ([SecoLabel])\r\n                        )",
            _connection))
            {
                // Same text swap as for Products: a missing SecoName column turns the create into
                // an ALTER.
                if (!CheckIfColumnExists("SecoActions", "SecoName"))
                {
                    // If the column doesnt exist add it.
                    sqliteCommand.CommandText = "ALTER TABLE [SecoActions] ADD COLUMN SecoName TEXT";
                }
                sqliteCommand.ExecuteNonQuery();
            }

            // One archive per product, keyed on ProductLabel, which is why
            // InsertProductSpecificationFiles can replace it in place.
            using (var sqliteCommand = new SQLiteCommand("CREATE TABLE IF NOT EXISTS [ProductsBasicFiles] (\r\n                        [ProductLabel] text(1073741823) NOT NULL,\r\n\t                    [Content] BLOB,\r\n                        CONSTRAINT Item PRIMARY KEY (ProductLabel),\r\n                        CONSTRAINT Root FOREIGN KEY (ProductLabel) REFERENCES Products (Label)\r\n                    )",
                _connection))
            {
                sqliteCommand.ExecuteNonQuery();
            }
        }

        private void CreateTempTable()
        {
            // Used only by the Secos migration, which renames this table to Secos afterwards.
            using (var sqliteCommand = new SQLiteCommand("CREATE TABLE IF NOT EXISTS [Secos_TEMP] (\r\n                        [Label]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [Name]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [Manifest]\ttext(1073741823) NOT NULL COLLATE NOCASE,\r\n                        [Major]\tinteger NOT NULL,\r\n                        [Minor]\tinteger NOT NULL,\r\n                        [ServicePack]\tinteger NOT NULL,\r\n                        [Patch]\tinteger NOT NULL,\r\n                        [Year]\tinteger NOT NULL,\r\n                        [Month]\tinteger NOT NULL,\r\n                        [Day]\tinteger NOT NULL,\r\n                        [BuildOfDay]\tinteger NOT NULL, \r\n                        [UncompressedSize]\tinteger NOT NULL,\r\n                        PRIMARY KEY ([Label])\r\n                    )",
            _connection))
            {
                sqliteCommand.ExecuteNonQuery();
            }
        }

        private bool CheckIfColumnExists(string tableName, string columnName)
        {
            using (SQLiteCommand isTableExists = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table' AND name= @TableName", _connection))
            {
                isTableExists.Parameters.Add(new SQLiteParameter("@TableName", tableName));
                SQLiteDataReader reader = isTableExists.ExecuteReader();
                bool isTableAvailable = false;
                while (reader.Read())
                {
                    isTableAvailable = true;
                }
                reader.Close();
                if (!isTableAvailable)
                {
                    // A missing table reports true, so callers skip their ALTER statements; for
                    // Secos this same answer sends a new database through the migration.
                    return true;
                }
            }

            using (SQLiteCommand selectCommand = _connection.CreateCommand())
            {
                selectCommand.CommandText = "PRAGMA table_info(" +
                    tableName + ")";
                using (SQLiteDataReader reader = selectCommand.ExecuteReader())
                {
                    int nameColumn = reader.GetOrdinal("Name");
                    while (reader.Read())
                    {
                        // An exact, case-sensitive comparison with the column name as declared.
                        if (reader.GetString(nameColumn).Equals(columnName))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public void AddLocalOfferCode(string code)
        {
            try
            {
                // OR IGNORE on the Code key makes adding an existing code a no-op; Code is NOCASE,
                // so codes differing only in case count as the same. Errors are logged and
                // rethrown.
                using (var sqliteCommand = new SQLiteCommand("INSERT OR IGNORE INTO LocalOfferCode \r\n                              (\r\n                                [Code]\r\n                              )\r\n                              VALUES\r\n                              (\r\n                                @Code\r\n                              )",
                    _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Code", code));
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        public void DeleteLocalOfferCode(string code)
        {
            try
            {
                // Deleting a code that is not stored does nothing; errors are logged and rethrown.
                using (var sqliteCommand = new SQLiteCommand("DELETE FROM LocalOfferCode WHERE [Code] = @Code", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Code", code));
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        public IReadOnlyCollection<string> GetLocalOfferCodes()
        {
            var codes = new List<string>();

            // Returns every stored code in whatever order SQLite yields.
            using (var sqliteCommand = new SQLiteCommand("SELECT [Code] FROM [LocalOfferCode]", _connection))
            using (var reader = sqliteCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    codes.Add(reader.GetString(reader.GetOrdinal("Code")));
                }
            }

            return codes;
        }

        public void BeginTransaction()
        {
            try
            {
                // Overwrites the shared static field; a transaction already begun and not yet
                // finished is no longer reachable through it.
                _transaction = _connection.BeginTransaction();
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        private static void CommitTransaction()
        {
            try
            {
                // Commits whatever BeginTransaction stored last; errors are logged and rethrown.
                _transaction.Commit();
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        private static void RollbackTransaction()
        {
            try
            {
                // Rolls back the stored transaction. If it already finished or was never begun,
                // the resulting exception is logged and rethrown, replacing the caller's original
                // error.
                _transaction.Rollback();
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        public bool IsCdsPackageForProductImported(string cdsPackageLabel, string productLabel)
        {
            // Matches the package's own Label, not the LabelPrimary key, together with the product
            // label.
            using (var sqliteCommand = new SQLiteCommand("SELECT Label FROM CDSPackages WHERE [Label] = @Label AND [ProductLabel] = @ProductLabel", _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("Label", cdsPackageLabel));
                sqliteCommand.Parameters.Add(new SQLiteParameter("ProductLabel", productLabel));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    return reader.HasRows;
                }
            }
        }

        public List<CDSPackageManifest> GetAllCdsPackagesForProduct(string productLabel)
        {
            var cdsPackages = new List<CDSPackageManifest>();

            using (var sqliteCommand = new SQLiteCommand("SELECT [CDSPackages].[Label], [CDSPackages].[Name], [CDSPackages].[Manifest], [CDSPackages].[LicenseRequired], [CDSPackages].[UncompressedSize]\r\n                  FROM   [CDSPackages]\r\n                  WHERE  [CDSPackages].[ProductLabel] = @ProductLabel",
            _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("@ProductLabel", productLabel));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // LicenseRequired is nullable, so NULL is passed on as null instead of
                        // false.
                        var licenseRequiredIndex = reader.GetOrdinal("LicenseRequired");
                        bool? licenseRequired = null;
                        if (!reader.IsDBNull(licenseRequiredIndex))
                        {
                            licenseRequired = reader.GetBoolean(licenseRequiredIndex);
                        }

                        // The stored manifest is parsed back into a Package; the size and the
                        // package label (not LabelPrimary) go to the CDSPackageManifest
                        // constructor.
                        cdsPackages.Add(new CDSPackageManifest(Package.ReadManifestFromString(reader.GetString(reader.GetOrdinal("Manifest"))), reader.GetInt64(reader.GetOrdinal("UncompressedSize")), reader.GetString(reader.GetOrdinal("Label")), licenseRequired));
                    }
                }
            }

            return cdsPackages;
        }

        public CDSPackageManifest GetCdsPackage(string packageLabel, string productLabel)
        {
            // Stays null when the package is not stored for this product; with several matching
            // rows the last one read is returned.
            CDSPackageManifest packageManifest = null;
            using (var sqliteCommand = new SQLiteCommand("SELECT [CDSPackages].[Label], [CDSPackages].[Name], [CDSPackages].[Manifest], [CDSPackages].[LicenseRequired], [CDSPackages].[UncompressedSize]\r\n                  FROM   [CDSPackages]\r\n                  WHERE  [CDSPackages].[Label] = @PackageLabel\r\n                     AND [CDSPackages].[ProductLabel] = @ProductLabel",
            _connection))
            {
                sqliteCommand.Parameters.Add(new SQLiteParameter("@PackageLabel", packageLabel));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@ProductLabel", productLabel));
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var licenseRequiredIndex = reader.GetOrdinal("LicenseRequired");
                        bool? licenseRequired = null;
                        if (!reader.IsDBNull(licenseRequiredIndex))
                        {
                            licenseRequired = reader.GetBoolean(licenseRequiredIndex);
                        }

                        packageManifest = new CDSPackageManifest(Package.ReadManifestFromString(reader.GetString(reader.GetOrdinal("Manifest"))), reader.GetInt64(reader.GetOrdinal("UncompressedSize")), reader.GetString(reader.GetOrdinal("Label")), licenseRequired);
                    }
                }
            }

            return packageManifest;
        }

        public void AddCdsPackage(CDSPackageManifest cdsPackageManifest, string productLabel)
        {
            var cdsLabel = cdsPackageManifest.PackageLabel;
            // OR IGNORE on LabelPrimary makes adding the same package for the same product again a
            // no-op, while the same package for another product gets its own row.
            using (var sqliteCommand = new SQLiteCommand("INSERT OR IGNORE INTO CDSPackages \r\n                    (\r\n                    [LabelPrimary],[Label], [Name], [Manifest], [LicenseRequired], [Major], [Minor], [ServicePack], [Patch], [UncompressedSize], [ProductLabel]\r\n                    )\r\n                    VALUES\r\n                    (\r\n                    @LabelPrimary,@Label, @Name, @Manifest, @LicenseRequired, @Major, @Minor, @ServicePack, @Patch, @UncompressedSize, @ProductLabel\r\n                    )",
            _connection))
            {
                // Package versions are stored as four parts; there are no build columns for CDS
                // packages.
                var version = new Version(cdsPackageManifest.Manifest.General.Version);
                Package.WriteManifestToString(out var manifest, cdsPackageManifest.Manifest);
                // Same key format as the migration in CreateTables: "PkgA" for product "P1" gives
                // "PkgA_P1".
                var cdspackage = cdsLabel + "_" + productLabel;
                sqliteCommand.Parameters.Add(new SQLiteParameter("@LabelPrimary", cdspackage));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@Label", cdsLabel));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@Name", cdsPackageManifest.Manifest.General.NameNeutral));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@Manifest", manifest));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@LicenseRequired", cdsPackageManifest.LicenseRequired));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@Major", version.Major));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@Minor", version.Minor));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@ServicePack", version.Build));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@Patch", version.MinorRevision));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@UncompressedSize", cdsPackageManifest.UncompressedSize));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@ProductLabel", productLabel));
                sqliteCommand.ExecuteNonQuery();
            }
        }

        public void RemoveCdsPackage(string cdsPackageLabel, string productLabel)
        {
            try
            {
                // A single delete wrapped in a transaction, with rollback and a wrapped rethrow on
                // error.
                BeginTransaction();

                using (var sqliteCommand = new SQLiteCommand("DELETE FROM [CDSPackages] WHERE [Label] = @CDSPackageLabel AND [ProductLabel] = @ProductLabel",
                _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("CDSPackageLabel", cdsPackageLabel));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("ProductLabel", productLabel));
                    sqliteCommand.ExecuteNonQuery();
                }

                CommitTransaction();
            }
            catch (Exception ex)
            {
                RollbackTransaction();
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        public void RemoveAllCdsPackage(string productLabel)
        {
            try
            {
                BeginTransaction();

                // Removes every CDS package tied to the product label in one statement.
                using (var sqliteCommand = new SQLiteCommand("DELETE FROM [CDSPackages] WHERE [ProductLabel] = @ProductLabel", _connection))
                {
                    sqliteCommand.Parameters.Add(new SQLiteParameter("ProductLabel", productLabel));
                    sqliteCommand.ExecuteNonQuery();
                }

                CommitTransaction();
            }
            catch (Exception ex)
            {
                RollbackTransaction();
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        private void Dispose(bool disposing)
        {
            // Only the managed path releases anything; the connection is disposed once, guarded by
            // _disposed.
            if (disposing)
            {
                if (!_disposed)
                {
                    _connection?.Dispose();
                    _disposed = true;
                }
            }
        }

        public void Dispose()
        {
            // Repeated calls do nothing once disposed; the static transaction field is not
            // touched.
            if (!_disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
